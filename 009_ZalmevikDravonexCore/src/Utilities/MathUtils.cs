namespace Zalmevik.Dravonex.Core.Utilities
{
    /// <summary>
    /// utility methods that could not be found in standard C# libraries.
    /// </summary>
    public static class MathUtils
    {
        /// <summary>
        /// memory barrier implementation of interlocked update of a static integer with maximum
        /// </summary>
        public static long InterlockedMax(ref long maxHolder, long compareAgainst)
        {
            // Returns the value seen after the loop; it is never below compareAgainst unless
            // another thread lowered the holder meanwhile.
            long prevVal = System.Threading.Interlocked.Read(ref maxHolder);
            while (compareAgainst > prevVal)
            {
                // Result is ignored; rereading handles both success and a racing writer, and the
                // loop repeats until the holder is not smaller.
                System.Threading.Interlocked.CompareExchange(ref maxHolder, compareAgainst, prevVal);
                prevVal = System.Threading.Interlocked.Read(ref maxHolder);
            }
            return prevVal;
        }

    }

    
   
}
