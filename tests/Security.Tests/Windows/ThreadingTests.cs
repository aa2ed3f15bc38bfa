using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Zalmevik.Garratia.Windows.Threading;

namespace Security.Tests.Windows
{
    [Collection("UI")]
    public class ThreadingTests
    {
        [Fact]
        public void Worker_PostsItsStatusToTheListeningControl_AndHandsBackItsError()
        {
            WorkerThreadStatus status = new WorkerThreadStatus();
            WorkerThreadListeners listeners = new WorkerThreadListeners();
            WorkerThreadDataWithProgress progress = new WorkerThreadDataWithProgress(2);
            List<WorkerThreadStatusCode> received = new List<WorkerThreadStatusCode>();
            int uiThread = Thread.CurrentThread.ManagedThreadId;
            bool onUiThread = true;

            using (Form form = new Form())
            {
                form.CreateControl();
                IntPtr handle = form.Handle;
                listeners.Add(form, code => { received.Add(code); onUiThread &= Thread.CurrentThread.ManagedThreadId == uiThread; });

                Thread worker = new Thread(() =>
                {
                    status.Code = WorkerThreadStatusCode.Running;
                    listeners.FireStatusCallback(status.Code);
                    progress.CompleteOneInput();
                    progress.CompleteOneInput();
                    status.LastError = new InvalidOperationException("zone not found");
                    status.Code = WorkerThreadStatusCode.Error;
                    listeners.FireStatusCallback(status.Code);
                }) { Name = "Zalmevik worker thread 1" };
                worker.Start();
                worker.Join();

                DateTime until = DateTime.Now.AddSeconds(5);
                while (received.Count < 2 && DateTime.Now < until)
                {
                    Application.DoEvents();
                }
            }

            Assert.Equal(new[] { WorkerThreadStatusCode.Running, WorkerThreadStatusCode.Error }, received.ToArray());
            Assert.True(onUiThread);
            Assert.Equal(WorkerThreadStatusCode.Error, status.Code);
            Assert.Equal("zone not found", status.LastError.Message);
            Assert.Equal(3, progress.ProgressVal);
        }

        [Fact]
        public void RemovedListener_IsNoLongerCalled()
        {
            WorkerThreadListeners listeners = new WorkerThreadListeners();
            int calls = 0;
            StatusCallback callback = code => calls++;
            using (Form form = new Form())
            {
                IntPtr handle = form.Handle;
                listeners.Add(form, callback);
                listeners.Add(form, callback);
                listeners.Remove(form, callback);
                listeners.FireStatusCallback(WorkerThreadStatusCode.Finish);
                Application.DoEvents();
            }

            Assert.Equal(0, calls);
        }

        [Fact]
        public void ValueData_WaitsForTheWriterBeforeReading()
        {
            WorkerThreadValueTypeData<int> value = new WorkerThreadValueTypeData<int>(1);
            WorkerThreadDataQueue<InvalidOperationException> queue = new WorkerThreadDataQueue<InvalidOperationException>();
            ManualResetEvent written = new ManualResetEvent(false);

            Thread writer = new Thread(() =>
            {
                queue.Add(new InvalidOperationException("first"));
                value.Value = 2;
                written.Set();
            });
            writer.Start();
            written.WaitOne();

            InvalidOperationException item;
            Assert.True(queue.Get(out item));
            Assert.Equal("first", item.Message);
            Assert.False(queue.Get(out item));
            Assert.Equal(2, value.Value);
        }
    }
}
