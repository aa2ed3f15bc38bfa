/*
 * Adapts a UPN and a serialized SID into the ICisUser form that the cloud service checks take. The
 * SID is unwrapped once in the constructor, Uuid is always null, and Cookies is the only settable
 * member.
 */
using System;
using System.Net;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.Garratia.DirectoryServices;
using System.Security.Principal;

namespace Zalmevik.DirectAuthorize.Mfa.Config
{
    internal class UserInfo : ICisUser
    {
        private string m_upn;
        private SecurityIdentifier m_sid;

        public String Upn { get { return m_upn; } }
        public SecurityIdentifier Sid { get { return m_sid; } }
        public String Uuid { get { return null; } }
        public CookieCollection Cookies { get; set; }

        public UserInfo(string upn, SerializableSid sid)
        {
            m_upn = upn;
            m_sid = sid.Value;
        }
    }
}
