/*
 * Provides attached properties that bind an ICommand to a routed event on a UI element. Each
 * property gets its own CommandPropertyBridge. When the property changes on a UIElement, the
 * bridge swaps its handler on that element's routed event. When the event fires, it reads the
 * command back from the element and executes it with the RoutedEventArgs as parameter, but only if
 * CanExecute agrees.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Zalmevik.WinAgent.ServiceConfig.ViewModel
{
    /// <summary>
    /// Handle routedevent command
    /// </summary>
    public sealed class RoutedEventCommand
    {
        /// <summary>
        /// Container for handle routedevent command
        /// </summary>
        private class CommandPropertyBridge
        {
            /// <summary>
            /// Learned from the first change callback, because the bridge has to exist before
            /// RegisterAttached can return the property.
            /// </summary>
            private DependencyProperty m_commandProperty;
            private readonly RoutedEvent m_routedEvent;
            /// <summary>
            /// When true, the handler is registered with handledEventsToo, so it still fires for
            /// events that another handler has already marked handled.
            /// </summary>
            private bool m_handleEventToo;

            public CommandPropertyBridge(RoutedEvent routedEvent, bool handleEventToo)
            {
                this.m_routedEvent = routedEvent;
                this.m_handleEventToo = handleEventToo;
            }

            /// <summary>
            /// Sub container id change handling, adding event handling callback.
            /// </summary>
            public void CommandPropertyChangedHandler(System.Windows.DependencyObject sender, System.Windows.DependencyPropertyChangedEventArgs e) {

                // Each bridge serves exactly one property, so capturing it once is enough.
                if (null == this.m_commandProperty) {
                    this.m_commandProperty = e.Property;
                }

                object oldValue = e.OldValue;
                object newValue = e.NewValue;

                System.Windows.UIElement element = sender as System.Windows.UIElement;
                // Targets that are not UIElements keep the value but get no event wiring.
                if (null == element) {
                    return;
                }

                if (null != oldValue) {
                    // A fresh delegate still removes the earlier one, because delegate equality
                    // compares target and method. Replacing a command therefore removes and then
                    // re-adds the handler, leaving exactly one, while clearing it to null only
                    // removes.
                    element.RemoveHandler(this.m_routedEvent, new RoutedEventHandler(this.EventHandler));
                }

                if (null != newValue) {
                    element.AddHandler(this.m_routedEvent, new RoutedEventHandler(this.EventHandler), this.m_handleEventToo);
                }
            }

            /// <summary>
            /// Once events are captured, processing command operations
            /// </summary>
            protected void EventHandler(object sender, RoutedEventArgs e) {
                DependencyObject element = sender as DependencyObject;
                if (null == element) {
                    return;
                }

                // The command is read when the event fires, so the element's current value is used
                // even if it changed after wiring.
                ICommand command = element.GetValue(this.m_commandProperty) as ICommand;
                if (null == command) {
                    return;
                }

                // The RoutedEventArgs itself is passed as the command parameter to both CanExecute
                // and Execute.
                if (command.CanExecute(e)) {
                    command.Execute(e);
                }
            }
        }

        /// <summary>
        /// Registered with handledEventsToo set to true, so the command still runs when a control
        /// has already handled the mouse press.
        /// </summary>
        public static DependencyProperty MouseLeftButtonDownProperty = CreateCommandProperty(UIElement.MouseLeftButtonDownEvent, true);

        /// <summary>
        /// Set left button down event to command
        /// </summary>
        public static void SetMouseLeftButtonDown(DependencyObject element, ICommand value) {
            element.SetValue(MouseLeftButtonDownProperty, value);
        }

        /// <summary>
        /// Get left button down event as command
        /// </summary>
        public static ICommand GetMouseLeftButtonDown(DependencyObject element) {
            return (ICommand)element.GetValue(MouseLeftButtonDownProperty);
        }

        /// <summary>
        /// Uses the default of false, so key presses already handled elsewhere do not reach the
        /// command.
        /// </summary>
        public static DependencyProperty KeyDownProperty = CreateCommandProperty(UIElement.KeyDownEvent);

        /// <summary>
        /// Set key down to command
        /// </summary>
        public static void SetKeyDown(DependencyObject element, ICommand value) {
            element.SetValue(KeyDownProperty, value);
        }

        /// <summary>
        /// Get key down as command
        /// </summary>
        public static ICommand GetKeyDown(DependencyObject element) {
            return (ICommand)element.GetValue(KeyDownProperty);
        }

        public static DependencyProperty ContextMenuOpeningProperty = CreateCommandProperty(FrameworkElement.ContextMenuOpeningEvent);

        /// <summary>
        /// Set context menu opening event to command
        /// </summary>
        public static void SetContextMenuOpening(DependencyObject element, ICommand value) {
            element.SetValue(ContextMenuOpeningProperty, value);
        }

        /// <summary>
        /// Get context menu opening as command
        /// </summary>
        public static ICommand GetContextMenuOpening(DependencyObject element) {
            return (ICommand)element.GetValue(ContextMenuOpeningProperty);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        private static DependencyProperty CreateCommandProperty(RoutedEvent routedEvent) {
            return CreateCommandProperty(routedEvent, false);
        }

        /// <summary>
        /// Provides additions such as clearing the dropdown menu.
        /// </summary>
        private static DependencyProperty CreateCommandProperty(RoutedEvent routedEvent, bool handleEventToo) {
            CommandPropertyBridge commandPropertyBridge = new CommandPropertyBridge(routedEvent, handleEventToo);
#nullable disable
            // The property is named after the routed event, for example "KeyDown" for
            // UIElement.KeyDownEvent. Its default value is null, so the first assignment arrives
            // with a null old value and only adds a handler.
            DependencyProperty dependencyProperty = DependencyProperty.RegisterAttached(routedEvent.Name, typeof(ICommand), typeof(RoutedEventCommand), new PropertyMetadata(null, new PropertyChangedCallback(commandPropertyBridge.CommandPropertyChangedHandler)));
#nullable enable
            return dependencyProperty;
        }
    }
}
