/*
 * Drives a multi-factor challenge through Windows Forms dialogs, sending every server call through
 * the ICisService passed to the constructor. Initialize shows a connecting dialog while the
 * service starts the challenge. SetMechanism then stores the offered mechanisms, and
 * GetAuthResponse lets the user pick one and answers it by a dialog chosen from its AnswerType.
 * Mechanisms, SelectedMechanism, IsCancelled and HasError are the state these calls share, so
 * SetMechanism has to run before GetAuthResponse. When the user cancels a dialog, the caller's
 * CancellationTokenSource is cancelled and IsCancelled is set, so the caller can tell a cancel
 * from a failed answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Zalmevik.Garratia;
using static Zalmevik.DirectAuthorize.Agent.Common.RestPost;
using static Zalmevik.DirectAuthorize.Agent.Common.RestResponses;
using System.Security;
using System.Threading;

namespace Zalmevik.DirectAuthorize.Mfa
{
    public class CisDialogProvider : IChallengeProvider, IDisposable
    {
        #region utility class

        /// <summary>
        /// Simple wrapper class to convert an IntPtr into an IWin32Window
        /// </summary>
        internal class WindowWrapper : IWin32Window
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="hwnd">Window handle</param>
            public WindowWrapper(IntPtr hwnd)
            {
                Handle = hwnd;
            }

            /// <summary>
            /// Original Window handle
            /// </summary>
            public IntPtr Handle { get; private set; }
        }
        #endregion utility class

        #region Properties
        /// <summary>
        /// Null until SetMechanism stores the caller's list; GetAuthResponse reads it without a
        /// null check.
        /// </summary>
        private List<ChallengeMechanism> Mechanisms { get; set; }
        /// <summary>
        /// Owner window for every ShowDialog call; a null parent shows the dialogs without an
        /// owner.
        /// </summary>
        private IWin32Window Parent { get; set; }
        private ICisService Service { get; set; }

        /// <summary>
        /// True when dialog providers have to exit abruptly
        /// </summary>
        public bool HasError { get; private set; }

        /// <summary>
        /// True when authentication has been cancelled
        /// </summary>
        public bool IsCancelled { get; private set; }
        #endregion Properties

        #region Members
        /// <summary>
        /// Passed as the caption to every dialog this class opens; null when the constructor got no
        /// title.
        /// </summary>
        private readonly string m_title = null;
        private bool m_disposed = false;
        #endregion Members

        #region Ctor/Dtor
        /// <summary>
        /// Same as the full constructor, with no owner window.
        /// </summary>
        public CisDialogProvider(ICisService service, string title = null) :
            this(service: service, parent: null, title: title)
        {
        }
        public CisDialogProvider(ICisService service, IWin32Window parent, string title = null) :
            base()
        {
            // A service is required because every challenge step calls it.
            if (service == null)
                throw new ArgumentNullException("service");

            Parent = parent;
            Service = service;
            m_title = title;
        }
        /// <summary>
        /// The finalizer path passes false, so only the shared flag update runs.
        /// </summary>
        ~CisDialogProvider()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The m_disposed flag makes repeated calls no-ops; neither branch has anything to release.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (m_disposed)
                return;
            if (disposing)
            {
                //No managed members exposed
            }

            //no unmanaged members exposed
            m_disposed = true;
        }
        #endregion Ctor/Dtor

        #region IChallengeProvider
        /// <summary>
        /// Shows the error dialog with an empty message.
        /// </summary>
        public void DisplayError() { DisplayError(string.Empty); }
        /// <summary>
        /// HasError is set only after the modal message dialog closes, whatever button closed it.
        /// </summary>
        public void DisplayError(string error)
        {
            using (var dlg = new MessageDialog(error, m_title))
                dlg.ShowDialog(Parent);
            HasError = true;
        }

        /// <summary>
        /// Clears SelectedMechanism, then runs StartChallenge inside the ConnectingDialog lambda
        /// with the token the dialog supplies. The result is captured into resp by the closure. A
        /// cancel returns null, and an Abort result rethrows the exception the dialog stored.
        /// </summary>
        public Response Initialize(CancellationTokenSource source, ICisUser user = null)
        {
            //Reset SelectedMechanism
            this.SelectedMechanism = null;

            Response resp = null;
            using (var dlg = new ConnectingDialog(
                f: (s) =>
                {
                    resp = Service.StartChallenge(user, s);
                    return true;
                },
                title: m_title,
                source: source))
            {
                dlg.ShowDialog(Parent);
                if (dlg.DialogResult == DialogResult.Cancel)
                {
                    // Cancelling the caller's source lets other work sharing that token stop as
                    // well.
                    source.Cancel();
                    IsCancelled = true;
                    return null;
                }
                else if (dlg.DialogResult == DialogResult.Abort)
                    throw dlg.Exception;

                return resp;
            }
        }

        /// <summary>
        /// Keeps a reference to the caller's list; no mechanism is chosen here.
        /// </summary>
        public void SetMechanism(List<ChallengeMechanism> mechanisms, CancellationTokenSource source)
        {
            //Set mechanism to authenticate
            Mechanisms = mechanisms;
        }

        /// <summary>
        /// Set by GetAuthResponse to the chosen mechanism, or to null when nothing was chosen;
        /// Initialize resets it to null.
        /// </summary>
        public ChallengeMechanism SelectedMechanism { get; private set; }

        public Response GetAuthResponse(CancellationTokenSource source)
        {
            Response resp = null;
            ChallengeMechanism mechanism = null;

            // With two or more mechanisms the user picks from those with a non-empty MenuText.
            // With exactly one, it is used directly, and an empty list makes First throw
            // InvalidOperationException.
            if (Mechanisms.Count > 1)
            {
                // The dialog takes a plain object list and is told to display each item's MenuText
                // member.
                using (var mechanismDlg = new MechanismDialog(new List<object>(Mechanisms.Where(x => !string.IsNullOrEmpty(x.MenuText))), "MenuText", this.m_title))
                {
                    mechanismDlg.ShowDialog(Parent);
                    if (mechanismDlg.DialogResult == DialogResult.Cancel)
                    {
                        source.Cancel();
                        this.IsCancelled = true;
                    }
                    else if (mechanismDlg.DialogResult == DialogResult.Abort)
                    {
                        // An Abort from the picker is logged with the full list and ends the flow
                        // with NotImplementedException.
                        Log.Error("No selectable mechanisms: '{0}'", Mechanisms.ListToString());
                        throw new NotImplementedException();
                    }
                    else if (mechanismDlg.DialogResult == DialogResult.OK)
                        mechanism = mechanismDlg.SelectedMechanism as ChallengeMechanism;
                }
            }
            else
                mechanism = Mechanisms.First();

            // When mechanism is still null, after a cancel or any other dialog result, no answer
            // is sent and null is returned.
            SelectedMechanism = mechanism;
            if (mechanism != null)
            {
                switch (mechanism.AnswerType)
                {
                    // Out-of-band only: the PendingDialog sends a StartOOB post under the caller's
                    // token and waits for the result, which becomes resp only on OK.
                    case "StartOob":
                        using (var dlg = new PendingDialog(message: GetPendingMessage(mechanism),
                                                           f: () =>
                                                           {
                                                               using (var post = GetOobPost(mechanism.MechanismId))
                                                                   return Service.AdvanceAuthentication(mechanism.Name, post, source);
                                                           },
                                                           title: this.m_title))
                        {
                            dlg.ShowDialog(Parent);
                            if (dlg.DialogResult == DialogResult.Cancel)
                            {
                                source.Cancel();
                                IsCancelled = true;
                            }
                            else if (dlg.DialogResult == DialogResult.Abort)
                                throw dlg.Exception;
                            else if (dlg.DialogResult == DialogResult.OK)
                                resp = dlg.Response;
                        }
                        break;
                    case "StartTextOob":
                        // A separate token source is handed to the code dialog. The first lambda
                        // starts the out-of-band request with the token the dialog supplies, and
                        // the second lambda sends a typed code c as an Answer under the caller's
                        // token. The user can therefore either finish out-of-band or type the
                        // code.
                        using (var cancelSource = new CancellationTokenSource())
                        {
                            using (var dlg = new CodeDialog(GetCodeMessage(mechanism),
                                                            (s) =>
                                                            {
                                                                using (var post = GetOobPost(mechanism.MechanismId))
                                                                    return Service.AdvanceAuthentication(mechanism.Name, post, s);
                                                            },
                                                            (c) =>
                                                            {
                                                                using (var post = GetTextPost(mechanism.MechanismId, c))
                                                                    return Service.AdvanceAuthentication(mechanism.Name, post, source);
                                                            },
                                                            this.m_title, cancelSource))
                            {
                                dlg.ShowDialog(Parent);
                                if (dlg.DialogResult == DialogResult.Cancel)
                                {
                                    source.Cancel();
                                    // Both sources are cancelled so the pending out-of-band
                                    // request stops along with the caller's work.
                                    cancelSource.Cancel();
                                    IsCancelled = true;
                                }
                                else if (dlg.DialogResult == DialogResult.Abort)
                                    throw dlg.Exception;
                                else if (dlg.DialogResult == DialogResult.OK)
                                    resp = dlg.Response;
                            }
                        }
                        break;
                    // The answer is sent only after the dialog returns OK, from this method rather
                    // than from inside a dialog callback.
                    case "Text":
                        using (var dlg = new TextDialog(GetTextMessage(mechanism), this.m_title))
                        {
                            dlg.ShowDialog(Parent);
                            if (dlg.DialogResult == DialogResult.Cancel)
                            {
                                source.Cancel();
                                this.IsCancelled = true;
                            }
                            else if (dlg.DialogResult == DialogResult.OK)
                            {
                                using (var post = GetTextPost(mechanism.MechanismId, dlg.Answer))
                                    resp = Service.AdvanceAuthentication(mechanism.Name, post, source);
                            }
                        }
                        break;
                    // Any other AnswerType is logged and rejected with NotImplementedException.
                    default:
                        Log.Error("Unknown answer type: '{0}'", mechanism.AnswerType);
                        throw new NotImplementedException();
                }
            }

            return resp;
        }

        /// <summary>
        /// Builds the post that asks the server to start out-of-band delivery; it is used by both
        /// the StartOob and the StartTextOob paths.
        /// </summary>
        private AdvanceAuthentication GetOobPost(string mechanismId) { return new AdvanceAuthentication() { MechanismId = mechanismId, Action = "StartOOB" }; }
        /// <summary>
        /// Carries the user's answer as a SecureString in SecureAnswer, with Action "Answer".
        /// </summary>
        private AdvanceAuthentication GetTextPost(string mechanismId, SecureString answer) { return new AdvanceAuthentication() { MechanismId = mechanismId, SecureAnswer = answer, Action = "Answer" }; }


        /// <summary>
        /// Picks the message by precedence: an email address hint first, then a phone hint for a
        /// call, else the server's PromptMechChosen. A mechanism with both hints gets the email
        /// text.
        /// </summary>
        private string GetPendingMessage(ChallengeMechanism mechanism)
        {
            var message = string.Empty;
            if (!string.IsNullOrEmpty(mechanism.PartialAddress))
                message = $"Click the link in the email sent to xxxx@{mechanism.PartialAddress}.\r\n";
            else if (!string.IsNullOrEmpty(mechanism.PartialPhoneNumber))
                message = $"We will now attempt to call your phone ({mechanism.PartialPhoneNumber}). Please follow the instructions to proceed with authentication\r\n";
            else
                message = mechanism.PromptMechChosen;

            return message;
        }

        /// <summary>
        /// Precedence is email hint, then device hint for a text message, then the fixed OTP text,
        /// then UiPrompt for OATH, else PromptMechChosen.
        /// </summary>
        private string GetCodeMessage(ChallengeMechanism mechanism)
        {
            var message = string.Empty;
            if (!string.IsNullOrEmpty(mechanism.PartialAddress))
                message = $"Sending an email to xxxx@{mechanism.PartialAddress}. Enter the code or click the link in the email to proceed with authentication.\r\n";
            else if (!string.IsNullOrEmpty(mechanism.PartialDeviceAddress))
                message = $"Sending a text to mobile phone ending... {mechanism.PartialDeviceAddress}. Enter the code or click the link in the message to proceed with authentication.\r\n";
            else if (mechanism.Name == "OTP")
                message = "Sent Mobile Authenticator request to your primary device. Please follow the instructions to proceed with authentication or enter verification code here.\r\n";
            else if (mechanism.Name == "OATH")
                message = mechanism.UiPrompt;
            else
                message = mechanism.PromptMechChosen;
            return message;
        }

        /// <summary>
        /// A server Question always wins. Otherwise the name "UP" or an empty PromptMechChosen
        /// gives "Password", so a mechanism named UP with no question shows "Password" even when it
        /// has its own prompt.
        /// </summary>
        private string GetTextMessage(ChallengeMechanism mechanism)
        {
            var message = string.Empty;
            if (!string.IsNullOrEmpty(mechanism.Question))
                message = mechanism.Question;
            else if (mechanism.Name == "UP" || string.IsNullOrEmpty(mechanism.PromptMechChosen))
                message = "Password";
            else
                message = mechanism.PromptMechChosen;

            return message;
        }
        #endregion IChallengeProvider
    }
}
