using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace Zalmevik.DirectAuthorize.SysTray
{
    /// <summary>
    /// The desktop tattoo: which desktop this is, the local and network roles it runs under and
    /// whether it is audited. A persistent tattoo stays on screen; otherwise it fades out after a
    /// few seconds. It must be the Child of a Popup.
    /// </summary>
    public partial class WPFNotification
    {
        public static readonly DependencyProperty DesktopNameProperty = DependencyProperty.Register("DesktopName", typeof(string), typeof(WPFNotification), new FrameworkPropertyMetadata(""));
        public static readonly DependencyProperty LocalRoleProperty = DependencyProperty.Register("LocalRole", typeof(string), typeof(WPFNotification), new FrameworkPropertyMetadata(""));
        public static readonly DependencyProperty NetworkRoleProperty = DependencyProperty.Register("NetworkRole", typeof(string), typeof(WPFNotification), new FrameworkPropertyMetadata(""));
        public static readonly DependencyProperty AuditProperty = DependencyProperty.Register("Audit", typeof(string), typeof(WPFNotification), new FrameworkPropertyMetadata(""));
        public static readonly DependencyProperty HideAuditProperty = DependencyProperty.Register("HideAudit", typeof(bool), typeof(WPFNotification),
            new FrameworkPropertyMetadata(false, (d, e) => d.SetValue(ShowAuditProperty, !(bool)e.NewValue)));
        public static readonly DependencyProperty ShowAuditProperty = DependencyProperty.Register("ShowAudit", typeof(bool), typeof(WPFNotification), new FrameworkPropertyMetadata(true));
        public static readonly DependencyProperty IsPersistentProperty = DependencyProperty.Register("IsPersistent", typeof(bool), typeof(WPFNotification), new FrameworkPropertyMetadata(false));

        public WPFNotification()
        {
            InitializeComponent();
        }

        public string DesktopName
        {
            get { return (string)GetValue(DesktopNameProperty); }
            set { SetValue(DesktopNameProperty, value); }
        }

        public string LocalRole
        {
            get { return (string)GetValue(LocalRoleProperty); }
            set { SetValue(LocalRoleProperty, value); }
        }

        public string NetworkRole
        {
            get { return (string)GetValue(NetworkRoleProperty); }
            set { SetValue(NetworkRoleProperty, value); }
        }

        public string Audit
        {
            get { return (string)GetValue(AuditProperty); }
            set { SetValue(AuditProperty, value); }
        }

        public bool HideAudit
        {
            get { return (bool)GetValue(HideAuditProperty); }
            set { SetValue(HideAuditProperty, value); }
        }

        public bool ShowAudit
        {
            get { return (bool)GetValue(ShowAuditProperty); }
        }

        public bool IsPersistent
        {
            get { return (bool)GetValue(IsPersistentProperty); }
            set { SetValue(IsPersistentProperty, value); }
        }

        /// <summary>
        /// Opens the popup afresh (hidden false) or fades it out and closes it (hidden true).
        /// </summary>
        public void Show(bool hidden = false)
        {
            var balloon = (Popup)Parent;
            if (hidden)
            {
                if (!balloon.IsOpen) return;
                ((Storyboard)FindResource("FadeOut")).Begin(this);
            }
            else
            {
                balloon.IsOpen = false;
                balloon.IsOpen = true;
                ((Storyboard)FindResource(IsPersistent ? "Appear" : "FadeIn")).Begin(this);
            }
        }

        private void OnFadeOutCompleted(object sender, EventArgs e)
        {
            ((Popup)Parent).IsOpen = false;
        }

        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            Show(true);
        }
    }
}
