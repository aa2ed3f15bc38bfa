/*
 * Names the twelve fields an event record can carry, each with a fixed integer value from 0 to 11.
 */
using System.Security.Cryptography;

namespace Zalmevik.Dravonex.Core
{
    public enum EventKeys
    {
        WhenLogged = 0,
        WhenOccurred = 1,
        NormalizedUser = 2,
        EventSource = 3,
        EventType = 4,
        Level = 5,
        UserGuid = 6,
        EntityUuid = 7,
        EntityName = 8,
        OldEntity = 9,
        NewEntity = 10,
        Tenant = 11,
    }

}
