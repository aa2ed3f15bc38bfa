/*
 * Stacks WPF popups upward from the bottom-right corner of the desktop work area, in the order
 * they were appended. Append registers a popup once and hooks its child's size changes and, for
 * RemoveOnClosed, its Closed event. Each of these hooks re-lays out the stack from that popup's
 * index upward. No positions are applied until the constructor's posted callback sets m_started,
 * and later WorkArea changes re-lay out everything from index zero.
 */
using Cfw = Zalmevik.Garratia;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;

namespace Zalmevik.DirectAuthorize.SysTray
{
    public class BalloonStacker
    {
        /// <summary>
        /// Keeps each popup's handlers so the same delegate instances can be detached when the
        /// popup closes.
        /// </summary>
        class Data
        {
            public Popup Popup { get; set; }
            public Mode Mode { get; set; }
            public SizeChangedEventHandler OnSizeChanged { get; set; }
            public EventHandler OnClosed { get; set; }
        }

        /// <summary>
        /// RemoveOnClosed drops the popup from the stack when it closes; Persistent keeps its slot,
        /// and so its height, even after it closes.
        /// </summary>
        public enum Mode
        {
            RemoveOnClosed,
            Persistent
        }

        /// <summary>
        /// Posted callbacks run only when the creating thread pumps messages, so the first layout
        /// and m_started wait for that.
        /// </summary>
        public BalloonStacker()
        {
            m_context = new WindowsFormsSynchronizationContext();
            SystemParameters.StaticPropertyChanged += HandleFullScreenChanged;
            // Call reset function so that the SystemParameters.WorkArea can 
            // be updated correctly.
            FireRecalculatePosition(true);
        }

        /// <summary>
        /// Add a popup window for management.
        /// </summary>
        public void Append(Popup popup, Mode mode)
        {
            // A popup already in the stack is ignored, so its handlers are never attached twice.
            foreach(var data in m_stack)
            {
                if (popup == data.Popup)
                    return;
            }

            Data d = new Data();
            d.Popup = popup;
            d.Mode = mode;
            m_stack.Add(d);

            var element = popup.Child as FrameworkElement;
            if (element != null)
            {
                d.OnSizeChanged = (obj, evt)=>ResizeObject(popup);
                element.SizeChanged += d.OnSizeChanged;
                // The first layout is posted rather than run now, so the child can be measured
                // first; before that its ActualHeight is usually zero.
                SendOrPostCallback callback = (obj)=>ResizeObject(popup);
                m_context.Post(callback, null);
            }

            if (mode == Mode.RemoveOnClosed)
            {
                d.OnClosed = (obj, evt)=>OnPopupClose(popup);
                popup.Closed += d.OnClosed;
            }
        }

        private void HandleFullScreenChanged(object sender, PropertyChangedEventArgs evt)
        {
            // Other static system properties are ignored, and an empty stack has nothing to move.
            if (evt.PropertyName.Equals("WorkArea")
                && m_stack.Count != 0)
            {
                FireRecalculatePosition(false);
            }
        }

        private void ResizeObject(Popup popup)
        {
            try
            {
                var index = m_stack.FindIndex(c => popup == c.Popup);
                if (index < 0)
                    return;
                // Only this popup and those above it move, because popups below it do not depend
                // on its height.
                RecalculatePosition(index);
            }
            catch (Exception e)
            {
                Cfw.Log.Error("Failed to recalcuate popup location: {0}", e);
            }
        }

        private void OnPopupClose(Popup popup)
        {
            try
            {
                var index = m_stack.FindIndex(c => popup == c.Popup);
                if (index < 0)
                    return;

                // Clean up the event hook
                if (m_stack[index].OnClosed != null)
                    m_stack[index].Popup.Closed -= m_stack[index].OnClosed;
                var element = m_stack[index].Popup.Child as FrameworkElement;
                if (m_stack[index].OnSizeChanged != null && element != null)
                    element.SizeChanged -= m_stack[index].OnSizeChanged;

                m_stack.RemoveAt(index);
                // After removal the next popup takes over the removed index; if the removed popup
                // was the last, nothing sits above it.
                if (index < m_stack.Count)
                    RecalculatePosition(index);
            }
            catch (Exception e)
            {
                Cfw.Log.Error("Failed to recalcaute popup location: {0}", e);
   
            }
        }

        /// <summary>
        /// With a work-area bottom of 1000 and child heights 100 and 150, the first popup's
        /// VerticalOffset is 900 and the second's is 750. Each popup is right-aligned by setting
        /// HorizontalOffset to the right edge minus the child's width.
        /// </summary>
        private void RecalculatePosition(int position)
        {
            if(!m_started)
                return;

            double right = SystemParameters.WorkArea.Right;
            double bottom = SystemParameters.WorkArea.Bottom;

            double offsetHeight = 0;
            var index = 0;
            // Sums the heights of the popups below position without moving them.
            for (; index < position && index < m_stack.Count; index++)
            {
                var element = m_stack[index].Popup.Child as FrameworkElement;
                if (element != null)
                    offsetHeight += element.ActualHeight;
            }

            for(; index < m_stack.Count; index++)
            {
                var popup = m_stack[index].Popup;
                var element = popup.Child as FrameworkElement;
                // A popup without a FrameworkElement child adds no height, so it sits at the same
                // offset as the one below it.
                var height = element != null ? element.ActualHeight : 0;
                var width = element != null ? element.ActualWidth : 0;
                offsetHeight += height;
                popup.VerticalOffset = bottom - offsetHeight;
                popup.HorizontalOffset = right - width;
            }
        }

        private void FireRecalculatePosition(bool setStarted)
        {
            SendOrPostCallback callback = delegate(object obj)
            {
                // The exception is caught here because the callback runs from the message loop,
                // where it would otherwise escape.
                try
                {
                    if(setStarted)
                        m_started = true;
                    RecalculatePosition(0);
                }
                catch (Exception e)
                {
                    Cfw.Log.Error("Failed to recalculate popup location: {0}", e);
                }
            };
            m_context.Post(callback, null);
        }

        WindowsFormsSynchronizationContext m_context;
        List<Data> m_stack = new List<Data>();
        /// <summary>
        /// Stays false until the constructor's posted callback runs, so earlier layout calls do
        /// nothing.
        /// </summary>
        bool m_started = false;
    }
}
