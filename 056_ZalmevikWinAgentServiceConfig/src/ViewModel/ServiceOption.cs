/*
 * Declares ServiceType, an enum with three values: Zone, Audit and Identity.
 */
using Zalmevik.Garratia;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Configuration;
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.WinAgent.ServiceConfig.Util;
using System;
using System.ComponentModel;
using System.Windows.Threading;
using System.Resources;
using System.ServiceProcess;
using System.Windows;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.WinAgent.ServiceConfig.Model;
using Zalmevik.DirectAuthorize.Agent.Config;
using Zalmevik.WinAgent.ServiceConfig.View;
using Zalmevik.Garratia.DirectoryServices;
using System.Diagnostics.CodeAnalysis;

namespace Zalmevik.WinAgent.ServiceConfig.ViewModel
{
    /// <summary>
    /// Underlying values follow declaration order, Zone 0, Audit 1 and Identity 2, so reordering
    /// members changes any stored or compared numbers.
    /// </summary>
    public enum ServiceType
    {
        Zone,
        Audit,
        Identity
    }
}
