/*
 * Shows the status of one Windows service, named by ServiceName, and lets the user start, stop or
 * restart it. While idle, a one-second timer polls the service, and RefreshStatus sets the status
 * label and which buttons are enabled. A button click stops the timer and hands the service name
 * and action to ControlServiceThread. Its progress reports and final result come back through
 * ControlServiceProgressChanged and ControlServiceCompleted, which restarts polling and raises
 * StatusChanged. ServiceStopped is raised from RefreshStatus whenever the status it is given is
 * Stop.
 */
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows.Threading;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAudit.Common.Logic;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectAudit.Configuration.Controls
{
    public partial class ServicePanel : UserControl
    {
        /// <summary>
        /// Raised once per finished control action, carrying the action, the status read after it
        /// and any error it threw.
        /// </summary>
        public event EventHandler<StatusChangedEventArgs> StatusChanged;
        /// <summary>
        /// Raised on every RefreshStatus call that sees Stop, including each timer tick while the
        /// service stays stopped, so subscribers can be notified many times for one stop.
        /// </summary>
        public event EventHandler ServiceStopped;
        public class StatusChangedEventArgs : EventArgs
        {
            private ControlType m_type;
            private ServiceStatus m_status;
            private Exception m_error;

            public ControlType Type
            {
                get { return m_type; }
            }

            public ServiceStatus Status
            {
                get { return m_status; }
            }

            public Exception Error
            {
                get { return m_error; }
            }

            public StatusChangedEventArgs(ControlType type, ServiceStatus status, Exception error)
            {
                m_type = type;
                m_status = status;
                m_error = error;
            }
        }

        /// <summary>
        /// Polling period for m_timer, set in ServicePanel_Load: one status read per second.
        /// </summary>
        private const int REFRESH_STATUS_MILLISECOND = 1000;
        private string m_serviceName;
        /// <summary>
        /// Created on the first control action and reused for later ones; the designer part
        /// disposes it with the panel.
        /// </summary>
        private ControlServiceThread m_thread;

        public enum ControlType
        {
            Start,
            Stop,
            Restart
        }

        //
        // Public method
        //

        public ServicePanel()
        {
            InitializeComponent();
        }

        public string ServiceName
        {
            get { return m_serviceName; }
            set { m_serviceName = value; }
        }

        /// <summary>
        /// Reads the current status through a new Service object for m_serviceName and applies it;
        /// the timer calls this on every tick.
        /// </summary>
        public void RefreshStatus()
        {
            Service service = new Service(m_serviceName);
            this.RefreshStatus(service.Status);
        }

        //
        // Private method
        //

        private void ControlService(ControlType type)
        {
            // The handlers are attached only here, when the thread is first created, so repeated
            // clicks do not subscribe them twice.
            if (m_thread == null)
            {
                m_thread = new ControlServiceThread();
                m_thread.ProgressChanged += this.ControlServiceProgressChanged;
                m_thread.Completed += this.ControlServiceCompleted;
            }
            // Polling is paused so a tick cannot overwrite the pending status shown below;
            // ControlServiceCompleted starts the timer again.
            m_timer.Stop();
            m_thread.Start(this, m_serviceName, type);
            // Restart falls into the else branch and shows StopPending, which matches its first
            // step.
            if (type == ControlType.Start)
            {
                this.RefreshStatus(ServiceStatus.StartPending);
            }
            else
            {
                this.RefreshStatus(ServiceStatus.StopPending);
            }
        }

        private void RefreshStatus(ServiceStatus status)
        {
            EventHandler serviceStopped = ServiceStopped;
            if ((status == ServiceStatus.Stop) && (serviceStopped != null))
            {
                serviceStopped.Invoke(this, EventArgs.Empty);
            }
            m_currentStatus.Text = Service.GetStatus(status);
            // While the worker reports IsBusy, every button is disabled, so a second action cannot
            // be started over a running one.
            if (m_thread != null && m_thread.IsBusy)
            {
                m_startButton.Enabled = false;
                m_restartButton.Enabled = false;
                m_stopButton.Enabled = false;
            }
            else
            {
                // Example: Paused enables only Start, Running enables Stop and Restart, and
                // pending states such as StartPending enable none.
                m_startButton.Enabled = status == ServiceStatus.Stop ||
                    status == ServiceStatus.Paused;
                m_restartButton.Enabled = status == ServiceStatus.Running;
                m_stopButton.Enabled = status == ServiceStatus.Running;
            }
        }

        //
        // Event handler
        //

        private void ServicePanel_Load(object sender, EventArgs e)
        {
            // The designer also raises Load; the guard keeps it from querying a real service or
            // starting the timer.
            if (!this.DesignMode)
            {
                Service service = new Service(m_serviceName);
                RefreshStatus(service.Status);

                m_timer.Interval = REFRESH_STATUS_MILLISECOND;
                m_timer.Start();
            }
        }

        private void ControlServiceProgressChanged(object sender, ControlServiceThread.ProgressChangedEventArgs e)
        {
            // The Restart path reports the status between its stop and start steps, so the label
            // can show that stop before the final result arrives.
            foreach (ServiceStatus status in e.ProgressObjects)
            {
                RefreshStatus(status);
            }
        }

        private void ControlServiceCompleted(object sender, ControlServiceThread.CompletedEventArgs e)
        {
            // Polling resumes first, paired with the Stop in ControlService.
            m_timer.Start();
            if (e.Error != null)
            {
                MessageBox.ShowWarning(e.Error.Message);
            }
            this.RefreshStatus(e.Result.Status);
            this.Focus();
            var handler = StatusChanged;
            if (handler != null)
            {
                handler(this, new StatusChangedEventArgs(e.Result.Type, e.Result.Status, e.Error));
            }
        }

        private void m_startButton_Click(object sender, EventArgs e)
        {
            this.ControlService(ControlType.Start);
        }

        private void m_stopButton_Click(object sender, EventArgs e)
        {
            this.ControlService(ControlType.Stop);
        }

        private void m_restartButton_Click(object sender, EventArgs e)
        {
            this.ControlService(ControlType.Restart);
        }

        private void m_timer_Tick(object sender, EventArgs e)
        {
            this.RefreshStatus();
        }

        //
        // Internal thread
        //

        private struct ControlServiceData
        {
            public ControlType Type;
            public ServiceStatus Status;

            public ControlServiceData(ControlType type, ServiceStatus status)
            {
                Type = type;
                Status = status;
            }
        }

        /// <summary>
        /// Runs one start, stop or restart action off the panel; Run reads the service name and
        /// action in the order ControlService passes them to Start.
        /// </summary>
        private class ControlServiceThread : WorkerThread<ServiceStatus, ControlServiceData>
        {
            protected override String Name
            {
                get { return "Control service status thread"; }
            }

            protected override void Run(object[] arguments)
            {
                string serviceName = (string)arguments[0];
                ControlType type = (ControlType)arguments[1];
                Log.Verbose("control the service {0}, {1}", serviceName, type);
                Service service = new Service(serviceName);
                try
                {
                    if (type == ControlType.Start)
                    {
                        service.Start();
                    }
                    else if (type == ControlType.Stop)
                    {
                        // The service named by AgentSettings.ServiceName is stopped through
                        // CustomStop; any other service uses the plain Stop.
                        if (serviceName == AgentSettings.ServiceName)
                        {
                            service.CustomStop();
                        }
                        else
                        {
                            service.Stop();
                        }
                    }
                    else if (type == ControlType.Restart)
                    {
                        if (serviceName == AgentSettings.ServiceName)
                        {
                            service.CustomStop();
                        }
                        else
                        {
                            service.Stop();
                        }
                        // Reports the status after the stop so the panel can show it before the
                        // start begins.
                        ReportProgress(service.Status);
                        service.Start();
                    }
                }
                finally
                {
                    // Assigned in finally so the completion handler gets a Result, with the status
                    // read after the step that threw, even when a step throws.
                    Result = new ControlServiceData(type, service.Status);
                }
            }
        }
    }
}
