using System;

namespace Zalmevik.Saas.Common
{
    /// <summary>
    /// Checks for scripted web clients: a failed check throws HttpClientException with the
    /// message given.
    /// </summary>
    public abstract class HttpClientAssertion
    {
        protected void Assert(bool condition, string message)
        {
            if (!condition)
                throw new HttpClientException(message);
        }

        protected void AssertEquals(object actual, object expected, string message)
        {
            if (!Equals(actual, expected))
                throw new HttpClientException(message);
        }
    }
}
