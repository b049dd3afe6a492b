/// <summary>
/// Holds a random integer and two unsigned XOR values as one set.
/// </summary>
public struct FuzzingCoefficients
{
    public int random;

    public uint xor1;

    public uint xor2;
}
