using System;
using Zalmevik;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// Results of role calculations
    /// </summary>
    /// <typeparam name="TKey">Key type</typeparam>
    /// <typeparam name="TValue">Value Type</typeparam>
    public class Result<TKey, TValue>
    {
        /// <summary>
        /// Key value
        /// </summary>
        public TKey Key { get; set; }
        /// <summary>
        /// Value type
        /// </summary>
        public TValue Value { get; set; }
        /// <summary>
        /// Excpetion results
        /// </summary>
        public Exception Exception { get; set; }
        /// <summary>
        /// Human readable string which contains key/value/exception
        /// </summary>
        /// <returns>human readable string</returns>
        public override string ToString()
        {
            return SafeFormat.Format("(Key={0}, Value={1}, Exception={2})",
                Key == null || Key.Equals(default(TKey)) ? "<none>" : Key.ToString(),
                Value == null || Value.Equals(default(TValue)) ? "<none>" : Value.ToString(),
                Exception == null ? "<none>" : Exception.ToString()
                );
        }
    }
}
