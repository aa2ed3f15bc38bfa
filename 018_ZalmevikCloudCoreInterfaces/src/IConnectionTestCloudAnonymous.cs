/*
 * Anonymous cloud test contract that offers a plain ping, gets cloud pipe data from arguments, and
 * pings back using that pipe data.
 */
using Zalmevik.Dravonex.Data;
using System.ServiceModel;

namespace Zalmevik.Cloud.Core.Interfaces
{
    public interface IConnectionTestCloudAnonymous
    {
        long TestPing();

        CloudPipeData GetCloudPipeData(DataEntity args);

        long TestPingBack(CloudPipeData cloudPipeData, DataEntity additionalData);
    }
}
