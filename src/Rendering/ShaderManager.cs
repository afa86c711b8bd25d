/*
 * Keeps one lazily created instance that owns a Cg context, the latest vertex and fragment
 * profiles and the shaders it has loaded. The constructor creates the context and picks the
 * profiles; LoadFromFile compiles a source file for the profile that matches the shader type and
 * records it, EnableShader turns that profile on and binds the program, and EnableFixedFunction
 * turns both profiles off. Dispose disposes every recorded shader before destroying the context
 * that owns them.
 */
using System;
using System.Collections.Generic;
using Tao.Cg;

namespace FlowVis.Rendering
{
    /// <summary>
    /// Singleton for creating, enabling and disabling shaders.
    /// It also stores a context and the selected shader profiles (vertex+fragment).
    /// </summary>
    public class ShaderManager : IDisposable
    {
        /// <summary>
        /// Set by the first GetInstance call; nothing in this class clears it again.
        /// </summary>
        private static ShaderManager s_singleton;

        private IntPtr m_cgContext;
        private int m_cgFragmentProfile;
        private int m_cgVertexProfile;
        /// <summary>
        /// Holds only programs that compiled and loaded; Dispose disposes each of them.
        /// </summary>
        private List<ShaderObject> m_shaderObjects;

        private ShaderManager()
        {            
            // Create resource pool
            m_cgContext = Cg.cgCreateContext();
            CheckForCgError("creating context");
            Cg.cgIsContext(m_cgContext);

            // Create profiles
            m_cgVertexProfile = Tao.Cg.CgGl.cgGLGetLatestProfile(CgGl.CG_GL_VERTEX);
            CheckForCgError("selecting vertex profile");

            m_cgFragmentProfile = Tao.Cg.CgGl.cgGLGetLatestProfile(CgGl.CG_GL_FRAGMENT);
            CheckForCgError("selecting fragment profile");
		
            // cgGLGetLatestProfile yields CG_PROFILE_UNKNOWN when no profile of that kind is
            // available, so optimal options are set only for a usable profile.
            if (m_cgVertexProfile != Cg.CG_PROFILE_UNKNOWN)
            {
                Tao.Cg.CgGl.cgGLSetOptimalOptions(m_cgVertexProfile);
            }       

            if (m_cgFragmentProfile != Cg.CG_PROFILE_UNKNOWN)
            {
                Tao.Cg.CgGl.cgGLSetOptimalOptions(m_cgFragmentProfile);
            }

            m_shaderObjects = new List<ShaderObject>();
        }

        /// <summary>
        /// A plain null check: the first call runs the constructor and every later call returns
        /// that same object.
        /// </summary>
        public static ShaderManager GetInstance()
        {
            if (s_singleton == null)
                s_singleton = new ShaderManager();

            return s_singleton;
        }

        /// <summary>
        /// Load a shader from a file and return it
        /// </summary>        
        public ShaderObject LoadFromFile(string filePath, ShaderObject.ShaderType t)
        {
            // Load and create program
            ShaderObject so = new ShaderObject(t);

            int profile;
            // FRAGMENT uses the fragment profile and any other type the vertex profile;
            // EnableShader makes the same choice.
            if (t == ShaderObject.ShaderType.FRAGMENT)
                profile = m_cgFragmentProfile;
            else
                profile = m_cgVertexProfile;

            // The source is compiled with entry point "main" and no extra compiler arguments.
            IntPtr program = Cg.cgCreateProgramFromFile(m_cgContext, Cg.CG_SOURCE, filePath, profile, "main", null);            
            
            // If compilation fails, the object is still returned but its Program is left unset and
            // it is not recorded; the failure only shows up in CheckForCgError's console output.
            if (Cg.cgIsProgram(program))
            {
                CgGl.cgGLLoadProgram(program);
                so.Program = program;
                m_shaderObjects.Add(so);                
            }

            CheckForCgError("loading program " + filePath);
            
            return so;
        }

        /// <summary>
        /// Dispose a given shader
        /// </summary>
        public void DisposeShader(ShaderObject o)
        {
            // Removing it first means a later Dispose of the manager does not dispose it a second
            // time.
            m_shaderObjects.Remove(o);
            o.Dispose();
        }

        /// <summary>
        /// Enable shader with given object
        /// </summary>
        public void EnableShader(ShaderObject o)
        {
            if (o.Type == ShaderObject.ShaderType.FRAGMENT)            
                CgGl.cgGLEnableProfile(m_cgFragmentProfile);            
            else            
                CgGl.cgGLEnableProfile(m_cgVertexProfile);            

            o.Bind();
        }

        /// <summary>
        /// Disable shaders and use fixed-function-pipeline
        /// </summary>
        public void EnableFixedFunction()
        {
            // Both profiles are disabled whichever one EnableShader turned on.
            CgGl.cgGLDisableProfile(m_cgFragmentProfile);
            CgGl.cgGLDisableProfile(m_cgVertexProfile);
        }

        /// <summary>
        /// Delete all loaded shaders and the Cg context.
        /// </summary>
        public void Dispose()
        {
            foreach (ShaderObject s in m_shaderObjects)            
                s.Dispose();
            
            m_shaderObjects.Clear();
            // Destroyed only after the shaders, since their programs belong to this context.
            Cg.cgDestroyContext(m_cgContext);
            
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Debugging
        /// </summary>
        private void CheckForCgError(string situation)
        {
            int error;
            string message = Cg.cgGetLastErrorString(out error);
            if (error != Cg.CG_NO_ERROR)
            {
                System.Console.WriteLine("{0}- {1}", situation, message);
                // For compile errors the last listing holds the compiler's messages, so it is
                // printed as well.
                if (error == Cg.CG_COMPILER_ERROR)
                {
                    System.Console.WriteLine("{0}", Cg.cgGetLastListing(m_cgContext));
                }
            }
        }
    }
}
