/*
 * Keeps the tray icon, its tooltip and a WPF notification popup in step with a NotifyIconModel.
 * Model changes arrive through PropertyChanged. A zone change rewrites the tooltip, while a change
 * to the sign-on message or the reboot flag rebuilds the popup text and resets the icon. When the
 * built text is empty the popup is collapsed; otherwise it is shown and handed to the
 * BalloonStacker. Left clicks on the icon are forwarded to MouseLeftClicked and then show the text
 * again.
 */
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.SysTray.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Zalmevik.DirectAuthorize.SysTray
{
    public class NotifyIconView
    {
        #region Public Events and Properties

        public event EventHandler MouseLeftClicked = delegate { };

        public NotifyIconModel Model
        {
            get
            {
                return m_model;
            }
        }

        public bool Visible
        {
            get
            {
                return m_wrapper.Visible;
            }

            set
            {
                m_wrapper.Visible = value;
            }
        }

        #endregion

        #region Private members

        private readonly NotifyIconModel m_model;
        private readonly NotifyIconWrapper m_wrapper;
        private readonly BalloonStacker m_balloonStacker;
        private readonly Popup m_generalNotification;
        private readonly string m_desktopName;

        #endregion

        #region Public APIs

        public NotifyIconView(
            NotifyIconModel model,
            BalloonStacker balloonStacker,
            System.Windows.Forms.ContextMenuStrip menu,
            string desktopName)
        {
            // Formatted once here, so later tooltip updates reuse this string without reading
            // desktopName again.
            m_desktopName = SafeFormat.Format(Resources.NotifyTextFormat, desktopName);

            // inputs
            m_model = model;
            m_balloonStacker = balloonStacker;

            // callbacks for model change events
            m_model.PropertyChanged += ModelPropertyChanged;

            // The wrapper must exist before TiptoolRefresh and IconImageRefresh at the end of the
            // constructor, because both write to it.
            m_wrapper = new NotifyIconWrapper(menu);

            m_wrapper.MouseLeftClicked += OnMouseLeftClicked;

            // new WPF popup based notification
            m_generalNotification = new Popup
            {
                AllowsTransparency = true,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Child = new GeneralNotification(),
            };

            // update all UI elements
            TiptoolRefresh();
            // The constructor doesn't call TextRefresh, so the popup stays closed until Refresh, a
            // left click or a model change.
            IconImageRefresh();
        }

        public void Refresh()
        {
            TextRefresh();
        }

        #endregion Public APIs

        #region Private helper APIs

        private void ModelPropertyChanged(object sender, PropertyChangedEventArgs evt)
        {
            // Property names are matched case-insensitively. Any other name, including
            // AllowOfflineSetup, triggers no refresh.
            if (String.Equals(evt.PropertyName, "IsZoneJoin", StringComparison.OrdinalIgnoreCase))
            {
                TiptoolRefresh();
            }
            else if (String.Equals(evt.PropertyName, "ZeroSignOnMessage", StringComparison.OrdinalIgnoreCase) ||
                     String.Equals(evt.PropertyName, "IsRequiredReboot", StringComparison.OrdinalIgnoreCase))
            {
                TextRefresh();
                IconImageRefresh();
            }
        }

        private void OnMouseLeftClicked(object sender, EventArgs args)
        {
            // Subscribers run before the popup is refreshed.
            MouseLeftClicked(sender, args);
            TextRefresh();
        }

        private void TextRefresh()
        {
            var notification = m_generalNotification.Child as GeneralNotification;
            if (notification == null) return;

            var mesg = GenerateNotificationText().ToList();
            notification.Text = String.Join("\n", mesg);

            // With the reboot flag set and a message "X", mesg has two entries: the text becomes
            // the reboot string, a newline and "X", and the popup is shown. With neither set, the
            // count is zero and Show(true) collapses the popup.
            bool hidePopup = mesg.Count == 0;
            notification.Show(hidePopup);
            if (!hidePopup)
            {
                // The popup is appended only when it is being shown, using the RemoveOnClosed
                // mode.
                m_balloonStacker.Append(m_generalNotification, BalloonStacker.Mode.RemoveOnClosed);
            }
        }

        private IEnumerable<string> GenerateNotificationText()
        {
            if (m_model.IsRequiredReboot)
            {
                yield return Resources.RequiredReboot;
            }

            if (!String.IsNullOrEmpty(m_model.ZeroSignOnMessage))
            {
                yield return m_model.ZeroSignOnMessage;
            }
        }

        private void TiptoolRefresh()
        {
            // The formatted desktop name is used only when privilege desktops are supported and
            // the machine is zone-joined. Otherwise IsZoneJoin alone chooses between the zone and
            // zoneless texts.
            var tooltip = (Desktop.IsPrivilegeDesktopSupported() && m_model.IsZoneJoin) ? m_desktopName
                    : (m_model.IsZoneJoin ? Resources.NotifyZoneText : Resources.NotifyZonelessText);
            m_wrapper.Tooltip = tooltip;
        }

        private void IconImageRefresh()
        {
            // Always sets the same resource icon; the wrapper resizes it and frees the icon it
            // replaces.
            m_wrapper.Icon = Resources.ZalmevikNormal;
        }

        #endregion Private helper APIs
    }
}
