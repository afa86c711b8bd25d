using System;
using System.Collections.Generic;
using FlowVis.Math;
using FlowVis.Streamlines;
using Tao.OpenGl;

namespace FlowVis.Rendering
{
    /// <summary>
    /// Responsible for storing the geometry of the streamlines in the GPU memory and for rendering it.
    /// </summary>
    public class VertexBufferObject : IDisposable
    {
        /// <summary>
        /// Buffer slots: 0 vertices, 1 normals, 2 texture coordinates, 3 indices. Needs a current
        /// GL context when constructed.
        /// </summary>
        int[] m_bufferIds;                  // the buffer ids
        List<uint> m_vertexCounts;          // how many vertices per streamline? used to create index buffer             
        int m_vertexCount;                  // total number of vertices 
        int m_indexCount;                   // number of indices in the index buffer
        Style m_style;                      // used to determine if the indexbuffer has to be rebuilt when the style changes

        public VertexBufferObject()
        {
            m_bufferIds = new int[4];
            m_vertexCounts = new List<uint>();

            m_vertexCount = 0;
            m_indexCount = 0;

            Gl.glGenBuffers(4, m_bufferIds);
            m_style = Style.LINE;
        }

        /// <summary>
        /// Depending on the style, generate an index buffer: lines or triangle strip
        /// </summary>
        public void CreateIndices(Style style)
        {
            m_style = style;
            m_indexCount = 0;

            List<uint> indices = new List<uint>();          
            
            uint vertexOffset = 0;

            foreach(uint vertexCount in m_vertexCounts)
            {
                // for every pair of vertices, generate:
                // 1 2 3 4 5 6 7 8
                // triangles 1 2 3, 2 3 4, ... etc
                // or lines 1 2, 2 3, 3 4, ... etc.
                for(uint i = 0; i < (vertexCount - 2); i += 2)
                {
                    uint index = vertexOffset + i;

                    if (m_style == Style.TRIANGLE)
                    {
                        // Two triangles per quad between pair i and pair i+1, indices i, i+1, i+2
                        // and i+2, i+1, i+3.
                        indices.Add(index);
                        indices.Add(index + 1);
                        indices.Add(index + 2);
                        indices.Add(index + 2);
                        indices.Add(index + 1);
                        indices.Add(index + 3);
                    }
                    else
                    {
                        // Line mode connects only the first vertex of each pair, giving one centre
                        // line segment per step.
                        indices.Add(index);
                        indices.Add(index + 2);
                    }
                }
                                
                vertexOffset += vertexCount;                
            }

            m_indexCount = indices.Count;
            
            Gl.glBindBuffer(Gl.GL_ELEMENT_ARRAY_BUFFER, m_bufferIds[3]);
            Gl.glBufferData(Gl.GL_ELEMENT_ARRAY_BUFFER, new IntPtr(m_indexCount * sizeof(uint)), indices.ToArray(), Gl.GL_STATIC_DRAW);
            Gl.glBindBuffer(Gl.GL_ELEMENT_ARRAY_BUFFER, 0);
        }

        /// <summary>
        /// Update the buffers according to new parameters of the streamline
        /// </summary>
        public void Update(StreamlineManager streamlines)
        {
            // Initialize buffers:
            // Vertex buffer
            // Normal buffer
            // Texture buffer
            List<float> vertices = new List<float>();
            List<float> normals = new List<float>();
            List<float> textures = new List<float>();
            
            m_vertexCounts.Clear();
            m_vertexCount = 0;

            // Create a quad for every pair of points of a streamline with texture coordinates containing the distance
            // to the starting point.
            // 0,0 - tx1 ---------- 0.1 - tx2
            //  |       \             |
            //  |        \            |
            // 0,1 - tx3---\-------- 0.2 - tx4
            foreach(Streamline line in streamlines)
            {
                uint vertexCount = 0;

                Point last = line.GetFirstPoint();

                float accdist = 0;
                int pointIndex = 0;
                foreach(Point p in line)
                {
                    if(!p.Direction.IsNormalized())
                        p.Direction.Normalize();

                    // Sum of the previous and current directions rotated by 90 degrees. It is not
                    // normalized; the vertex programs normalize it.
                    Vector3f n = new Vector3f(-(last.Direction.Y + p.Direction.Y), last.Direction.X + p.Direction.X, 0);

                    accdist += last.Position.Distance(p.Position);

                    normals.Add(n.X);
                    normals.Add(n.Y);
                    // Both vertices share a position. The signed thickness in the normal's Z tells
                    // the shader which side to offset.
                    normals.Add(-p.Thickness);
                    textures.Add(accdist);
                    // Texture Y holds the point index along the line; X holds the arc length from
                    // the first point.
                    textures.Add(pointIndex);
                    vertices.Add(p.Position.X);
                    vertices.Add(p.Position.Y);

                    normals.Add(n.X);
                    normals.Add(n.Y);
                    normals.Add(p.Thickness);
                    textures.Add(accdist);
                    textures.Add(pointIndex);
                    vertices.Add(p.Position.X);
                    vertices.Add(p.Position.Y);
                    
                    last = p;

                    vertexCount += 2;

                    m_vertexCount += 2;

                    ++pointIndex;
                }

                m_vertexCounts.Add(vertexCount);
            }
            
            // Copy the buffers into GPU memory
            Gl.glBindBuffer(Gl.GL_ARRAY_BUFFER, m_bufferIds[0]);
            IntPtr size = new IntPtr(vertices.Count * sizeof(float));
            Gl.glBufferData(Gl.GL_ARRAY_BUFFER, size, vertices.ToArray(), Gl.GL_STATIC_DRAW);

            Gl.glBindBuffer(Gl.GL_ARRAY_BUFFER, m_bufferIds[1]);
            size = new IntPtr(normals.Count * sizeof(float));
            Gl.glBufferData(Gl.GL_ARRAY_BUFFER, size, normals.ToArray(), Gl.GL_STATIC_DRAW);

            Gl.glBindBuffer(Gl.GL_ARRAY_BUFFER, m_bufferIds[2]);
            size = new IntPtr(textures.Count * sizeof(float));
            Gl.glBufferData(Gl.GL_ARRAY_BUFFER, size, textures.ToArray(), Gl.GL_STATIC_DRAW);

            Gl.glBindBuffer(Gl.GL_ARRAY_BUFFER, 0);

            // Indices depend on m_vertexCounts, so they must be rebuilt after each update.
            CreateIndices(m_style);
        }

        /// <summary>
        /// Render the streamlines
        /// </summary>
        public void Render()
        {
            // Enable
            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glBindBuffer(Gl.GL_ARRAY_BUFFER, m_bufferIds[0]);
            Gl.glVertexPointer(2, Gl.GL_FLOAT, 0, (IntPtr)0);
                        
            Gl.glEnableClientState(Gl.GL_NORMAL_ARRAY);
            Gl.glBindBuffer(Gl.GL_ARRAY_BUFFER, m_bufferIds[1]);
            Gl.glNormalPointer(Gl.GL_FLOAT, 0, (IntPtr)0);

            Gl.glEnableClientState(Gl.GL_TEXTURE_COORD_ARRAY);
            Gl.glBindBuffer(Gl.GL_ARRAY_BUFFER, m_bufferIds[2]);
            Gl.glTexCoordPointer(2, Gl.GL_FLOAT, 0, (IntPtr)0);

            Gl.glBindBuffer(Gl.GL_ELEMENT_ARRAY_BUFFER, m_bufferIds[3]);

            // Render
            if (m_style == Style.LINE)
            {
                Gl.glDrawElements(Gl.GL_LINES, m_indexCount, Gl.GL_UNSIGNED_INT, (IntPtr)0);
            }
            else
            {
                Gl.glDrawElements(Gl.GL_TRIANGLES, m_indexCount, Gl.GL_UNSIGNED_INT, (IntPtr)0);
            }

            // Disable
            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glDisableClientState(Gl.GL_NORMAL_ARRAY);
            Gl.glDisableClientState(Gl.GL_TEXTURE_COORD_ARRAY);
            Gl.glBindBuffer(Gl.GL_ARRAY_BUFFER, 0);
            Gl.glBindBuffer(Gl.GL_ELEMENT_ARRAY_BUFFER, 0);
        }

        /// <summary>
        /// Release the used resources
        /// </summary>
        public void Dispose()
        {
            // Deletes the buffers through the ARB entry point, while glGenBuffers created them.
            Gl.glDeleteBuffersARB(4, m_bufferIds);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Used when generating the index buffer. Should the streamlines be rendered as lines or triangle strips?
        /// </summary>
        public enum Style
        {
            LINE = 0,
            TRIANGLE = 1
        };
    }
}
