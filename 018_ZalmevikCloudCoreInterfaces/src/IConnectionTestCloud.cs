/*
 * Cloud-side connection test that pings back using cloud pipe data plus extra data and returns a
 * long.
 */
using Zalmevik.Dravonex.Data;
using System.ServiceModel;

namespace Zalmevik.Cloud.Core.Interfaces
{
    public interface IConnectionTestCloud
    {
        long TestPingBack(CloudPipeData cloudPipeData, DataEntity additionalData);
    }
}
