/*
 * Plain value type that groups a zone's name, location, type, AdGuid, cloud tenant Uri and
 * hierarchical flag, all freely settable; being a struct, it is copied whenever it is assigned or
 * passed.
 */
using System;
using System.Security.Principal;
using Microsoft.Win32;
using System.Windows;
using Zalmevik.WinAgent.ServiceConfig.Util;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.Windows;
using Zalmevik.WinAgent.ServiceConfig.ViewModel;
using System.Windows.Controls;

namespace Zalmevik.WinAgent.ServiceConfig.Model
{
    // ZoneInfo wrappers model.
    internal struct ZoneInfo
    {
        // Zone name
        public string ZoneName { set; get; }

        // Path
        public string Location { set; get; }

        // Type
        public string ZoneType { set; get; }

        // Unique id
        public AdGuid Guid { set; get; }

        // Cloud tenant
        public Uri CloudTenant { set; get; }

        // Hierarchical property
        public bool IsHierarchical { get; set; }

        /// <summary>
        /// Returns ZoneName, so a list that shows this struct without a template or display path
        /// shows the zone name, or nothing if the name was never set.
        /// </summary>
        public override string ToString()
        {
            return ZoneName;
        }
    }
}
