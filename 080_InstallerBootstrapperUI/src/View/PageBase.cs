using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace InstallerBootstrapperUI.View
{
    /// <summary>
    ///     Page base control containing only the buttons.
    /// </summary>
    public partial class PageBase : UserControl
    {
        public PageBase()
        {
            InitializeComponent();
        }

        /// <summary>
        ///     <see cref="Button" /> to go to the next page.
        /// </summary>
        public Button NextButton
        {
            get { return m_btnNext; }
        }

        /// <summary>
        ///     <see cref="Button" /> to go to the previous page.
        /// </summary>
        public Button BackButton
        {
            get { return m_btnBack; }
        }

        /// <summary>
        ///     <see cref="Button" /> to cancel the process.
        /// </summary>
        public Button CancelButton
        {
            get { return m_btnCancel; }
        }

        /// <summary>
        ///     Fire an event to take the page back in the navigation.
        /// </summary>
        public event EventHandler BackPage;

        /// <summary>
        ///     Fire an event to take the page forward in the navigation.
        /// </summary>
        public event EventHandler NextPage;

        /// <summary>
        ///     Event fired when the page is being cancelled.
        /// </summary>
        public event EventHandler<CancelEventArgs> CancelPage;

        /// <summary>
        ///     Generic event handler for firing the various events.
        /// </summary>
        protected virtual void OnBack()
        {
            // The handler is copied to a local so one removed between the null check and the call
            // cannot cause a NullReferenceException.
            var handler = BackPage;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        ///     Generic event handler for firing the various events.
        /// </summary>
        protected virtual void OnNext()
        {
            var handler = NextPage;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        ///     Generic event handler for firing the various events.
        /// </summary>
        protected virtual void OnCancel()
        {
            var handler = CancelPage;
            if (handler != null)
            {
                // Handlers receive Cancel set to false.
                handler(this, new CancelEventArgs(false));
            }
        }

        /// <summary>
        ///     Handles the click method of the back button to fire the back event.
        /// </summary>
        /// <param name="sender"><see cref="object" /> that sent the click event.</param>
        /// <param name="e">Event information</param>
        private void BackButtonClick(object sender, EventArgs e)
        {
            OnBack();
        }

        /// <summary>
        ///     Handles the click method of the next button to fire the next event.
        /// </summary>
        /// <param name="sender"><see cref="object" /> that sent the click event.</param>
        /// <param name="e">Event information</param>
        private void NextButtonClick(object sender, EventArgs e)
        {
            OnNext();
        }

        /// <summary>
        ///     Handles the click method of the cancel buttons to fire the cancel event.
        /// </summary>
        /// <param name="sender"><see cref="object" /> that sent the click event.</param>
        /// <param name="e">Event information</param>
        private void CancelButtonClick(object sender, EventArgs e)
        {
            OnCancel();
        }

        /// <summary>
        ///     Sets specified UI strings to display in the UI. Performs every control translation directly
        ///     on the object.
        /// </summary>
        /// <param name="uiStringHelper">
        ///     <see cref="IUiString" /> that returns a string representation of its id string.
        /// </param>
        public void SetUiStrings(IUiString uiStringHelper)
        {
            // Walks every control on the page depth-first with an explicit stack, so labels nested
            // in panels such as the banner are translated too.
            var allControls =
                new Stack<Control>(Controls.OfType<Control>());

            while (allControls.Count > 0)
            {
                var control = allControls.Pop();

                var str = control.Text;

                // Blank text is skipped, so a label that is still empty is never sent to
                // GetString.
                if (!string.IsNullOrWhiteSpace(str))
                {
                    var s = uiStringHelper.GetString(str);
                    // A null result leaves the key text on screen rather than blanking the
                    // control.
                    if (s != null)
                    {
                        // Text is replaced in place, so a second call passes already translated
                        // text to GetString as a key.
                        control.Text = s;
                    }
                }

                // Children are pushed after their parent has been handled.
                foreach (Control child in control.Controls)
                {
                    allControls.Push(child);
                }
            }
        }
    }
}
