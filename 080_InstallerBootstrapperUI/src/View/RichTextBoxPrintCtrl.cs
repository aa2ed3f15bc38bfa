using System;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace InstallerBootstrapperUI.View
{
    /// <summary>
    /// A RichTextBox that can render its own formatted text onto a printer page.
    /// </summary>
    public class RichTextBoxPrintCtrl : RichTextBox
    {
        // Convert the unit used by the .NET framework (1/100 inch)
        // and the unit used by Win32 API calls (twips 1/1440 inch)
        private const double AnInch = 14.4;

        private const int WM_USER = 0x0400;
        private const int EM_FORMATRANGE = WM_USER + 57;

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct CHARRANGE
        {
            public int cpMin;
            public int cpMax;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct FORMATRANGE
        {
            public IntPtr hdc;
            public IntPtr hdcTarget;
            public RECT rc;
            public RECT rcPage;
            public CHARRANGE chrg;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wp, IntPtr lp);

        /// <summary>
        /// Renders the characters from charFrom to charTo into the page's graphics, within its margins.
        /// </summary>
        /// <returns>The index of the first character that did not fit on the page.</returns>
        public int Print(int charFrom, int charTo, PrintPageEventArgs e)
        {
            RECT rectToPrint;
            rectToPrint.Top = (int)(e.MarginBounds.Top * AnInch);
            rectToPrint.Bottom = (int)(e.MarginBounds.Bottom * AnInch);
            rectToPrint.Left = (int)(e.MarginBounds.Left * AnInch);
            rectToPrint.Right = (int)(e.MarginBounds.Right * AnInch);

            RECT rectPage;
            rectPage.Top = (int)(e.PageBounds.Top * AnInch);
            rectPage.Bottom = (int)(e.PageBounds.Bottom * AnInch);
            rectPage.Left = (int)(e.PageBounds.Left * AnInch);
            rectPage.Right = (int)(e.PageBounds.Right * AnInch);

            IntPtr hdc = e.Graphics.GetHdc();

            FORMATRANGE fmtRange;
            fmtRange.chrg.cpMax = charTo;
            fmtRange.chrg.cpMin = charFrom;
            fmtRange.hdc = hdc;
            fmtRange.hdcTarget = hdc;
            fmtRange.rc = rectToPrint;
            fmtRange.rcPage = rectPage;

            IntPtr lParam = Marshal.AllocCoTaskMem(Marshal.SizeOf(fmtRange));
            try
            {
                Marshal.StructureToPtr(fmtRange, lParam, false);
                // wParam 1 renders the text; the result is the first character of the next page.
                IntPtr res = SendMessage(Handle, EM_FORMATRANGE, new IntPtr(1), lParam);
                // Release the cached formatting information.
                SendMessage(Handle, EM_FORMATRANGE, IntPtr.Zero, IntPtr.Zero);
                return res.ToInt32();
            }
            finally
            {
                Marshal.FreeCoTaskMem(lParam);
                e.Graphics.ReleaseHdc(hdc);
            }
        }
    }
}
