using System;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace MireNex.Tests
{
    /// <summary>
    /// Runs a window in its own message loop on an STA thread, as Program.Main does, and lets a test act on it there.
    /// </summary>
    public sealed class WindowThread
    {
        public readonly Form Form;
        private readonly Thread thread;

        public WindowThread(Func<Form> create)
        {
            Form form = null;
            var shown = new ManualResetEventSlim();
            thread = new Thread(() =>
            {
                form = create();
                form.Shown += (sender, e) => shown.Set();
                Application.Run(form);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            Assert.True(shown.Wait(60000), "The window did not open.");
            Form = form;
        }

        public T Invoke<T>(Func<T> action)
        {
            return (T)Form.Invoke(action);
        }

        public void Invoke(Action action)
        {
            Form.Invoke(action);
        }

        /// <summary>
        /// The named control of the window, read on its thread.
        /// </summary>
        public T Control<T>(string name) where T : Control
        {
            return Invoke(() => (T)Form.Controls.Find(name, true)[0]);
        }

        public void Close()
        {
            Invoke(Form.Close);
            Assert.True(thread.Join(30000), "The window did not close.");
        }
    }
}
