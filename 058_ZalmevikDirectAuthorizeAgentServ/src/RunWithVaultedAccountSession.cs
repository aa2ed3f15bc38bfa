/*
 * Holds one request to run a program under a vaulted account, together with the caller's tenant,
 * SID, authentication types, account list and token. Callers fill it through StoreValues and the
 * property setters. The UserToken setter keeps a private AccessToken built from the given token's
 * identity, and Dispose or CollectionDispose release it.
 */
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAudit.Common.Dz;
using Zalmevik.DirectAuthorize.Session.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;

#pragma warning disable 0162

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    /// <summary>
    /// A succinct class to cache starting user privileges and RunWithVaultedAccount request.
    /// It's useful when running in middle of session constructing or validating procedure.
    /// </summary>
    public class RunWithVaultedAccountSession : IDisposable
    {
        #region Properties

        public VaultedAccount SelectedAccount { get; private set; }
        public string Application { get; private set; }
        public string Arguments { get; private set; }
        public string Command { get; private set; }
        public string StartIn { get; private set; }
        public string DesktopName { get; private set; }
        public string Tenant { get; set; }
        public List<VaultedAccount> VaultedAccounts { get; set; }
        public AuthenticationType Authenticated { get; set; }
        public AuthenticationType AuthType { get; set; }
        public SecurityIdentifier ActualUserSid { get; set; }

        public AccessToken UserToken 
        { 
            get { return m_userToken; } 

            set 
            { 
                // The earlier token is released first, so reassigning the property or setting it
                // to null does not leave the previous copy undisposed.
                if (m_userToken != null)
                {
                    m_userToken.Dispose();
                    m_userToken = null;
                }

                if(value != null)
                {
                    // A new AccessToken is built from the identity instead of keeping the passed
                    // object, so the caller still owns and must dispose the value it passed.
                    m_userToken = new AccessToken(value.WindowsIdentity);
                }
            }
        }

        #endregion

        #region Local variable
        private AccessToken m_userToken;
        #endregion

        #region Destructor & disposing

        /// <summary>
        /// Destructor
        /// </summary>
        ~RunWithVaultedAccountSession()
        {
            // The finalizer passes false, so it only marks the instance disposed and does not
            // touch the token.
            this.Dispose(false);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        bool m_disposed;
        /// <summary>
        /// Dispose
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls return here, so disposing more than once has no further effect.
            if (m_disposed)
                return;

            if (disposing)
            {
                if (m_userToken != null)
                {
                    m_userToken.Dispose();
                    m_userToken = null;
                }
            }
            m_disposed = true;
        }

        /// <summary>
        /// Disposes each session in enumeration order; a null collection or a null element throws.
        /// </summary>
        public static void CollectionDispose(IEnumerable<RunWithVaultedAccountSession> collection)
        {
            foreach(RunWithVaultedAccountSession session in collection)
            {
                session.Dispose();
            }
        }

        #endregion

        #region Others

        public void StoreValues(GetVaultedAccountsRequest request)
        {
            this.Application = request.Application;
            this.Arguments = request.Arguments;
            // Command is Application alone when Arguments is null or empty; with "app.exe" and
            // "/x" it becomes "app.exe /x", joined by one space.
            this.Command = string.IsNullOrEmpty(request.Arguments)
                           ? request.Application
                           : SafeFormat.Format("{0} {1}", request.Application, request.Arguments);
        }

        /// <summary>
        /// Unlike the other overload, this one also sets StartIn, DesktopName and SelectedAccount,
        /// which the other leaves as they were.
        /// </summary>
        public void StoreValues(RunWithVaultedAccountRequest request)
        {
            this.Application = request.Application;
            this.Arguments = request.Arguments;
            this.Command = string.IsNullOrEmpty(request.Arguments)
                           ? request.Application
                           : SafeFormat.Format("{0} {1}", request.Application, request.Arguments);
            this.StartIn = request.StartIn;
            this.DesktopName = request.DesktopName;
            this.SelectedAccount = request.Account;
        }

        /// <summary>
        /// Compares two sequences as multisets: order is ignored, but duplicates must appear the
        /// same number of times in both.
        /// </summary>
        static bool Equals<T>(IEnumerable<T> src1, IEnumerable<T> src2)
        {
            var temp = src2.ToList();
            if (temp.Count != src1.Count())
            {
                return false;
            }

            foreach(var item in src1)
            {
                // Each match is removed so it cannot pair twice. With {a,a,b} against {a,b,b}, the
                // first a removes one a, leaving {b,b}, and the second a finds no match, giving
                // false.
                var match = temp.FindIndex(x => item.Equals(x));
                if (match < 0)
                {
                    return false;
                }

                temp.RemoveAt(match);
            }

            return !temp.Any();
        }

        #endregion
    }
}
#pragma warning restore 0162
