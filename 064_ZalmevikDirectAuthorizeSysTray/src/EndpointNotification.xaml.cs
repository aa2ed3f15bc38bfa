/*
 * A notification control, hosted in a Popup, that offers endpoint enrollment. Title, Description
 * and ExtraDescription are dependency properties, so XAML can bind to them, and Open is a bubbling
 * routed event. Clicking the text launches the configuration executable with /enroll and then
 * closes the parent Popup. The fade-out handler also closes that Popup. The checkbox handlers
 * write the skip flag into the current user settings.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.Garratia;
using System.Diagnostics.CodeAnalysis;

namespace Zalmevik.DirectAuthorize.SysTray
{
    public partial class EndpointNotification : UserControl
    {
        /// <summary>
        /// The default of "" makes Title read as an empty string rather than null until it is set,
        /// and the two properties below work the same way.
        /// </summary>
        public readonly static DependencyProperty TitleProperty
           = DependencyProperty.Register(
              "Title",
              typeof(string),
              typeof(EndpointNotification), 
              new FrameworkPropertyMetadata(""));
        
        public readonly static DependencyProperty DescriptionProperty
           = DependencyProperty.Register(
              "Description",
              typeof(string),
              typeof(EndpointNotification), 
              new FrameworkPropertyMetadata(""));

        public readonly static DependencyProperty ExtraDescriptionProperty
           = DependencyProperty.Register(
              "ExtraDescription",
              typeof(string),
              typeof(EndpointNotification),
              new FrameworkPropertyMetadata(""));

        /// <summary>
        /// With the Bubble strategy, Open travels from this control up through its ancestors, so
        /// any containing element can handle it.
        /// </summary>
        public readonly static RoutedEvent OpenEvent
             = EventManager.RegisterRoutedEvent(
              "Open",
              RoutingStrategy.Bubble,
              typeof(RoutedEventHandler),
              typeof(EndpointNotification));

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
        /// <summary>
        /// The accessors go through AddHandler and RemoveHandler, so subscribers attach to the
        /// routed event system rather than to a delegate field.
        /// </summary>
        public event RoutedEventHandler Open
        {
            add { AddHandler(OpenEvent, value); }
            remove { RemoveHandler(OpenEvent, value); }
        }
        public EndpointNotification()
        {
            this.Open += new RoutedEventHandler(EndpointNotification_Open);
            InitializeComponent();
        }
        void EndpointNotification_Open(object sender, RoutedEventArgs e)
        {
        }
        private void OnFadeOutCompleted(object sender, EventArgs e)
        {
            // This cast requires the direct parent to be a Popup: any other parent type throws
            // InvalidCastException, and no parent leads to a NullReferenceException on IsOpen.
            var x = (Popup)this.Parent;
            x.IsOpen = false;
        }
        private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The executable path is built from the running assembly's folder, not from the
                // current working directory.
                string currentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string filepath = Path.Combine(currentDirectory, "Zalmevik.DirectAuthorize.Mdm.Config.exe");
                Process.Start(filepath, "/enroll");
                // The popup closes only after Process.Start returns, so if the launch throws, the
                // catch logs the error and the popup stays open.
                var x = (Popup)this.Parent;
                x.IsOpen = false; //Close the popup after clicked.
            }
            catch (Exception ex)
            {
                Log.Error("Failed to show endpoint configuration: {0}", ex);
            }
        }

        private void m_skipNotificationBox_Checked(object sender, RoutedEventArgs e)
        {
            // Checking sets the flag on the shared UserSettings.Current instance, and the
            // Unchecked handler below clears it.
            UserSettings.Current.SkipEndpointNotification = true;
        }

        private void m_skipNotificationBox_Unchecked(object sender, RoutedEventArgs e)
        {
            UserSettings.Current.SkipEndpointNotification = false;
        }
    }
}
