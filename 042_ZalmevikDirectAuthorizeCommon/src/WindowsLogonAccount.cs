/*
 * Holds identity facts about one Windows logon account as plain settable properties; nothing here
 * keeps Type, SamName, Sid and DN consistent with each other.
 */
using System;
using System.Security.Principal;
using Zalmevik.Garratia.DirectoryServices;

namespace Zalmevik.DirectAuthorize.Common
{
    public class WindowsLogonAccount
    {
        /// <summary>
        /// Account type 
        /// </summary>
        public AccountType Type { get; set; }

        /// <summary>
        /// SAM account name
        /// </summary>
        public SamName SamName { get; set; }

        public SecurityIdentifier Sid { get; set; }

        public String DN { get; set; }
    }
}
