// Stand-in for Tao.Cg, the binding of NVIDIA's Cg shader runtime, which can't be had on these
// machines. It keeps handles for contexts, programs and parameters and reads each program's file,
// but compiles and runs no shader: drawing falls back to OpenGL's fixed function.
using System;
using System.Collections.Generic;
using System.IO;

namespace Tao.Cg
{
    /// <summary>
    /// Context, program and parameter handles and the last error.
    /// </summary>
    public static class Cg
    {
        public const int CG_NO_ERROR = 0;
        public const int CG_FILE_READ_ERROR = 1;
        public const int CG_COMPILER_ERROR = 2;
        public const int CG_PROFILE_UNKNOWN = 0;
        public const int CG_SOURCE = 1;

        private static long s_lastHandle;
        private static HashSet<IntPtr> s_contexts = new HashSet<IntPtr>();
        private static HashSet<IntPtr> s_programs = new HashSet<IntPtr>();
        private static Dictionary<string, IntPtr> s_parameters = new Dictionary<string, IntPtr>();
        private static int s_lastError;
        private static string s_lastErrorString = "";

        private static IntPtr NewHandle()
        {
            return new IntPtr(++s_lastHandle);
        }

        public static IntPtr cgCreateContext()
        {
            IntPtr context = NewHandle();
            s_contexts.Add(context);
            return context;
        }

        public static bool cgIsContext(IntPtr context)
        {
            return s_contexts.Contains(context);
        }

        public static void cgDestroyContext(IntPtr context)
        {
            s_contexts.Remove(context);
        }

        /// <summary>
        /// Reads the program's source file; a file that can't be read gives a zero handle and a
        /// CG_FILE_READ_ERROR.
        /// </summary>
        public static IntPtr cgCreateProgramFromFile(IntPtr context, int programType, string file, int profile, string entry, string[] args)
        {
            try
            {
                File.ReadAllText(file);
            }
            catch (Exception e)
            {
                s_lastError = CG_FILE_READ_ERROR;
                s_lastErrorString = e.Message;
                return IntPtr.Zero;
            }
            IntPtr program = NewHandle();
            s_programs.Add(program);
            return program;
        }

        public static bool cgIsProgram(IntPtr program)
        {
            return s_programs.Contains(program);
        }

        public static void cgDestroyProgram(IntPtr program)
        {
            s_programs.Remove(program);
        }

        /// <summary>
        /// One handle per program and name, the same on every call; zero for an unknown program.
        /// </summary>
        public static IntPtr cgGetNamedParameter(IntPtr program, string name)
        {
            if (!s_programs.Contains(program))
            {
                return IntPtr.Zero;
            }
            string key = program + "/" + name;
            IntPtr parameter;
            if (!s_parameters.TryGetValue(key, out parameter))
            {
                parameter = NewHandle();
                s_parameters.Add(key, parameter);
            }
            return parameter;
        }

        public static bool cgIsParameter(IntPtr parameter)
        {
            return s_parameters.ContainsValue(parameter);
        }

        /// <summary>
        /// Reports the last error and clears it.
        /// </summary>
        public static string cgGetLastErrorString(out int error)
        {
            error = s_lastError;
            string message = s_lastErrorString;
            s_lastError = CG_NO_ERROR;
            s_lastErrorString = "";
            return message;
        }

        public static string cgGetLastListing(IntPtr context)
        {
            return "";
        }
    }

    /// <summary>
    /// The OpenGL side: profiles, binding and parameter setting, which do nothing here.
    /// </summary>
    public static class CgGl
    {
        public const int CG_GL_VERTEX = 1;
        public const int CG_GL_FRAGMENT = 2;
        public const int CG_GL_MODELVIEW_MATRIX = 1;
        public const int CG_GL_MODELVIEW_PROJECTION_MATRIX = 2;
        public const int CG_GL_MATRIX_IDENTITY = 0;
        public const int CG_GL_MATRIX_INVERSE = 1;
        public const int CG_GL_MATRIX_INVERSE_TRANSPOSE = 2;

        /// <summary>
        /// No profile is supported without the runtime.
        /// </summary>
        public static int cgGLGetLatestProfile(int profileClass)
        {
            return Cg.CG_PROFILE_UNKNOWN;
        }

        public static void cgGLSetOptimalOptions(int profile) { }
        public static void cgGLLoadProgram(IntPtr program) { }
        public static void cgGLBindProgram(IntPtr program) { }
        public static void cgGLEnableProfile(int profile) { }
        public static void cgGLDisableProfile(int profile) { }
        public static void cgGLSetStateMatrixParameter(IntPtr parameter, int matrix, int transform) { }
        public static void cgGLSetParameter1f(IntPtr parameter, float x) { }
        public static void cgGLSetParameter2f(IntPtr parameter, float x, float y) { }
        public static void cgGLSetParameter3f(IntPtr parameter, float x, float y, float z) { }
        public static void cgGLSetParameter4f(IntPtr parameter, float x, float y, float z, float w) { }
        public static void cgGLSetTextureParameter(IntPtr parameter, int texture) { }
        public static void cgGLEnableTextureParameter(IntPtr parameter) { }
    }
}
