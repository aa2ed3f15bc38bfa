using System;

namespace Zalmevik.DirectAuthorize.Mfa
{
    /// <summary>
    /// The tenant answers only when its TLS certificate is not checked: the certificate is not
    /// trusted on this computer.
    /// </summary>
    [Serializable]
    public class UntrustedTlsException : Exception
    {
        public UntrustedTlsException(string host)
            : base(string.Format("The TLS certificate of {0} is not trusted.", host))
        {
            Host = host;
        }

        public string Host { get; private set; }
    }
}
