/// <summary>
/// Stores a long as two independently encoded 32-bit halves, each with its own random short and
/// checksum from Util.EncodeUInt. Each Set draws from fc.random twice. Get decodes both halves and
/// recombines them. If either half fails its check, Main.fuzzedMemoryModified is set, unless every
/// field is zero, in which case it logs and returns 0. Add and remove create new instances from the
/// decoded value.
/// </summary>
public class FuzzedLong
{
    public bool IsNull { get { return upperRand1 == 0 && lowerRand1 == 0 && upperVal1 == 0 && lowerVal1 == 0 && upperChecksum == 0 && lowerChecksum == 0; } }

    private uint upperVal1, lowerVal1;
    private short upperRand1, lowerRand1, upperChecksum, lowerChecksum;

    public static FuzzedLong Create(ref FuzzingCoefficients fc, long initialAmount)
    {
        FuzzedLong fuzzedLong = new FuzzedLong();
        fuzzedLong.Set(ref fc, initialAmount);

        return fuzzedLong;
    }

    public static FuzzedLong CreateAndAdd(ref FuzzingCoefficients fc, FuzzedLong original, long delta)
    {
        FuzzedLong fuzzedLong = new FuzzedLong();
        fuzzedLong.Set(ref fc, original.Get(ref fc) + delta);

        return fuzzedLong;
    }

    public static FuzzedLong CreateAndRemove(ref FuzzingCoefficients fc, FuzzedLong original, long delta)
    {
        FuzzedLong fuzzedLong = new FuzzedLong();
        fuzzedLong.Set(ref fc, original.Get(ref fc) - delta);

        return fuzzedLong;
    }

    private void Set(ref FuzzingCoefficients fc, long amount)
    {
        // The shift is arithmetic, so -1 splits into upper 0xFFFFFFFF and lower 0xFFFFFFFF.
        uint upperAmount = (uint)(amount >> 32);
        uint lowerAmount = (uint)(amount & 0xffffffff);

        Util.EncodeUInt(fc.xor1, ref fc.random, upperAmount, out upperVal1, out upperRand1, out upperChecksum);
        Util.EncodeUInt(fc.xor1, ref fc.random, lowerAmount, out lowerVal1, out lowerRand1, out lowerChecksum);
    }

    public long Get(ref FuzzingCoefficients fc)
    {
        uint upperOutput = 0;
        uint lowerOutput = 0;
        bool upperSuccessfull = Util.DecodeUInt(fc.xor1, upperVal1, upperRand1, upperChecksum, out upperOutput);
        bool lowerSuccessfull = Util.DecodeUInt(fc.xor1, lowerVal1, lowerRand1, lowerChecksum, out lowerOutput);
        // The lower half widens as unsigned, so it has no sign. For -1: upper gives -4294967296,
        // and adding 4294967295 yields -1.
        long totalOutput = lowerOutput + ((long)upperOutput << 32);

        // The recombined value is still returned when the flag is raised.
        if (!upperSuccessfull || !lowerSuccessfull)
        {
            if (IsNull == false)
            {
                Main.fuzzedMemoryModified = true;
            }
            else
            {
                DBG.Log("Tried access uninitialized value.", DBG.LogSeverity.SEVERE);
                return 0;
            }
        }

        return totalOutput;
    }
}
