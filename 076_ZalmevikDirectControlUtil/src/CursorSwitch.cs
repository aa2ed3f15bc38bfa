using System;
using System.Windows.Forms;

namespace Zalmevik.DirectControl.Util
{
    /// <summary>
    /// Changes the cursor on a control and restores it.
    /// When the object goes out of scope - Dispose() will be called automatically.
    /// 
    /// Usage:
    /// using(CursorSwitch cs = new CursorSwitch(control, newCursor))
    /// {
    ///     ... do stuff that needs new cursor set
    /// }
    /// </summary>
    public class CursorSwitch : IDisposable
    {
        Control m_control;
        Cursor m_originalCursor;
        public CursorSwitch(Control control, Cursor newCursor)
        {
            // The original cursor is saved before the switch so Dispose can put it back.
            m_originalCursor = control.Cursor;
            m_control = control;
            control.Cursor = newCursor;
        }

        public void Dispose()
        {
            if (m_control != null)
            {
                m_control.Cursor = m_originalCursor;
                // Clearing the control makes a second Dispose do nothing, so the cursor is
                // restored only once.
                m_control = null;
            }
        }
    }
}
