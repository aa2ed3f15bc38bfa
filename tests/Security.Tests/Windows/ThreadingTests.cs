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
        private class Worker : WorkerThread
        {
            public Action Job;
            public readonly WorkerThreadDataWithProgress Progress = new WorkerThreadDataWithProgress(3);

            public override string Name { get { return "Loading zones"; } }

            public override void Run()
            {
                Job();
            }
        }

        private static List<WorkerThreadStatusCode> RunToEnd(Worker worker, out bool onUiThread)
        {
            List<WorkerThreadStatusCode> received = new List<WorkerThreadStatusCode>();
            int uiThread = Thread.CurrentThread.ManagedThreadId;
            bool sameThread = true;
            using (Form form = new Form())
            {
                IntPtr handle = form.Handle;
                worker.Listeners.Add(form, code => { received.Add(code); sameThread &= Thread.CurrentThread.ManagedThreadId == uiThread; });
                worker.Start();
                DateTime until = DateTime.Now.AddSeconds(10);
                while (!(worker.IsTerminated() && received.Count > 0 && received[received.Count - 1] == worker.Status.Code) && DateTime.Now < until)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
            }
            onUiThread = sameThread;
            return received;
        }

        [Fact]
        public void Worker_PostsItsStatusToTheListeningControl()
        {
            Worker worker = new Worker();
            worker.Job = () =>
            {
                worker.Progress.CompleteOneInput();
                worker.Progress.CompleteOneInput();
                worker.Progress.ProgressStatus = "2 of 3 zones";
            };
            bool onUiThread;

            List<WorkerThreadStatusCode> received = RunToEnd(worker, out onUiThread);

            Assert.Equal(new[] { WorkerThreadStatusCode.Start, WorkerThreadStatusCode.Finish }, received.ToArray());
            Assert.True(onUiThread);
            Assert.Equal(3, worker.Progress.ProgressVal);
            Assert.Equal("2 of 3 zones", worker.Progress.ProgressStatus);
        }

        [Fact]
        public void FailingWorker_EndsWithErrorAndHandsBackTheException()
        {
            Worker worker = new Worker();
            worker.Job = () => { throw new InvalidOperationException("zone not found"); };
            bool onUiThread;

            List<WorkerThreadStatusCode> received = RunToEnd(worker, out onUiThread);

            Assert.Equal(WorkerThreadStatusCode.Error, received[received.Count - 1]);
            Assert.Equal("zone not found", worker.Status.LastError.Message);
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
