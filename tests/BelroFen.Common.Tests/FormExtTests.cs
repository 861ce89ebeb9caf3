/*
 * Checks that FormExt.ToUIThread wraps a plain EventHandler and a generic EventHandler<T> so that
 * the wrapped handler runs on the form's thread. Each wrapper is called first from a worker task
 * and then directly on the UI thread, and the thread id the handler records is compared with the
 * test's own.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace BelroFen.Common.Tests
{
    public class FormExtTests
    {
        [Fact]
        public void RunsHandlersOnTheFormsThread()
        {
            using (var form = new Form())
            {
                // Shows the form so it has a window on this thread before any handler is wrapped
                // or called.
                form.Show();
                int uiThread = Thread.CurrentThread.ManagedThreadId;
                int plainThread = 0, genericThread = 0;
                EventHandler plain = FormExt.ToUIThread(form, (s, e) => plainThread = Thread.CurrentThread.ManagedThreadId);
                EventHandler<EventArgs> generic = FormExt.ToUIThread<EventArgs>(form, (s, e) => genericThread = Thread.CurrentThread.ManagedThreadId);

                var worker = Task.Run(() => { plain(null, EventArgs.Empty); generic(null, EventArgs.Empty); });
                // Pumps messages instead of blocking on the task, so work the worker hands to this
                // thread can run; a plain Wait here could hang.
                while (!worker.IsCompleted)
                {
                    Application.DoEvents();
                }
                Assert.Null(worker.Exception);
                Assert.Equal(uiThread, plainThread);
                Assert.Equal(uiThread, genericThread);

                // Clears the ids, then calls from the UI thread itself, where the wrapper must
                // still run the handler with no thread to switch to.
                plainThread = genericThread = 0;
                plain(null, EventArgs.Empty);
                generic(null, EventArgs.Empty);
                Assert.Equal(uiThread, plainThread);
                Assert.Equal(uiThread, genericThread);
            }
        }
    }
}
