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
                        Field<Tao.Platform.Windows.SimpleOpenGlControl>(s_mainForm, "openGLControl").MakeCurrent();
                        action(s_mainForm);
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    done.Set();
                });
                if (!done.WaitOne(TimeSpan.FromMinutes(2)))
                {
                    throw new TimeoutException("The UI thread is stuck, e.g. in an unanswered dialog.");
                }
            }
            if (error != null)
            {
                throw new Exception(error.Message, error);
            }
        }

        /// <summary>
        /// Answers the next dialog that opens on the UI thread, once it shows; stopping the timer
        /// returned gives up waiting.
        /// </summary>
        public static System.Windows.Forms.Timer WhenDialogOpens(FlowVis.Gui.MainForm main, Action<Form> answer)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += (sender, e) =>
            {
                foreach (Form dialog in Application.OpenForms)
                {
                    if (dialog != main && dialog.Visible)
                    {
                        timer.Stop();
                        answer(dialog);
                        return;
                    }
                }
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// Reads back count floats of the texture tex bound to target, in format.
        /// </summary>
        public static float[] ReadTexture(int target, int tex, int format, int count)
        {
            float[] result = new float[count];
            IntPtr buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(count * 4);
            Tao.OpenGl.Gl.glBindTexture(target, tex);
            Tao.OpenGl.Gl.glGetTexImage(target, 0, format, Tao.OpenGl.Gl.GL_FLOAT, buffer);
            System.Runtime.InteropServices.Marshal.Copy(buffer, result, 0, count);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
            return result;
        }

        /// <summary>
        /// A private field of the program's object, such as a control of the main window.
        /// </summary>
        public static T Field<T>(object form, string name)
        {
            return (T)form.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// Calls a private method of the program's object, such as an event handler.
        /// </summary>
        public static object Call(object form, string name, params object[] args)
        {
            return form.GetType().GetMethod(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(form, args);
        }
    }
}
