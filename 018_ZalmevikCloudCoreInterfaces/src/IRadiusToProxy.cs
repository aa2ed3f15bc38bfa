/*
 * Contract with one method that passes a configuration entity to the proxy.
 */
using Zalmevik.Dravonex.Data;
using System.ServiceModel;

namespace Zalmevik.Cloud.Core.Interfaces
{
    public interface IRadiusToProxy
    {

        #region IRadiusToProxy Members

        void SetConfig(DataEntity config);

        #endregion
    }
}
