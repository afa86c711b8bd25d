/*
 * Wraps one Cg shader program handle and its parameters. The handle starts at zero and must be
 * assigned through Program before use; the uniform setters look up a parameter by name on that
 * handle and do nothing when the name is not a parameter of the program. SetActiveStateMatrix only
 * records a parameter, and Bind loads it from the current OpenGL matrices, so it follows whatever
 * matrices are set at bind time. Dispose destroys the program handle.
 */
using System;
using System.Collections.Generic;
using Tao.Cg;
using FlowVis.Math;

namespace FlowVis.Rendering
{
    public class ShaderObject : IDisposable
    {
        public enum ShaderType { VERTEX, FRAGMENT };
        /// <summary>
        /// Selects what Bind loads into a registered parameter: the model-view-projection matrix,
        /// the model-view matrix, its inverse or its inverse transpose.
        /// </summary>
        public enum StateMatrix { MODELVIEW_PROJ, MODELVIEW, MODELVIEW_INV, MODELVIEW_INV_TRANS };

        private IntPtr m_cgProgram;
        private ShaderType m_type;

        /// <summary>
        /// Maps each Cg parameter handle to the matrix it receives; filled by SetActiveStateMatrix
        /// and read on every Bind.
        /// </summary>
        private Dictionary<IntPtr, StateMatrix> m_activeMatrices; 

        #region Properties

        public IntPtr Program
        {
            get { return m_cgProgram; }
            set { m_cgProgram = value; }
        }

        public ShaderType Type
        {
            get { return m_type; }
        }

        #endregion

        public ShaderObject(ShaderType t)
        {
            // A zero handle means no program, and Bind skips the bind call while it stays zero.
            m_cgProgram = new IntPtr(0);
            m_type = t;

            m_activeMatrices = new Dictionary<IntPtr, StateMatrix>();
        }

        public void Bind()
        {
            //- Bind shader
            if (m_cgProgram.ToInt32() != 0)
            {
                CgGl.cgGLBindProgram(m_cgProgram);
            }

            //- Update active matrices
            foreach (KeyValuePair<IntPtr, StateMatrix> kvp in m_activeMatrices)
            {
                // Each recorded parameter is reloaded on every bind rather than once at
                // registration, so changes to the OpenGL matrices between binds are picked up;
                // this loop runs even when the handle is zero.
                switch (kvp.Value)
                {
                    case StateMatrix.MODELVIEW_PROJ:
                        CgGl.cgGLSetStateMatrixParameter(kvp.Key, CgGl.CG_GL_MODELVIEW_PROJECTION_MATRIX, CgGl.CG_GL_MATRIX_IDENTITY);
                        break;
                    case StateMatrix.MODELVIEW:
                        CgGl.cgGLSetStateMatrixParameter(kvp.Key, CgGl.CG_GL_MODELVIEW_MATRIX, CgGl.CG_GL_MATRIX_IDENTITY);
                        break;
                    case StateMatrix.MODELVIEW_INV:
                        CgGl.cgGLSetStateMatrixParameter(kvp.Key, CgGl.CG_GL_MODELVIEW_MATRIX, CgGl.CG_GL_MATRIX_INVERSE);
                        break;
                    case StateMatrix.MODELVIEW_INV_TRANS:
                        CgGl.cgGLSetStateMatrixParameter(kvp.Key, CgGl.CG_GL_MODELVIEW_MATRIX, CgGl.CG_GL_MATRIX_INVERSE_TRANSPOSE);
                        break;
                }
            }
        }

        /// <summary>
        /// Sets Cg 1f uniform parameter
        /// </summary>
        /// <param name="name">Parameter name</param>
        /// <param name="value">Parameter value</param>
        public void SetUniform1f(string name, float value)
        {
            // An unknown name gives a handle that cgIsParameter rejects, so the call does nothing
            // instead of failing; every setter below uses the same lookup and check.
            IntPtr param = Cg.cgGetNamedParameter(m_cgProgram, name);
            if (Cg.cgIsParameter(param))
            {
                CgGl.cgGLSetParameter1f(param, value);
            }
        }

        /// <summary>
        /// Sets Cg 2f uniform parameter
        /// </summary>
        /// <param name="name">Parameter name</param>
        public void SetUniform2f(string name, float value1, float value2)
        {
            IntPtr param = Cg.cgGetNamedParameter(m_cgProgram, name);
            if (Cg.cgIsParameter(param))
            {
                CgGl.cgGLSetParameter2f(param, value1, value2);
            }
        }

        /// <summary>
        /// Sets Cg 3f uniform parameter
        /// </summary>
        /// <param name="name">Parameter name</param>
        public void SetUniform3f(string name, float value1, float value2, float value3)
        {
            IntPtr param = Cg.cgGetNamedParameter(m_cgProgram, name);
            if (Cg.cgIsParameter(param))
            {
                CgGl.cgGLSetParameter3f(param, value1, value2, value3);
            }
        }

        /// <summary>
        /// Sets Cg 3f uniform parameter
        /// </summary>
        /// <param name="name">Parameter name</param>
        public void SetUniform3f(string name, Vector3f value)
        {
            IntPtr param = Cg.cgGetNamedParameter(m_cgProgram, name);
            if (Cg.cgIsParameter(param))
            {
                CgGl.cgGLSetParameter3f(param, value.X, value.Y, value.Z);
            }
        }

        /// <summary>
        /// Sets Cg 4f uniform parameter
        /// </summary>
        /// <param name="name">Parameter name</param>
        public void SetUniform4f(string name, float value1, float value2, float value3, float value4)
        {
            IntPtr param = Cg.cgGetNamedParameter(m_cgProgram, name);
            if (Cg.cgIsParameter(param))
            {
                CgGl.cgGLSetParameter4f(param, value1, value2, value3, value4);
            }
        }

        public void SetUniformTexture(string name, int texId)
        {
            IntPtr param = Cg.cgGetNamedParameter(m_cgProgram, name);
            if (Cg.cgIsParameter(param))
            {
                // The texture object is attached to the parameter and then enabled for it; both
                // calls are made on every set.
                CgGl.cgGLSetTextureParameter(param, texId);
                CgGl.cgGLEnableTextureParameter(param);
            }
        }

        public void SetActiveStateMatrix(string name, StateMatrix type)
        {
            IntPtr param = Cg.cgGetNamedParameter(m_cgProgram, name);
            if (Cg.cgIsParameter(param))
            {
                // Dictionary.Add throws ArgumentException if the same parameter is registered
                // twice, while an unknown name is ignored.
                m_activeMatrices.Add(param, type);
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Releases the Cg program, after which the instance should not be bound or have
            // uniforms set.
            Cg.cgDestroyProgram(m_cgProgram);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
