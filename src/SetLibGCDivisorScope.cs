/*
 * Changes the library GC divisor for the span of a using block. The constructor sets the new value
 * at once, and Dispose puts back the given restore value.
 */
using System;

public struct SetLibGCDivisorScope : IDisposable
{
    // =======================================================================
    // Variables
    // =======================================================================

    int restoreValue;

    // =======================================================================
    // Functions
    // =======================================================================

    public SetLibGCDivisorScope(int newValue, int restoreValue)
    {
        Main.SetLibGCDivisor(newValue);
        this.restoreValue = restoreValue;
    }

    public void Dispose()
    {
        // A restore value of zero or less keeps the divisor at the new value.
        if (restoreValue > 0)
        {
            Main.SetLibGCDivisor(restoreValue);    
        }
    }
}
