using System;
using System.Net;
using System.Security.Principal;
using Zalmevik.Garratia.DirectoryServices;

namespace Zalmevik.DirectAuthorize.Mfa
{
    /// <summary>
    /// The user an MFA challenge is for: the SID and SAM name the client gave, and the UPN the
    /// cloud knows the user by, worked out the first time it is asked for.
    /// </summary>
    public class MfaUser : ICisUser
    {
        private readonly Lazy<string> m_upn;

        public MfaUser(SecurityIdentifier sid, SamName samName, Func<string> upn)
        {
            Sid = sid;
            SamName = samName;
            m_upn = new Lazy<string>(upn);
        }

        public SecurityIdentifier Sid { get; private set; }

        public SamName SamName { get; private set; }

        public string Upn
        {
            get { return m_upn.Value; }
        }

        public string Uuid { get; set; }

        public CookieCollection Cookies { get; set; }
    }

    /// <summary>
    /// One MFA conversation between a client process and the cloud: the user, the cloud service
    /// answering it and whether it has succeeded. The agent keeps it under a random key until the
    /// client ends it.
    /// </summary>
    public class MfaSession : IDisposable
    {
        public MfaSession(MfaUser user, int processId)
        {
            User = user;
            ProcessId = processId;
        }

        public MfaUser User { get; private set; }

        /// <summary>
        /// The client process that started the session; only it may continue it
        /// </summary>
        public int ProcessId { get; private set; }

        public CloudHttpService Service { get; set; }

        public bool Success { get; set; }

        public void Dispose()
        {
            if (Service != null)
            {
                Service.Dispose();
                Service = null;
            }
        }
    }
}
