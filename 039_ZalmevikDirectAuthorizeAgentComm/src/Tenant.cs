/*
 * Represents a tenant known by an ID, a URL or both. GetTenant builds one from whichever values
 * are present, and equality treats two tenants as equal when either identifier matches. Binary
 * serialization writes and reads the fields in a fixed order.
 */
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;
using System;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    public class Tenant : Serializable
    {
        public string Id { get; private set; }
        public Uri Url { get; private set; }

        /// <summary>
        /// Leaves Id and Url null so that Deserialize can fill them in afterwards.
        /// </summary>
        public Tenant() { }

        public Tenant(string id) : this(id, null) { // Second parameter is null in this case, which will be set in the main constructor below
        }

        public Tenant(Uri url) : this(string.Empty, url) { // First parameter is string.Empty, which will be set in the main constructor below
        }

        public Tenant(string id, Uri url)
        {
            // At least one identifier must be present. For example, Tenant((Uri)null) reaches this
            // point with an empty ID and a null URL, so it throws.
            if (string.IsNullOrEmpty(id) && url == null)
            {
                throw new ArgumentNullException("Both tenant ID and URL cannot be null");
            }
            this.Id = id;
            this.Url = url;
        }
        public static Tenant GetTenant(string tenantId, string tenantUrl)
        {
            // An empty or null URL string becomes a null Uri. A non-empty string goes to the Uri
            // constructor, which throws if the string is not a valid URI.
            return GetTenant(tenantId, string.IsNullOrEmpty(tenantUrl) ? null : new Uri(tenantUrl));
        }
        public static Tenant GetTenant(string tenantId, Uri tenantUrl)
        {
            Tenant tenant = null;

            if (!string.IsNullOrEmpty(tenantId) && tenantUrl != null)
            {
                tenant = new Tenant(tenantId, tenantUrl);
            }
            else if (string.IsNullOrEmpty(tenantId) && tenantUrl != null)
            {
                tenant = new Tenant(tenantUrl);
            }
            else if (!string.IsNullOrEmpty(tenantId) && tenantUrl == null)
            {
                tenant = new Tenant(tenantId);
            }
            // Stays null when both the ID and the URL are missing, instead of throwing as the
            // constructor does.
            return tenant;
        }
        public static bool operator == (Tenant t1, Tenant t2)
        {
            bool result = false;
            if (ReferenceEquals(t1, null) && ReferenceEquals(t2, null))
            {
                return true;
            }
            if (ReferenceEquals(t1, null) || ReferenceEquals(t2, null))
            {
                return false;
            }

            // Tenant("abc") equals Tenant("ABC", someUrl) because IDs are compared ignoring case.
            if (!string.IsNullOrEmpty(t1.Id) && !string.IsNullOrEmpty(t2.Id) && t1.Id.Equals(t2.Id, StringComparison.OrdinalIgnoreCase)) // matches if tenant id's are same
            {
                return true;
            }
            // Reached when the IDs are missing or differ, so Tenant("a", u) equals Tenant("b", u).
            if (t1.Url != null && t2.Url != null && t1.Url == t2.Url) // Matches if url's are the same
            {
                return true;
            }
            return result;
        }
        public static bool operator !=(Tenant t1, Tenant t2)
        {
            return !(t1 == t2);
        }
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            // Deserialize reads in this same order (URL, then ID), so both methods must change
            // together.
            simpleBinaryWriter.Write(Url);
            simpleBinaryWriter.Write(Id);
        }
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Url = simpleBinaryReader.ReadUri();
            Id = simpleBinaryReader.ReadString();
        }
    }
}
