using System;
using FlowVis.Data;
using FlowVis.Math;
using FlowVis.Streamlines;

namespace FlowVis.Rendering
{

    /// <summary>
    /// This class handles all visualization methods and their parameters.
    /// </summary>
    public class Renderer : IDisposable
    {
        /// <summary>
        /// Defines possible different styles for the rendering of a vector field visualization.
        /// </summary>
        public enum StreamlineStyle { NORMAL, TAPERING, GLYPH, TEXTURE };

        /// <summary>
        /// The texture manager contains all textures needed for visualization.
        /// </summary>
        private TextureManager m_textureManager;
        /// <summary>
        /// The flow data is shared with the caller. Geometry, channels and transfers are read from
        /// it on every update and render.
        /// </summary>
        private FlowData m_flowData;

        // background visualization parameters
        private int[] m_transferTextures;
        /// <summary>
        /// Slot 0 holds the velocity texture and slot i + 1 holds channel i. The transfer textures
        /// use the same layout, so one index selects both.
        /// </summary>
        private int[] m_backgroundTextures;
        /// <summary>
        /// A value of -1 means no background is drawn.
        /// </summary>
        private int m_activeBackground;
        private ShaderObject m_backgroundFP;

        // arrow visualization parameters
        private int m_arrowTex;
        private int m_activeArrowColor;
        private bool m_arrowSizeCoding;
        private bool m_normalizedArrowValues;
        private ShaderObject m_arrowFP;
        private ShaderObject m_arrowVP;

        // streamline visualization parameters
        private StreamlineManager m_streamlines;
        private ShaderObject m_linesVP;
        private ShaderObject m_glyphVP;
        private ShaderObject m_glyphFP;
        private ShaderObject m_textureFP;
        private VertexBufferObject m_streamlinesVBO;
        private FlowVis.Math.Vector3f m_linesColor;
        private float m_linesAlpha;
        private StreamlineStyle m_style;

        /// <summary>
        /// Constructs a new render object for the specified flow data.
        /// </summary>
        /// <param name="data">The flow data object that should be visualized.</param>
        public Renderer(FlowData data)
        {
            m_textureManager = new TextureManager();
            m_flowData = data;
            
            // background setup
            m_activeBackground = -1;
            m_backgroundFP = ShaderManager.GetInstance().LoadFromFile("fpBackground.cg", ShaderObject.ShaderType.FRAGMENT);
            // Transfer-function coloring is on by default. EnableTransferForBackground toggles
            // this uniform.
            m_backgroundFP.SetUniform1f("useTransfer", 1.0f);

            // arrow setup
            m_activeArrowColor = -1;
            m_arrowFP = ShaderManager.GetInstance().LoadFromFile("fpArrows.cg", ShaderObject.ShaderType.FRAGMENT);
            m_arrowVP = ShaderManager.GetInstance().LoadFromFile("vpArrows.cg", ShaderObject.ShaderType.VERTEX);
            m_arrowVP.SetActiveStateMatrix("modelViewProj", ShaderObject.StateMatrix.MODELVIEW_PROJ);

            // DevIL and ILUT must be initialized before ilutGLLoadImage can load the arrow sprite.
            Tao.DevIl.Il.ilInit();
            Tao.DevIl.Ilu.iluInit();
            Tao.DevIl.Ilut.ilutInit();
            m_arrowTex = Tao.DevIl.Ilut.ilutGLLoadImage("arrow.png");

            m_arrowSizeCoding = true;
            m_normalizedArrowValues = true;
            // This writes a uniform into m_arrowFP, so it must come after that shader is loaded.
            SetArrowAlpha(1.0f);

            // streamline setup
            m_linesVP = ShaderManager.GetInstance().LoadFromFile("vpLines.cg", ShaderObject.ShaderType.VERTEX);
            m_linesVP.SetActiveStateMatrix("modelViewProj", ShaderObject.StateMatrix.MODELVIEW_PROJ);
            
            m_glyphVP = ShaderManager.GetInstance().LoadFromFile("vpGlyph.cg", ShaderObject.ShaderType.VERTEX);
            m_glyphVP.SetActiveStateMatrix("modelViewProj", ShaderObject.StateMatrix.MODELVIEW_PROJ);
            m_glyphFP = ShaderManager.GetInstance().LoadFromFile("fpGlyph.cg", ShaderObject.ShaderType.FRAGMENT);
            
            m_textureFP = ShaderManager.GetInstance().LoadFromFile("fpTexture.cg", ShaderObject.ShaderType.FRAGMENT);

            // This writes uniforms into the glyph, texture and lines shaders, so all of them must
            // be loaded before this call.
            SetStreamlineStyleParameters(1.0f, 50.0f, false, new Vector3f(1.0f, 1.0f, 1.0f), 1.0f);

            m_streamlines = new StreamlineManager(m_flowData);
            m_streamlinesVBO = new VertexBufferObject();
        }

        /// <summary>
        /// Deletes all renderer ressources like shader programs and textures.
        /// </summary>
        public void Dispose()
        {
            ShaderManager shaderMgr = ShaderManager.GetInstance();

            // shader ressources
            shaderMgr.DisposeShader(m_backgroundFP);

            shaderMgr.DisposeShader(m_arrowFP);
            shaderMgr.DisposeShader(m_arrowVP);

            shaderMgr.DisposeShader(m_linesVP);
            shaderMgr.DisposeShader(m_glyphVP);

            shaderMgr.DisposeShader(m_glyphFP);
            shaderMgr.DisposeShader(m_textureFP);

            // vertex buffer object
            m_streamlinesVBO.Dispose();

            // textures
            if(m_backgroundTextures != null)
            {
                Tao.OpenGl.Gl.glDeleteTextures(m_backgroundTextures.Length, m_backgroundTextures);
            }
            if(m_transferTextures != null)
            {
                Tao.OpenGl.Gl.glDeleteTextures(m_transferTextures.Length, m_transferTextures);
            }
            Tao.OpenGl.Gl.glDeleteTextures(1, new int[]{m_arrowTex});
        }

        /// <summary>
        /// This method updates all resources on the gpu. Internally it computes the field
        /// textures needed for the visualizations. It is necessary to call
        /// this method when you changed the data resources e.g. new data was loaded.
        /// </summary>
        public void UpdateResources()
        {
            // Streamlines are cleared because they were traced through the previous data.
            CreateBackgroundTextures();
            ClearStreamlines();
        }

        private void CreateBackgroundTextures()
        {
            if (m_backgroundTextures != null)
            {
                // Old texture names are freed before the array is replaced, so repeated updates do
                // not leak GPU textures. Without channels no new array follows, and the freed
                // names, which OpenGL may hand out again, must not be deleted a second time.
                Tao.OpenGl.Gl.glDeleteTextures(m_backgroundTextures.Length, m_backgroundTextures);
                m_backgroundTextures = null;
            }
      
            if (m_flowData.ChannelCount > 0)
            {
                // One extra slot is reserved for velocity. For example, 3 channels give 4
                // textures.
                int numTextures = m_flowData.ChannelCount + 1;
                // Slot 0 is built from channels 0, 1 and 2 at size 512, and each channel i is then
                // built into slot i + 1 at size 256.
                m_backgroundTextures = new int[numTextures];

                // create velocity texture first
                m_backgroundTextures[0] = m_textureManager.CreateVelocityTexture(m_flowData.GetChannel(0),
                                                                                 m_flowData.GetChannel(1),
                                                                                 m_flowData.GetChannel(2),
                                                                                 m_flowData.Geometry, 512);

                // create texture for each channel
                for (int i = 0; i < m_flowData.ChannelCount; i++)
                {
                    m_backgroundTextures[i + 1] = m_textureManager.CreateChannelTexture(m_flowData.GetChannel(i), m_flowData.Geometry, 256);
                }
            }
        }

        /// <summary>
        /// Sets the id of the channel that should be displayed in the background.
        /// The velocity channel has id = 0 and all other channels have a subsequent id.
        /// </summary>
        /// <param name="i">id of the channel. -1 hides the background</param>
        public void SetActiveBackground(int i)
        {
            // No range check happens here. RenderBackground ignores indices outside the texture
            // arrays.
            m_activeBackground = i;
        }

        /// <summary>
        /// If you enable this coloring is computed using the transfer function stored in the FlowChannel.
        /// </summary>
        /// <param name="enable">enables/disables transfer function for the active background</param>
        public void EnableTransferForBackground(bool enable)
        {
            if (enable)
            {
                m_backgroundFP.SetUniform1f("useTransfer", 1.0f);
            }
            else
            {
                m_backgroundFP.SetUniform1f("useTransfer", 0.0f);
            }
        }

        /// <summary>
        /// Whether both texture arrays exist and hold a slot with this index.
        /// </summary>
        private bool HasTextures(int index)
        {
            return (index >= 0) && (m_backgroundTextures != null) && (index < m_backgroundTextures.Length) &&
                   (m_transferTextures != null) && (index < m_transferTextures.Length);
        }

        /// <summary>
        /// Draws the colored background of the vector field.
        /// </summary>
        public void RenderBackground()
        {
            // The background shader is bound only when the index is inside both arrays and a
            // transfer texture exists for it, which is a nonzero id.
            if (HasTextures(m_activeBackground) && (m_transferTextures[m_activeBackground] > 0))
            {
                // shader setup
                ShaderManager shaderMgr = ShaderManager.GetInstance();
                shaderMgr.EnableShader(m_backgroundFP);

                m_backgroundFP.SetUniformTexture("data", m_backgroundTextures[m_activeBackground]);
                m_backgroundFP.SetUniformTexture("transfer", m_transferTextures[m_activeBackground]);
            }

            // has the mesh on which the data is sampled a boundary?
            if (m_flowData.Geometry.BoundarySize != null)
            {
                FlowVis.Math.Vector3f offsets = m_flowData.Geometry.Offsets;
                FlowVis.Math.Vector3f aspectRatio = m_flowData.Geometry.AspectRatio;
                
                // texture coordinate computation in the following manner, because
                // the texture is sampled at the center of a pixel and not at the begin:
                //
                //  |01234567
                //  |--------
                // 0|oooooooo 0  1 
                // 1|oooooooo 1  i
                // 2|oooooooo 2  j
                // 3|oooooooo 3  
                // 4|oooooooo 4       x = i/7 = 0.14
                // 5|oooooooo 5       y = j/3 = 0.33
                // 6|oooooooo 6
                // 7|oooooooo 7
                FlowVis.Math.Vector2i stopIndex = new Vector2i(m_flowData.Geometry.Width - 1, 
                                                               m_flowData.Geometry.Height - 1);

                // compute existing boundary around data field
                Vector3f leftBottom  = m_flowData.Geometry.GetPos(new Vector2i(0, 0));
                Vector3f leftTop     = m_flowData.Geometry.GetPos(new Vector2i(0, stopIndex.Y));
                Vector3f rightBottom = m_flowData.Geometry.GetPos(new Vector2i(stopIndex.X, 0));
                Vector3f rightTop    = m_flowData.Geometry.GetPos(stopIndex);
                Vector3f size        = m_flowData.Geometry.BoundarySize;
                
                // convert to normalized texture coordinate in order that textures
                // won't stretch when aspect ratio is not 1..
                float maxSize = (size.X < size.Y) ? size.Y : size.X;

                // draw textured quad once
                Tao.OpenGl.Gl.glPushMatrix();
                // The quad is shifted by the geometry offsets so it lines up with the arrows and
                // streamlines, which use the same translation.
                Tao.OpenGl.Gl.glTranslatef(offsets.X, offsets.Y, 0);

                // The strip vertex order is bottom-left, bottom-right, top-left, top-right, which
                // covers the field with two triangles.
                Tao.OpenGl.Gl.glBegin(Tao.OpenGl.Gl.GL_TRIANGLE_STRIP);
                Tao.OpenGl.Gl.glTexCoord2f(0.0f, 0.0f);
                Tao.OpenGl.Gl.glVertex2f(0.0f, 0.0f);

                float s = aspectRatio.X + (rightBottom.X - rightTop.X) / maxSize;
                float t = (rightBottom.Y - leftBottom.Y) / size.X;
                Tao.OpenGl.Gl.glTexCoord2f(s, 0.0f);
                Tao.OpenGl.Gl.glVertex2f(s, t);
                
                s = (leftBottom.X - leftTop.X) / size.X;
                t = aspectRatio.Y + (rightTop.Y - leftTop.Y) / maxSize;
                Tao.OpenGl.Gl.glTexCoord2f(0.0f, t);
                Tao.OpenGl.Gl.glVertex2f(s, t);

                Tao.OpenGl.Gl.glTexCoord2f(aspectRatio.X, aspectRatio.Y);
                Tao.OpenGl.Gl.glVertex2d(aspectRatio.X, aspectRatio.Y);
                Tao.OpenGl.Gl.glEnd();

                Tao.OpenGl.Gl.glPopMatrix();
            }
            
            // enable legacy opengl for any further rendering
            ShaderManager.GetInstance().EnableFixedFunction();
        }

        /// <summary>
        /// Updates the GPU ressources for the transfer functions. Use this method
        /// if you have changed the transfer functions of a channel.
        /// </summary>
        public void UpdateTransfers()
        {
            CreateTransferTextures();
        }

        private void CreateTransferTextures()
        {
            if (m_transferTextures != null)
            {
                // Old transfer texture names are freed before the array is reallocated.
                Tao.OpenGl.Gl.glDeleteTextures(m_transferTextures.Length, m_transferTextures);
            }
            
            if (m_flowData.ChannelCount > 0)
            {
                int numTextures = m_flowData.ChannelCount + 1;
                // Slots of channels without a transfer stay 0, and RenderBackground treats 0 as
                // "no transfer".
                m_transferTextures = new int[numTextures];

                // create velocity transfer texture first
                if (m_flowData.HasVelocityTransfer())
                {
                    // Slot 0 uses the velocity transfer, matching the velocity background texture
                    // in the same slot.
                    m_transferTextures[0] = m_textureManager.CreateTransferFunctionTexture(m_flowData.VelocityTransfer);
                }

                // create texture for each transfer
                for (int i = 0; i < m_flowData.ChannelCount; i++)
                {
                    FlowChannel channel = m_flowData.GetChannel(i);

                    if (channel.HasTransfer())
                    {
                        m_transferTextures[i + 1] = m_textureManager.CreateTransferFunctionTexture(channel.Transfer);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the channel that should be used for the color coding of the arrows. If you
        /// set the channel id to -1 color coding is not used.
        /// </summary>
        /// <param name="i">channel id</param>
        public void SetActiveArrowColor(int i)
        {
            // This index addresses the background and transfer arrays directly, so 0 means
            // velocity and i + 1 means channel i.
            m_activeArrowColor = i;
        }

        /// <summary>
        /// Enables/disables arrow size coding for an arrow plot of the vectorfield. This
        /// feature encodes the vector length using the resultant arrow's length.
        /// </summary>
        public void EnableArrowSizeCoding(bool enable)
        {
            m_arrowSizeCoding = enable;
        }

        /// <summary>
        /// Specify the alpha value used for coloring of the arrows.
        /// </summary>
        /// <param name="alpha">alpha value</param>
        public void SetArrowAlpha(float alpha)
        {
            m_arrowFP.SetUniform1f("alpha", alpha);
        }

        /// <summary>
        /// Draws an arrow plot.
        /// </summary>
        /// <param name="density">density of arrows in x and y axis dimension</param>
        /// <param name="pointsize">size of the arrow placed at a single sample point</param>
        public void RenderArrows(int density, float pointsize)
        {
            Vector3f size;
            Vector2i numSamples; // number of arrows to place
            float halfPixelSize;
            float samplesSpacing;
            Vector3f currPos;
            float minMagnitude;
            float maxMagnitude;
            float midMagnitude;

            // ensure there is field data to plot
            if ((m_flowData == null) || (m_flowData.ChannelCount == 0))
            {
                return;
            }

            // compute relative size of the field sample grid
            size = m_flowData.Geometry.BoundarySize;
            // Spacing is taken from the longer side so arrows are evenly spaced on both axes. For
            // example, size 4 x 2 with density 10 gives normalized size 1 x 0.5, an 11 x 6 grid of
            // arrows, a half spacing of 0.05 and a spacing of 0.1.
            float maxSize = (size.X > size.Y) ? size.X : size.Y;
            Vector3f normalizedSize = new Vector3f(size.X / maxSize, size.Y / maxSize, 0.0f);
            numSamples = new Vector2i((int)(normalizedSize.X * density) + 1,
                                      (int)(normalizedSize.Y * density) + 1);
            halfPixelSize = 0.5f / density;
            samplesSpacing = halfPixelSize * 2.0f;
            
            // set shader parameters
            m_arrowVP.SetUniform1f("size", pointsize);
            m_arrowFP.SetUniformTexture("arrow", m_arrowTex);
            if (HasTextures(m_activeArrowColor))
            {
                m_arrowFP.SetUniformTexture("colorData", m_backgroundTextures[m_activeArrowColor]);
                m_arrowFP.SetUniformTexture("transfer", m_transferTextures[m_activeArrowColor]);
                m_arrowFP.SetUniform1f("colorCoding", 1.0f);
            }
            else
            {
                m_arrowFP.SetUniform1f("colorCoding", 0.0f);
            }

            Tao.OpenGl.Gl.glPushMatrix();

            // transform plot to use the same spatial coordinates as the streamlines and the background
            FlowVis.Math.Vector3f offset = m_flowData.Geometry.Offsets;
            Tao.OpenGl.Gl.glTranslatef(offset.X, offset.Y, 0.0f);

            // render x and y velocity channel arrow plot in black/white or use default color
            ShaderManager.GetInstance().EnableShader(m_arrowFP);
            ShaderManager.GetInstance().EnableShader(m_arrowVP);

            // Each point is drawn as a sprite of the arrow texture. Its size comes from the vertex
            // program and its texture coordinates replace the sprite's corners.
            Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_POINT_SPRITE_ARB);
            Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_VERTEX_PROGRAM_POINT_SIZE);
            Tao.OpenGl.Gl.glTexEnvi(Tao.OpenGl.Gl.GL_POINT_SPRITE_ARB, Tao.OpenGl.Gl.GL_COORD_REPLACE, 1);
            Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_BLEND);
            Tao.OpenGl.Gl.glBlendFunc(Tao.OpenGl.Gl.GL_SRC_ALPHA, Tao.OpenGl.Gl.GL_ONE_MINUS_SRC_ALPHA);
            
            Tao.OpenGl.Gl.glBegin(Tao.OpenGl.Gl.GL_POINTS);
            // Sampling starts half a spacing in, so arrows sit at cell centers rather than on the
            // border.
            currPos = new Vector3f(halfPixelSize, halfPixelSize, 0.0f);

            // compute min and max length of all vectors
            minMagnitude = new Vector3f(m_flowData.GetChannel(0).Minimum,
                                        m_flowData.GetChannel(1).Minimum,
                                        0.0f).Norm();
            // These bounds come from per-component channel minima and maxima, not from actual
            // vector lengths.
            maxMagnitude = new Vector3f(m_flowData.GetChannel(0).Maximum,
                                        m_flowData.GetChannel(1).Maximum, 0.0f).Norm();
            // This is the midpoint of the two bounds. For example, min 1 and max 3 give 2.
            midMagnitude = minMagnitude + (maxMagnitude - minMagnitude) * 0.5f;

            for (int x = 0; x < numSamples.X; x++)
            {
                for (int y = 0; y < numSamples.Y; y++)
                {
                    // Dividing by the normalized size maps the plot position into the [0..1] range
                    // on both axes.
                    Vector3f normalizedCurrPos = new Vector3f(currPos.X / normalizedSize.X, 
                                                              currPos.Y / normalizedSize.Y, 
                                                              0.0f);

                    Vector3f vel = new Vector3f();
                    vel.X = m_flowData.GetChannel(0).GetValueAtNormalizedPosition(normalizedCurrPos);
                    vel.Y = m_flowData.GetChannel(1).GetValueAtNormalizedPosition(normalizedCurrPos);

                    if (m_normalizedArrowValues)
                    {
                        // The length is rescaled to 2 * magnitude / maxMagnitude. For example,
                        // magnitude 1.5 with maxMagnitude 3 gives length 1.
                        float magnitude = vel.Norm();

                        vel.Normalize();
                        vel *= (2.0f * magnitude) / maxMagnitude;
                    }

                    // Without size coding every arrow gets the same length: unit length, or the
                    // midpoint magnitude when values are not normalized.
                    if (!m_arrowSizeCoding)
                    {
                        vel.Normalize();

                        if (!m_normalizedArrowValues)
                        {
                            vel *= midMagnitude;
                        }
                    }

                    // The arrow direction is handed to the vertex program through the normal
                    // attribute.
                    Tao.OpenGl.Gl.glNormal3f(vel.X, vel.Y, 0.0f);
                    Tao.OpenGl.Gl.glVertex2f(currPos.X, currPos.Y);
                    currPos.Y += samplesSpacing;
                }

                currPos.X += samplesSpacing;
                // Y resets for the next column because the inner loop walks along Y.
                currPos.Y = halfPixelSize;
            }

            Tao.OpenGl.Gl.glEnd();
            Tao.OpenGl.Gl.glPopMatrix();

            // Point-sprite and blend state is switched back off so later drawing is unaffected.
            Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_POINT_SPRITE_ARB);
            Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_BLEND);
            Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_VERTEX_PROGRAM_POINT_SIZE);
            Tao.OpenGl.Gl.glTexEnvi(Tao.OpenGl.Gl.GL_POINT_SPRITE_ARB, Tao.OpenGl.Gl.GL_COORD_REPLACE, 0);
            
            // enable legacy opengl for any further rendering
            ShaderManager.GetInstance().EnableFixedFunction();
        }


        /// <summary>
        /// Draws the streamlines of the vectorfield computed so far.
        /// </summary>
        public void RenderStreamlines()
        {
            // Fixed-function state is reset first, so the default style draws plain lines in the
            // stored color.
            ShaderManager.GetInstance().EnableFixedFunction();
            Tao.OpenGl.Gl.glColor3f(1.0f, 1.0f, 1.0f);
            Tao.OpenGl.Gl.glLineWidth(1.0f);
            Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_TEXTURE_2D);

            Tao.OpenGl.Gl.glColor4f(m_linesColor.X, m_linesColor.Y, m_linesColor.Z, m_linesAlpha);
            // Blending stays enabled so the line alpha takes effect.
            Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_BLEND);

            // transform lines to use the same spatial coordinates as the background
            Tao.OpenGl.Gl.glPushMatrix();
            FlowVis.Math.Vector3f offset = m_flowData.Geometry.Offsets;
            Tao.OpenGl.Gl.glTranslatef(offset.X, offset.Y, 0.0f);

            // switch different rendering styles (fixed to generic vs generic rendering)
            if (m_style == StreamlineStyle.TAPERING)
            {
                ShaderManager.GetInstance().EnableShader(m_linesVP);
            }
            else if (m_style == StreamlineStyle.GLYPH)
            {
                ShaderManager.GetInstance().EnableShader(m_glyphVP);
                ShaderManager.GetInstance().EnableShader(m_glyphFP);
            }
            else if (m_style == StreamlineStyle.TEXTURE)
            {
                // Textured lines are drawn twice as wide as the other line styles.
                Tao.OpenGl.Gl.glLineWidth(2.0f);
                ShaderManager.GetInstance().EnableShader(m_textureFP);
            }

            // render lines from vertex buffer object
            m_streamlinesVBO.Render();
            
            // enable legacy functions
            if (m_style == StreamlineStyle.GLYPH)
            {
                // Only the glyph style turns blending off afterwards.
                Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_BLEND);
            }
            ShaderManager.GetInstance().EnableFixedFunction();
            Tao.OpenGl.Gl.glPopMatrix();
        }

        /// <summary>
        /// Adds an streamline with the given start position.
        /// No evenly spaced streamlines are generated since this would require
        /// a backward computation of overlapping streamlines of previous lines.
        /// </summary>
        /// <param name="seedpoint">start location of the line</param>
        public void AddStreamline(Vector3f seedpoint)
        {
            // correct seedpoint with offsets of flow data geometry
            Vector3f correctSeedpoint = seedpoint - m_flowData.Geometry.Offsets;

            // add streamline and update vertex buffer object
            m_streamlines.AddStreamline(correctSeedpoint);
            // The seed point arrives in screen space and was shifted by the geometry offsets
            // above. The whole VBO is rebuilt after every added line.
            m_streamlinesVBO.Update(m_streamlines);
        }

        /// <summary>
        /// Removes all computed streamlines.
        /// </summary>
        public void ClearStreamlines()
        {
            m_streamlines.ClearStreamlines();
            m_streamlinesVBO.Update(m_streamlines);
        }

        /// <summary>
        /// Sets necessary streamline parameters.
        /// </summary>
        /// <param name="rungeKutta">enables/disables third order runge kutta approximation</param>
        /// <param name="dt">integration step width</param>
        public void SetStreamlineParameters(bool rungeKutta, float dt)
        {
            m_streamlines.SetStepsize(dt);
            m_streamlines.EnableRungeKutta(rungeKutta);
        }

        /// <summary>
        /// Set streamline style parameters.
        /// </summary>
        /// <param name="glyphSize">size of the black glyph at the end of the streamlines</param>
        /// <param name="texturePeriod">period of the oscillating color function</param>
        /// <param name="textureF2">use color oscillation with or without quadratic attenuation</param>
        /// <param name="color">color used for coloring of the streamlines</param>
        /// <param name="alpha">alpha value used for the glyph and the streamlines</param>
        public void SetStreamlineStyleParameters(float glyphSize, float texturePeriod, bool textureF2, 
                                                 FlowVis.Math.Vector3f color, float alpha)
        {
            m_glyphVP.SetUniform1f("size", glyphSize);
            m_textureFP.SetUniform1f("period", texturePeriod);
            if (textureF2)
            {
                m_textureFP.SetUniform1f("useF2", 1.0f);
            }
            else
            {
                m_textureFP.SetUniform1f("useF2", 0.0f);
            }
            m_glyphFP.SetUniform4f("color", color.X, color.Y, color.Z, alpha);
            m_textureFP.SetUniform4f("color", color.X, color.Y, color.Z, alpha);
            m_linesVP.SetUniform4f("color", color.X, color.Y, color.Z, alpha);
            m_linesColor = color;
            m_linesAlpha = alpha;
        }

        /// <summary>
        /// Set the style in which the streamlines should be displayed.
        /// If you switch between line and extruded streamlines the buffer
        /// object is updated to fit the new primitive type.
        /// </summary>
        /// <param name="style">new streamline style</param>
        public void SetStreamlineStyle(StreamlineStyle style)
        {
            // Index data is rebuilt only when switching between the line group (NORMAL, TEXTURE)
            // and the triangle group (TAPERING, GLYPH). The initial style is NORMAL.
            if (style == StreamlineStyle.NORMAL || style == StreamlineStyle.TEXTURE)
            {
                // if changing from tri to line, then update vbo
                if(m_style != StreamlineStyle.NORMAL && m_style != StreamlineStyle.TEXTURE)
                {
                    // update vbo
                    m_streamlinesVBO.CreateIndices(VertexBufferObject.Style.LINE);
                }
            }
            else if (style == StreamlineStyle.TAPERING || style == StreamlineStyle.GLYPH)
            {
                // if changing from line to tri, then update vbo
                if (m_style != StreamlineStyle.TAPERING && m_style != StreamlineStyle.GLYPH)
                {
                    // update vbo
                    m_streamlinesVBO.CreateIndices(VertexBufferObject.Style.TRIANGLE);
                }
            }

            m_style = style;
        }

        /// <summary>
        /// Generates a set of evenly spaced streamlines.
        /// </summary>
        /// <param name="dSep">distance between the streamlines</param>
        /// <param name="dTest">minimum distance between a seedpoint and a streamline</param>
        public void GenerateEvenlySpacedStreamlines(float dSep, float dTest)
        {
            // Without channels no lines are generated, but the VBO is still refreshed from the
            // current lines.
            if (m_flowData.ChannelCount > 0)
            {
                m_streamlines.GenerateEvenlySpacedStreamlines(dSep, dTest);
            }
            m_streamlinesVBO.Update(m_streamlines);
        }
    }
}
