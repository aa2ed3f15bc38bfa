using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace Zalmevik.DirectAuthorize.SysTray
{
    /// <summary>
    /// The reminder to set up the offline multi-factor authentication profile. Raising OpenEvent
    /// on it fades it in; it fades out by itself, or when closed. It must be the Child of a Popup.
    /// </summary>
    public partial class OfflineNotification
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(OfflineNotification), new FrameworkPropertyMetadata(""));
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(OfflineNotification), new FrameworkPropertyMetadata(""));
        public static readonly DependencyProperty ExtraDescriptionProperty = DependencyProperty.Register("ExtraDescription", typeof(string), typeof(OfflineNotification), new FrameworkPropertyMetadata(""));

        public static readonly RoutedEvent OpenEvent = EventManager.RegisterRoutedEvent("Open", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(OfflineNotification));

        public OfflineNotification()
        {
            InitializeComponent();
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public string ExtraDescription
        {
            get { return (string)GetValue(ExtraDescriptionProperty); }
            set { SetValue(ExtraDescriptionProperty, value); }
        }

        public event RoutedEventHandler Open
        {
            add { AddHandler(OpenEvent, value); }
            remove { RemoveHandler(OpenEvent, value); }
        }

        private void OnFadeOutCompleted(object sender, EventArgs e)
        {
            ((Popup)Parent).IsOpen = false;
        }

        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            ((Storyboard)FindResource("FadeOut")).Begin(this);
        }
    }
}
