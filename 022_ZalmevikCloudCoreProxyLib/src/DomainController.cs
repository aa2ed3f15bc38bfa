/*
 * Defines three enumerations about domain controllers: a flag set of selection options, the names
 * of fields describing a controller, and functional levels whose numbers mirror the
 * domainControllerFunctionality attribute.
 */
using System;
using System.DirectoryServices;
using System.DirectoryServices.Protocols;
using System.DirectoryServices.ActiveDirectory;
using System.Security.Principal;
using log4net;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    [Flags]
    public enum DCSelectionOption
    {
        None = 0x0,

        /// <summary>
        /// ThrowOnNoDC is a bit, so test it with HasFlag or a bitwise AND when options are
        /// combined.
        /// </summary>
        ThrowOnNoDC = 0x1
    }

    public enum DomainControllerFields
    {
        Name,
        DomainName,
        ForestName,
        SiteName,
        FunctionalityLevel,
        SupportedControl,
        IsCurrentForest,
        IsGC,
        IsReadOnly,
        IsOnline,
        LastConnected,
        LastCostCalculated
    }

    public enum DomainControllerFunctionalLevel
    {
        DS_BEHAVIOR_WIN2000        = 0x0,
        DS_BEHAVIOR_WIN2003        = 0x2,
        DS_BEHAVIOR_WIN2008        = 0x3,
        DS_BEHAVIOR_WIN2008R2      = 0x4,
        DS_BEHAVIOR_WIN2012        = 0x5,
        DS_BEHAVIOR_WIN2012R2      = 0x6
    }
}
