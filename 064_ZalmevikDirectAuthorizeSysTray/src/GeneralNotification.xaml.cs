/*
 * Shows the notification's text in a WPF popup and drives show and hide through two routed events,
 * Open and Collapse. Show(false) reopens the parent Popup and raises Open on a grid named m_grid
 * inside the content template. Show(true) raises Collapse on that grid, but only while the popup
 * is open. The popup is closed by the code-behind when either fade completes, and the close button
 * goes through Show(true). The control must be the Child of a Popup, because Show and ClosePopup
 * cast Parent to Popup.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Zalmevik.DirectAuthorize.Common.WPF;

namespace Zalmevik.DirectAuthorize.SysTray
{
    /// <summary>
    /// Interaction logic for GeneralNotification.xaml
    /// </summary>
    public partial class GeneralNotification
    {
        /// <summary>
        /// Name looked up in the ContentPresenter's data template; it must match the grid name in
        /// the template, or Show raises no events.
        /// </summary>
        private const string GRID_NAME = "m_grid";

        /// <summary>
        /// Indicates whether the Popup is persisted or will close itself after a given TimeSpan.
        /// </summary>
        public bool IsPersistent
        {
            get { return (bool)GetValue(IsPersistentProperty); }
            set { SetValue(IsPersistentProperty, value); }
        }

        /// <summary>
        /// The text of the Popup, viewed by default.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Defaults to false, so a new notification is not persistent.
        /// </summary>
        private static readonly DependencyProperty IsPersistentProperty = DependencyProperty.Register("IsPersistent",
           typeof(bool), typeof(GeneralNotification), new FrameworkPropertyMetadata(false));

        private static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string),
            typeof(GeneralNotification), new FrameworkPropertyMetadata(""));

        /// <summary>
        /// Both events bubble, so raising them on the template grid reaches handlers on that grid
        /// and on its ancestors.
        /// </summary>
        private static readonly RoutedEvent OpenEvent = EventManager.RegisterRoutedEvent("Open", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(GeneralNotification));

        private static readonly RoutedEvent CollapseEvent = EventManager.RegisterRoutedEvent("Collapse",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(GeneralNotification));

        /// <summary>
        /// Occurs when open.
        /// </summary>
        public event RoutedEventHandler Open
        {
            add { AddHandler(OpenEvent, value); }
            remove { RemoveHandler(OpenEvent, value); }
        }

        /// <summary>
        /// Occurs when collapse.
        /// </summary>
        public event RoutedEventHandler Collapse
        {
            add { AddHandler(CollapseEvent, value); }
            remove { RemoveHandler(CollapseEvent, value); }
        }

        public GeneralNotification()
        {
            // Hooks the Open handler before InitializeComponent loads the markup.
            Open += this.WPFNotification_Open;

            InitializeComponent();
        }

        /// <summary>
        /// Shows this instance.
        /// </summary>
        public void Show(bool hidden = false)
        {
            var balloon = (Popup) Parent;

            if (hidden)
            {
                if (!balloon.IsOpen) return;

                // When the grid can't be found, Show returns early and leaves the popup open with
                // nothing to collapse it.
                var gridObject = GetGridDependencyObject();
                if (gridObject == null) return;

                gridObject.RaiseEvent(new RoutedEventArgs(CollapseEvent));
            }
            else
            {
                // Closing and then reopening forces a fresh open even when the popup is already
                // showing, so changed text is presented again.
                balloon.IsOpen = false;
                balloon.IsOpen = true;

                var gridObject = GetGridDependencyObject();
                if (gridObject == null) return;
                gridObject.RaiseEvent(new RoutedEventArgs(OpenEvent));
            }
        }

        private Grid GetGridDependencyObject()
        {
            // Returns null when no ContentPresenter is present or its template has no Grid under
            // GRID_NAME, and Show then raises nothing.
            var descendant = me.FindVisualDescendant<ContentPresenter>();
            if (descendant == null) return null;

            var dataTemplate = descendant.ContentTemplate;
            var gridContent = dataTemplate.FindName(GRID_NAME, descendant) as Grid;
            if(gridContent == null) return null;
            return gridContent;
        }

        private void WPFNotification_Open(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Both fade completions end in the same way, by closing the popup.
        /// </summary>
        private void OnFadeOutCompleted(object sender, EventArgs e)
        {
            ClosePopup();
        }

        private void OnFadeInCompleted(object sender, EventArgs e)
        {
            ClosePopup();
        }

        private void OnCloseButtonClick(object sender, EventArgs e)
        {
            // The close button uses the same collapse path as an empty message list rather than
            // calling ClosePopup directly.
            Show(true);
        }

        private void ClosePopup()
        {
            var balloon = (Popup)Parent;
            balloon.IsOpen = false;
        }
    }
}
