/*
 * Request kinds; DEFAULT, the only member, has the value 0.
 */
using Zalmevik.Cloud.Core.Interfaces;

namespace Zalmevik.Cloud.Core.Interfaces
{
    public enum RequestType
    {
        DEFAULT = 0,
    }
}
