/// <summary>
/// Holds a player's name and an id that lives only inside a FuzzedInt, written and read with one
/// static coefficient set; new players start with id -1 and an empty name.
/// </summary>
public class PlayerID {

    private const int FAKE_RANDOM = 123456789;
    private const uint XOR1 = 0xAFED54AE;
    private const uint XOR2 = 0x6D967410;

    FuzzedInt fuzzedID;
    public string name;

    /// <summary>
    /// Every instance passes this one static field by ref to Create and Get, so all players share
    /// it.
    /// </summary>
    public static FuzzingCoefficients idCoefficients = new FuzzingCoefficients { 
        random = FAKE_RANDOM, xor1 = XOR1, xor2 = XOR2 
    };

    public PlayerID() {
        fuzzedID = FuzzedInt.Create(ref idCoefficients, -1);
        name = string.Empty;
    }

    public int id {
        get { return fuzzedID.Get(ref idCoefficients); }
        set { fuzzedID = FuzzedInt.Create(ref idCoefficients, value); }
    }
}
