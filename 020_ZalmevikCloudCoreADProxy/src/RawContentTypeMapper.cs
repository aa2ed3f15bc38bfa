/*
 * Maps every incoming content type to Raw, so WCF hands request bodies over as unparsed binary
 * streams.
 */
using System.ServiceModel.Channels;

namespace Zalmevik.Cloud.Core.ADProxy
{
    public class RawContentTypeMapper : WebContentTypeMapper
    {
        public override WebContentFormat GetMessageFormatForContentType(string contentType)
        {
            return WebContentFormat.Raw;
        }
    }
}
