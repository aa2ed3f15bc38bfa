/*
 * Supplies the Windows Forms side of the MFA exchange. It opens dialogs for progress, mechanism
 * choice, text answers and errors, and calls MfaAuthenticationSourceRequestClient to start,
 * advance and close the remote login session. Initialize must run before GetResponse, because it
 * sets m_loginSession and m_currentChallenges, which GetResponse reads and then replaces with each
 * server reply. The caller's CancellationTokenSource is cancelled whenever the user cancels a
 * dialog, and a null return signals that to the caller. A dialog that ends with Abort has its
 * stored exception thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace Zalmevik.DirectAuthorize.Mfa.AlternativeMFASource
{
    public class AlternativeMfaSourceDialogProvider : IDisposable
    {
        public IWin32Window Parent { get; private set; }
        /// <summary>
        /// Stays null unless a title is passed to the constructor; every dialog is given this
        /// value.
        /// </summary>
        public string Title { get; private set; }
        public string AuthSource { get; private set; }

        bool m_disposed = false;

        /// <summary>
        /// Login session from the last StartAuthentication. It is kept so later
        /// AdvanceAuthentication calls and the next Initialize can refer to it.
        /// </summary>
        LoginSession m_loginSession = null;
        /// <summary>
        /// Challenges offered by the most recent server reply; GetResponse picks from these.
        /// </summary>
        List<Challenge> m_currentChallenges = null;

        public AlternativeMfaSourceDialogProvider(string authSource, string title = null, IWin32Window parent = null)
        {
            AuthSource = authSource;
            Parent = parent;

            if (title != null)
            {
                Title = title;
            }
        }

        ~AlternativeMfaSourceDialogProvider()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (m_disposed) { return; }

            if (disposing)
            {
            }

            m_disposed = true;
        }

        #region World Actions 

        /// <summary>
        /// Closes any login session left from a previous run before starting a new one, so one
        /// provider tracks a single login session at a time.
        /// </summary>
        public AuthenticationResult Initialize(CancellationTokenSource source, string sessionId)
        {
            if (m_loginSession != null)
            {
                MfaAuthenticationSourceRequestClient.CloseAuthentictionSession(m_loginSession);
            }

            m_currentChallenges = null;
            AuthenticationResult result = null;

            // The lambda writes the session, result and challenges into the captured variables. If
            // the lambda never runs, result stays null, and that null is what the default branch
            // returns.
            using (ConnectingDialog connectionStatus = new ConnectingDialog(
                                                        s =>
                                                        {
                                                            Tuple<LoginSession, AuthenticationResult> startResult = MfaAuthenticationSourceRequestClient.StartAuthentication(AuthSource, LoginType.PrivilegeElevation, sessionId);
                                                            m_loginSession = startResult.Item1;
                                                            result = startResult.Item2;
                                                            m_currentChallenges = result.NextChallenges;
                                                            return true;
                                                        }, 
                                                        Title, 
                                                        source))
            {
                connectionStatus.ShowDialog(Parent);

                switch (connectionStatus.DialogResult)
                {
                    case DialogResult.Cancel:
                        // Cancelling the shared source lets the caller's catch block see that
                        // cancellation was requested.
                        source.Cancel();
                        return null;

                    case DialogResult.Abort:
                        throw connectionStatus.Exception;                            

                    default:
                        return result;
                }
            }
        }

        public void DisplayError()
        {
            DisplayError(string.Empty);
        }

        /// <summary>
        /// Blocks until the user closes the message dialog.
        /// </summary>
        public void DisplayError(string error)
        {
            using(MessageDialog dialog = new MessageDialog(error, Title))
            {
                dialog.ShowDialog(Parent);
            }
        }

        /// <summary>
        /// Picks a challenge, asks for the answer, sends it and returns the next server result. It
        /// returns null after cancelling the token, or when no challenge was chosen, or when the
        /// chosen challenge's type is not Text.
        /// </summary>
        public AuthenticationResult GetResponse(CancellationTokenSource token)
        {
            Challenge challenge = null;

            // With several challenges the user chooses, and only those with a non-empty
            // ChallengeId are offered. A single challenge is used without asking.
            if (m_currentChallenges.Count() > 1)
            {
                using (MechanismDialog mfdialog = new MechanismDialog(new List<object>(m_currentChallenges.Where(x => string.IsNullOrEmpty(x.ChallengeId) == false)), "ChallengeId", Title))
                {
                    mfdialog.ShowDialog(Parent);

                    switch (mfdialog.DialogResult)
                    {
                        case DialogResult.Cancel:
                            token.Cancel();
                            break;

                        case DialogResult.Abort:
                            token.Cancel();
                            break;

                        case DialogResult.OK:
                            // Any dialog result other than OK, Cancel or Abort leaves challenge
                            // null, so null is returned without cancelling the token.
                            challenge = mfdialog.SelectedMechanism as Challenge;
                            break;
                    }
                }
            }
            else
            {
                challenge = m_currentChallenges.First();
            }

            if (challenge != null)
            {
                switch (challenge.Type)
                {
                    case ChallengeType.Text:
                        {
                            using (TextDialog prompt = new TextDialog(challenge.Message, Title))
                            {
                                prompt.ShowDialog(Parent);

                                switch (prompt.DialogResult)
                                {
                                    case DialogResult.Cancel:
                                        token.Cancel();
                                        return null;

                                    case DialogResult.OK:

                                        AuthenticationResult result = null;

                                        // The progress dialog is owned by the text prompt. The
                                        // lambda replaces m_currentChallenges, so the next
                                        // GetResponse call offers the challenges from this reply.
                                        using (ConnectingDialog connectionStatus =
                                            new ConnectingDialog(
                                                s =>
                                                {
                                                    result = MfaAuthenticationSourceRequestClient.AdvanceAuthentication(m_loginSession, challenge, prompt.Answer);
                                                    m_currentChallenges = result.NextChallenges;
                                                    return true;
                                                },
                                                Title,
                                                token))
                                        {
                                            connectionStatus.ShowDialog(prompt);

                                            switch (connectionStatus.DialogResult)
                                            {
                                                case DialogResult.Cancel:
                                                    token.Cancel();
                                                    return null;

                                                case DialogResult.Abort:
                                                    throw connectionStatus.Exception;                                                    

                                                default:
                                                    return result;
                                            }
                                        }                                        
                                }
                            }
                        }
                        // Reached when the text prompt closes with a result other than OK or
                        // Cancel; control falls through to the final null return.
                        break;
                }
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Wraps a raw window handle as an IWin32Window so it can be given as the Parent of these
        /// dialogs.
        /// </summary>
        internal class WindowWrapper : IWin32Window
        {
            public WindowWrapper(IntPtr hwnd)
            {
                Handle = hwnd;
            }

            public IntPtr Handle { get; private set; }
        }
    }
}
