using System.Collections.Generic;

namespace Zalmevik.Dravonex.Core
{
    /// <summary>
    /// Password spec interface for some password generation algorithm
    /// </summary>
    public interface IPasswordSpec
    {
        /// <summary>
        /// get minimal expected length
        /// </summary>
        /// <returns>min length</returns>
        int GetMinLength();

        /// <summary>
        /// get maximal expected length
        /// </summary>
        /// <returns>Max number of chars</returns>
        int GetMaxLength();

        /// <summary>
        /// get all characters can be used by the algorithm. The result must be deterministic no change on different calling
        /// for example 0134443 should match /[0-3]+/.
        /// </summary>
        /// <returns>All characters which can be used to generate the password.</returns>
        List<char> GetAllCharacters();

        /// <summary>
        /// Get shuffled password classes.  Again, the resulting list must be deterministic on different calling
        /// for example tm432Tppp3P34+_ should match {/[tT]+/.*/[a-z]+/.*/[A-Z]+/.*/[0-9]+/.*/\W+/} to guarantee the heterogeneity.
        /// </summary>
        /// <returns>Shuffled password classes</returns>
        List<List<char>> GetShuffledPasswordClasses();
    }
}
