/*
 * Lists five HTTP verbs, numbered from 0 (GET) to 4 (DELETE) in order.
 */
using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Data;
using Zalmevik.Dravonex.Helpers.Log4net;
using log4net;

namespace Zalmevik.Server.Common
{
    public enum HttpMethods
    {
        GET,
        POST,
        PUT,
        PATCH,
        DELETE
    }
}
