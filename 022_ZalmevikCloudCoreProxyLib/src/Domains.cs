/*
 * Names the fields that describe a forest and a domain in two enumerations, covering naming
 * contexts, identifiers and whether each is the current one.
 */
using System;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using log4net;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    public enum ForestFields
    {
        Name,
        IsCurrentForest,
        ConfigurationNamingContext,
        SchemaNamingContext,
        HasSiteInfo
    }

    public enum DomainFields
    {
        Fqdn,
        NetBiosName,
        ForestName,
        IsCurrentForest,
        IsCurrentDomain,
        Guid,
        Sid,
        NamingContext,
        ForeignSecurityPrincipalsContainerDN
    }
}
