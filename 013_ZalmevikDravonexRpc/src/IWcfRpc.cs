/*
 * Declares the single WCF operation that sends a method name plus call-info and argument JSON and
 * returns a string result.
 */
namespace Zalmevik.Dravonex.Rpc
{
    [System.ServiceModel.ServiceContract(Namespace = "http://mobile.zalmevik.com/", Name = "IWcfRpc")]
    public interface IWcfRpc
    {
        #region Client management

        [System.ServiceModel.OperationContract]
        string ExecuteJsonMethod(string methodName, string callInfoJson, string argsJson);

        #endregion
    }
}
