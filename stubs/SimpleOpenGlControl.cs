// A small working replacement for Tao.Platform.Windows.SimpleOpenGlControl, whose Debian copy calls
// Win32 and fails under Mono. It gives the control a GLX context on its own X11 window (under
// Mono's X11 driver, Handle is that window) and swaps buffers after each paint.
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Tao.Platform.Windows
{
    /// <summary>
    /// A control that OpenGL draws into.
    /// </summary>
    public class SimpleOpenGlControl : UserControl
    {
        private const long VisualIDMask = 0x1;

        private IntPtr m_display;
        private IntPtr m_context;

        [DllImport("libX11.so.6")]
        private static extern IntPtr XOpenDisplay(IntPtr name);

        [DllImport("libX11.so.6")]
        private static extern int XGetWindowAttributes(IntPtr display, IntPtr window, IntPtr attributes);

        [DllImport("libX11.so.6")]
        private static extern IntPtr XVisualIDFromVisual(IntPtr visual);

        [DllImport("libX11.so.6")]
        private static extern IntPtr XGetVisualInfo(IntPtr display, long mask, IntPtr template, out int count);

        [DllImport("libGL.so.1")]
        private static extern IntPtr glXCreateContext(IntPtr display, IntPtr visualInfo, IntPtr shareList, bool direct);

        [DllImport("libGL.so.1")]
        private static extern bool glXMakeCurrent(IntPtr display, IntPtr drawable, IntPtr context);

        [DllImport("libGL.so.1")]
        private static extern void glXSwapBuffers(IntPtr display, IntPtr drawable);

        public SimpleOpenGlControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.Opaque | ControlStyles.UserPaint, true);
        }

        // Pixel format requests; the context takes the window's own visual instead.
        [DefaultValue(typeof(byte), "0")]
        public byte AccumBits { get; set; }
        [DefaultValue(typeof(byte), "32")]
        public byte ColorBits { get; set; }
        [DefaultValue(typeof(byte), "16")]
        public byte DepthBits { get; set; }
        [DefaultValue(typeof(byte), "0")]
        public byte StencilBits { get; set; }
        public bool AutoCheckErrors { get; set; }
        public bool AutoFinish { get; set; }
        public bool AutoMakeCurrent { get; set; }
        public bool AutoSwapBuffers { get; set; }

        /// <summary>
        /// Creates a GLX context with the visual of the control's window and makes it current.
        /// </summary>
        public void InitializeContexts()
        {
            m_display = XOpenDisplay(IntPtr.Zero);
            if (m_display == IntPtr.Zero)
            {
                throw new InvalidOperationException("Can't open the X display.");
            }

            // XWindowAttributes holds six ints, then the Visual pointer.
            IntPtr attributes = Marshal.AllocHGlobal(256);
            XGetWindowAttributes(m_display, Handle, attributes);
            IntPtr visualId = XVisualIDFromVisual(Marshal.ReadIntPtr(attributes, 6 * sizeof(int)));
            Marshal.FreeHGlobal(attributes);

            // XVisualInfo holds the Visual pointer, then the visual id.
            IntPtr template = Marshal.AllocHGlobal(128);
            Marshal.WriteIntPtr(template, IntPtr.Size, visualId);
            int count;
            IntPtr visualInfo = XGetVisualInfo(m_display, VisualIDMask, template, out count);
            Marshal.FreeHGlobal(template);

            m_context = glXCreateContext(m_display, visualInfo, IntPtr.Zero, true);
            if (m_context == IntPtr.Zero)
            {
                throw new InvalidOperationException("Can't create an OpenGL context.");
            }
            MakeCurrent();
        }

        /// <summary>
        /// Makes this control's context the current one.
        /// </summary>
        public void MakeCurrent()
        {
            glXMakeCurrent(m_display, Handle, m_context);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (m_context == IntPtr.Zero)
            {
                base.OnPaint(e);
                return;
            }
            if (AutoMakeCurrent)
            {
                MakeCurrent();
            }
            base.OnPaint(e);
            if (AutoSwapBuffers)
            {
                glXSwapBuffers(m_display, Handle);
            }
        }
    }
}
