using System;


namespace Zalmevik.Dravonex.Core
{
    /// <summary>
    /// Abstract thread context stash for some common thread information, like authenticated user name.
    /// </summary>
    public interface IThreadContextStash
    {
        /// <summary>
        /// Set value to specific name.
        /// </summary>
        /// <typeparam name="T">Type of value</typeparam>
        /// <param name="name">Name. if name alreay exist, expired value will be replaced. If name is "expired", any other name will be discarded. 
        /// i.e. "expired" should always be read before read other names, or stale data may be gotten</param>
        /// <param name="value">Value </param>
        void Set<T>(String name, T value);

        /// <summary>
        /// Remove value from thread 
        /// </summary>
        /// <param name="name">name to remove</param>
        /// <returns>True if value for name is found and removed; false if no value is associated by this name</returns>
        bool Remove(String name);

        /// <summary>
        /// Get value for specific name.
        /// </summary>
        /// <typeparam name="T">Type of value</typeparam>
        /// <param name="name">Name to get value</param>
        /// <param name="factory">If value is not found, factory function to create value</param>
        /// <returns>Found/default value. Exception will throw up if wrong timeout format and no available default value.</returns>
        T Value<T>(String name, Func<T> factory);

        /// <summary>
        /// Clear up all value on this thread
        /// </summary>
        void Clear();
    }
}
