using Zalmevik.Dravonex.Core.Encryption;
using Zalmevik.Dravonex.Data;
using System;
using System.Collections.Generic;

namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// Interface for adminsitrative account manager
    /// CAMINT-74 requires to create customized administrative domain account with target authentication methods
    /// CAMINT-2574 requires to save the administrative account for the target domain
    /// </summary>
    public interface IAdministrativeAccountManager
    {
        /// <summary>
        /// This returns the status of a domain account as a DataEntity; see AccountStatus.
        /// </summary>
        DataEntity GetDomainAccountStatus(string uuid, string username);

        /// <summary>
        /// This sets one account for every domain in the list; the password is passed as a
        /// SafeString.
        /// </summary>
        void SetAdministrativeAccounts(List<string> domainList, string pvid, string user, string uuid, SafeString password);

        List<DataEntity> GetAdministrativeAccounts(List<string> domainList);

        /// <summary>
        /// This runs the action with the administrative account for the domain; the Try form exists
        /// for callers that must not fail outright.
        /// </summary>
        void ExecuteWithAdministrativeAccount(string domain, Action<string, string, SafeString> action);

        /// <summary>
        /// This is the Try form of the method above.
        /// </summary>
        void TryExecuteWithAdministrativeAccount(string domain, Action<string, string, SafeString> action);

        /// <summary>
        /// This generic form returns the result of the function.
        /// </summary>
        T ExecuteWithAdministrativeAccount<T>(string domain, Func<string, string, SafeString, T> func);

        /// <summary>
        /// This is the Try form of the generic method.
        /// </summary>
        T TryExecuteWithAdministrativeAccount<T>(string domain, Func<string, string, SafeString, T> func);
    }
}
