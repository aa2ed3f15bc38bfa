using System;
using System.Reflection;
using System.Security;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Zalmevik.DirectAuthorize.Mfa;
using Security.Tests.Windows;
using static Zalmevik.DirectAuthorize.Agent.Common.RestResponses;

namespace Security.Tests.DirectAuthorize
{
    /// <summary>
    /// 045's code dialog: an out-of-band request waits while the user may type the code and click
    /// Next, which cancels the pending request and sends the code instead.
    /// </summary>
    [Collection("UI")]
    public class CodeDialogTests
    {
        /// <summary>
        /// The code worker's thread may start only after the cancelled pending request has ended
        /// and its completion has run (here the thread pool is kept busy until then): the dialog
        /// still closes with the typed code's answer, not the pending one.
        /// </summary>
        [Fact]
        public void NextReportsTheCodesAnswerWhenThePendingRequestEndsFirst()
        {
            var pendingResponse = new CallResponse { Success = true, Message = "pending" };
            var codeResponse = new CallResponse { Success = true, Message = "code" };
            int codeLength = -1;
            Response closedWith = null;
            using (var pendingStarted = new ManualResetEventSlim(false))
            using (var release = new ManualResetEvent(false))
            using (var source = new CancellationTokenSource())
            {
                Func<CancellationTokenSource, Response> pending = s =>
                {
                    pendingStarted.Set();
                    s.Token.WaitHandle.WaitOne();
                    return pendingResponse;
                };
                Func<SecureString, Response> code = c =>
                {
                    codeLength = c.Length;
                    return codeResponse;
                };
                var dialog = (CodeDialog)Activator.CreateInstance(typeof(CodeDialog), BindingFlags.Instance | BindingFlags.NonPublic, null,
                    new object[] { "Enter the code", pending, code, "MFA", source }, null);
                dialog.FormClosed += (o, e) => closedWith = dialog.Response;
                try
                {
                    ModalDriver.Drive(f => f == dialog, f =>
                    {
                        Assert.True(pendingStarted.Wait(10000));
                        // Queue work items that wait for release until one of them is left waiting
                        // for a thread, so the code worker's item waits behind them.
                        int started = 0, queued = 0;
                        do
                        {
                            for (int i = 0; i < 8; i++, queued++)
                                ThreadPool.QueueUserWorkItem(_ => { Interlocked.Increment(ref started); release.WaitOne(); });
                            Thread.Sleep(200);
                        } while (Volatile.Read(ref started) == queued);

                        // Released once the pending request's completion has run.
                        var mres = (ManualResetEventSlim)typeof(CodeDialog).GetField("m_mres", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
                        new Thread(() => { mres.Wait(10000); release.Set(); }) { IsBackground = true }.Start();

                        ModalDriver.Find<TextBox>(f, "m_textBox").Text = "123456";
                        ModalDriver.Find<Button>(f, "m_nextBtn").PerformClick();
                    });

                    Assert.Equal(DialogResult.OK, dialog.ShowDialog());
                    Assert.Same(codeResponse, closedWith);
                    Assert.Equal(6, codeLength);
                }
                finally
                {
                    release.Set();
                }
            }
        }
    }
}
