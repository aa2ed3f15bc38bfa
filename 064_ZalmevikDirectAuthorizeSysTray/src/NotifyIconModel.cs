/*
 * Holds the tray state that NotifyIconView reacts to: zone membership, a sign-on message, a reboot
 * flag and an offline-setup flag. Each setter goes through ChangeProperty, which stores the value
 * and raises PropertyChanged only when the value actually changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Zalmevik.DirectAuthorize.SysTray
{
    public class NotifyIconModel : INotifyPropertyChanged
    {
        #region Private members

        private bool m_isZoneJoin = false;
        private string m_isZeroSignOnMesg;
        private bool m_isRequiredReboot;
        private bool m_allowOfflineSetup;

        #endregion

        public bool IsZoneJoin
        {
            get { return m_isZoneJoin; }

            set
            {
                // NotifyIconView compares against these name strings, so renaming a property
                // without updating its string stops the matching UI refresh.
                ChangeProperty(ref m_isZoneJoin, value, "IsZoneJoin");
            }
        }

        public string ZeroSignOnMessage
        {
            get { return m_isZeroSignOnMesg; }

            set
            {
                ChangeProperty(ref m_isZeroSignOnMesg, value, "ZeroSignOnMessage");
            }
        }

        public bool IsRequiredReboot
        {
            get { return m_isRequiredReboot; }

            set
            {
                ChangeProperty(ref m_isRequiredReboot, value, "IsRequiredReboot");
            }
        }

        public bool AllowOfflineSetup
        {
            get { return m_allowOfflineSetup; }

            set
            {
                ChangeProperty(ref m_allowOfflineSetup, value, "AllowOfflineSetup");
            }
        }

        #region Private helper APIs
        /// <summary>
        /// Uses the default equality comparer, so setting the same value again, such as false over
        /// false, raises nothing. The params list lets a single change notify several names in
        /// order.
        /// </summary>
        private void ChangeProperty<T>(ref T field, T value, params string[] propertyNames)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;

            field = value;

            if (PropertyChanged == null)
                return;

            foreach (var propertyName in propertyNames)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        /// <summary>
        /// Starting with an empty delegate means the event can be raised with no subscribers.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
    }
}
