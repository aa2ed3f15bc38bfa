using System;
using System.Threading;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.MMC
{
    /// <summary>
    /// Reports an exception a snap-in did not handle: traces it and shows the unexpected-error box.
    /// </summary>
    public static class CustomExceptionHandler
    {
        public static void OnThreadException(object sender, ThreadExceptionEventArgs e)
        {
            if (e.Exception == null)
            {
                return;
            }
            Trace.Error("Unhandled exception in snap-in", e.Exception);
            MessageBox.ShowUnexpectedError(e.Exception);
        }
    }
}
