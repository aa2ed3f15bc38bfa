/*
 * One-method contract for an object that supplies SessionDetails on request.
 */
using Zalmevik.Dravonex.Data;
using Zalmevik.Server.Interface;

namespace Zalmevik.Server.Common
{
    public interface IProtocolJumpDetails
    {
        SessionDetails GetSessionDetails();
    }
}
