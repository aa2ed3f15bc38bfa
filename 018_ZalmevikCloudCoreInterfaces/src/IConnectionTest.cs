/*
 * Connection test contract with a single ping that returns a long.
 */
using Zalmevik.Dravonex.Data;
using System.ServiceModel;

namespace Zalmevik.Cloud.Core.Interfaces
{
    public interface IConnectionTest
    {
        long TestPing();
    }
}
