using System;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Zalmevik.Cloud.Saas.ProxyPlugin
{
	[ServiceContract(Namespace = "http://schemas.microsoft.com/ActiveDirectory/FederationService/2005/07/")]
	public interface IFedServer
	{
		/// <summary>
		/// Action and ReplyAction must equal the SOAP actions the management tools send and expect.
		/// </summary>
		[OperationContract(Action = "http://schemas.microsoft.com/ActiveDirectory/FederationService/2005/07/GetFsTrustInformation", ReplyAction= "http://schemas.microsoft.com/ActiveDirectory/FederationService/2005/07/GetFsTrustInformationResponse")]
        [WebInvoke(Method = "POST")]
        GetFsTrustInformationResponse GetFsTrustInformation(VersionInformation wsVersion);

    }

    /// <summary>
    /// Only the name of None is sent; member names are the wire values.
    /// </summary>
    public enum RevocationFlags
	{
		None,
		CheckEndCert,
		CheckEndCertCacheOnly,
		CheckChain,
		CheckChainCacheOnly,
		CheckChainExcludeRoot,
		CheckChainExcludeRootCacheOnly
	}
}
