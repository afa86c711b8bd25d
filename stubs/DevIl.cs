// A small binding of the DevIL members that FlowVis calls, for Tao.DevIl, which no package serves.
// It calls DevIL itself, Debian's libdevil1c2 (libIL.so.1, libILU.so.1, libILUT.so.1).
using System.Runtime.InteropServices;

namespace Tao.DevIl
{
    /// <summary>
    /// The image library.
    /// </summary>
    public static class Il
    {
        [DllImport("libIL.so.1")]
        public static extern void ilInit();
    }

    /// <summary>
    /// The utility library.
    /// </summary>
    public static class Ilu
    {
        [DllImport("libILU.so.1")]
        public static extern void iluInit();
    }

    /// <summary>
    /// The OpenGL part of the utility toolkit.
    /// </summary>
    public static class Ilut
    {
        [DllImport("libILUT.so.1")]
        public static extern void ilutInit();

        /// <summary>
        /// Loads an image file into a new OpenGL texture of the current context and returns its
        /// name, or 0 when the file can't be loaded.
        /// </summary>
        [DllImport("libILUT.so.1", CharSet = CharSet.Ansi)]
        public static extern int ilutGLLoadImage(string fileName);
    }
}
