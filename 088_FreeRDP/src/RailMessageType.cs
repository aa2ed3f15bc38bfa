/*
 * RemoteApp message kinds with explicit values 1 through 21, so reordering members keeps every
 * number. A new member needs an unused value. The uint backing keeps the values unsigned.
 */
namespace FreeRDP
{
    public enum RailMessageType : uint
    {
        ClientExecute = 1,
        ClientActivate = 2,
        GetSystemParam = 3,
        ClientSystemParam = 4,
        ServerSystemParam = 5,
        ClientSystemCommand = 6,
        ClientHandshake = 7,
        ServerHandshake = 8,
        ClientNotifyEvent = 9,
        ClientWindowMove = 10,
        ServerLocalMoveSize = 11,
        ServerMinMaxInfo = 12,
        ClientInformation = 13,
        ClientSystemMenu = 14,
        ClientLanguageBarInfo = 15,
        ServerLanguageBarInfo = 16,
        ServerExecuteResult = 17,
        ClientGetAppIdRequest = 18,
        ServerGetAppIdResponse = 19,
        ClientHandshakeEx = 20,
        ServerHandshakeEx = 21
    }
}
