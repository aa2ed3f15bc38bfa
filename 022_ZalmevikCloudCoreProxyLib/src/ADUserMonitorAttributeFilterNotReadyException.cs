/*
 * Exception thrown by the filter helper when the monitored-attribute list is absent or empty in
 * Settings; it carries only a message.
 */
using System;
using log4net;
using System.DirectoryServices.Protocols;
using System.Security.Principal;
using Microsoft.CSharp.RuntimeBinder;
using System.Collections.Concurrent;
using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Core.Extensions;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    public class ADUserMonitorAttributeFilterNotReadyException : Exception
    {
        public ADUserMonitorAttributeFilterNotReadyException(string message) : base(message)
        {
        }
    }
}
