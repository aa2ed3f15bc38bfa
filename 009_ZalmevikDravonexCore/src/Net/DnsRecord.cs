/*
 * Base for DNS record types that sets each record's query type once, when it is constructed.
 */
namespace Zalmevik.Dravonex.Core.Net
{
    public abstract class DnsRecord
    {
        protected internal DnsRecord(QueryTypes typeTag)
        {
            TypeTag = typeTag;
        }

        public QueryTypes TypeTag { get; private set; }
    }
}
