using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FlowVis.Tests
{
    /// <summary>
    /// Runs forms and OpenGL on one thread of their own, since a GL context is current on one
    /// thread only. The main window is made once, as Program.Main makes it, and shared.
    /// </summary>
    public static class UiThread
    {
        private static readonly BlockingCollection<Action> s_queue = new BlockingCollection<Action>();
        private static FlowVis.Gui.MainForm s_mainForm;

        static UiThread()
        {
            Thread thread = new Thread(() =>
            {
                foreach (Action action in s_queue.GetConsumingEnumerable())
                {
                    action();
                }
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Runs action on the UI thread with the shown main window and rethrows what it throws.
        /// </summary>
        public static void Run(Action<FlowVis.Gui.MainForm> action)
        {
            Exception error = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                s_queue.Add(() =>
                {
                    try
                    {
                        if (s_mainForm == null)
                        {
                            s_mainForm = new FlowVis.Gui.MainForm(new FlowVis.Data.FlowData());
                            s_mainForm.Show();
                        }
                        Application.DoEvents();
                        action(s_mainForm);
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    done.Set();
                });
                done.WaitOne();
            }
            if (error != null)
            {
                throw new Exception(error.Message, error);
            }
        }

        /// <summary>
        /// A private field of the main window, such as a control or m_renderer.
        /// </summary>
        public static T Field<T>(object form, string name)
        {
            return (T)form.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// Calls a private method of the main window, such as an event handler.
        /// </summary>
        public static object Call(object form, string name, params object[] args)
        {
            return form.GetType().GetMethod(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(form, args);
        }
    }
}
