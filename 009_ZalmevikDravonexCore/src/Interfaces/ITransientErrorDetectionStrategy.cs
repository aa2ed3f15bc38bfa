using System;

namespace Zalmevik.Dravonex.Core.Interfaces
{
    /// <summary>
    /// Abstracts error dectection strategy
    /// </summary>
    public interface ITransientErrorDetectionStrategy
    {
        /// <summary>
        /// Dectects whether the specified exception represents a
        /// transient failure that can be compensated by a reties.
        /// </summary>
        /// <param name="ex">The exception object to be verified.</param>
        /// <returns>true if the specified exception is considered as transient; otherwise false.</returns>
        bool IsTransient(Exception ex);
    }
}
