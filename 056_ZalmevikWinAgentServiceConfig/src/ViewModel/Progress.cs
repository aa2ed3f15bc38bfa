/*
 * Holds bindable state for a progress display. Each setter stores its value and raises change
 * notification for its own property. Status starts as "Waiting..." and AllowCancel starts as true.
 * CloseAction is only stored here and never invoked by this class.
 */
using System;

namespace Zalmevik.WinAgent.ServiceConfig.ViewModel
{
    /// <summary>
    /// Provides progress feedback information.
    /// </summary>
    public class Progress : ViewModelBase
    {
        private string m_status;
        public string Status {
            get { return m_status; }
            set {
                m_status = value;
                OnPropertyChanged("Status");
            }
        }


        private string m_result;
        public string Result {
            get { return m_result; }
            set {
                m_result = value;
                OnPropertyChanged("Result");
            }
        }

        private bool m_allowCancel = true;
        public bool AllowCancel {
            get { return m_allowCancel; }
            set {
                m_allowCancel = value;
                OnPropertyChanged("AllowCancel");
            }
        }

        public Action<bool> CloseAction { get; set; }

        public Progress() {
            this.Status = "Waiting...";
        }
    }
}
