/*
 * Holds the outcome of one cache lookup: the key, whether it was found, the value, and any
 * exception. It only builds objects and a readable ToString, with no serialization.
 */
using System;
using Cfw = Zalmevik.Garratia;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Common
{
    public class CacheResult<TKey, TValue>
    {
        public TKey Key { get; set; }
        public bool Found { get; set; }
        public TValue Value { get; set; }
        public Exception Exception { get; set; }

        public override string ToString()
        {
            return Cfw.SafeFormat.Format(
                "(Key={0}, Found={1}, Value={2}, Exception={3})",
                Equals(Key, default(TKey)) ? "<none>" : Key.ToString(),
                Found,
                Equals(Value, default(TValue)) ? "<none>" : Value.ToString(),
                Exception == null ? "<none>" : Exception.ToString());
        }
    }
}
