namespace Zalmevik.Cloud.Core
{
    public class ProxyInfo
    {
        /// <summary>
        /// Spn may be null; the local proxy is created without one.
        /// </summary>
        public static ProxyInfo Create(string uri, string spn)
        {
            return new ProxyInfo { Uri = uri, Spn = spn };
        }

        public string Uri { get; set; }
        public string Spn { get; set; }
    }
}
