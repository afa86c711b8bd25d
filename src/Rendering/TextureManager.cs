/*
 * Builds OpenGL textures by sampling flow channels on a grid of about AspectRatio times res texels
 * and returns the new texture id. Direction textures hold each channel's normalized value as float
 * RGB, velocity textures the vector magnitude divided by a reference norm as float luminance, and
 * channel textures one normalized value as a luminance byte. Each 2D texture is allocated as res
 * by res without data, and the sampled block is then written into its lower-left corner. Transfer
 * functions become a 1D RGB texture sized by their interpolated points.
 */
using System;
using FlowVis.Math;
using Tao.OpenGl;
using FlowVis.Data;

namespace FlowVis.Rendering
{
    /// <summary>
    /// Creates textures from data. 
    /// </summary>
    class TextureManager
    {
        /// <summary>
        /// Creates a texture that contains the normalized values of the three channels
        /// (r, g and b-channel)
        /// </summary>
        public int CreateDirectionTexture(FlowChannel xChannel, FlowChannel yChannel, FlowChannel zChannel, FlowGeometry geometry, int res)
        {
            // Direction and velocity textures share one sampler; only the final flag differs.
            return CreateTextureOf3Channels(xChannel, yChannel, zChannel, geometry, res, true);
        }

        /// <summary>
        /// Creates a texture that contains the magnitude of the velocity
        /// </summary>
        public int CreateVelocityTexture(FlowChannel xChannel, FlowChannel yChannel, FlowChannel zChannel, FlowGeometry geometry, int res)
        {
            return CreateTextureOf3Channels(xChannel, yChannel, zChannel, geometry, res, false);
        }     
    
        /// <summary>
        /// Creates two different types of textures
        /// </summary>
        private int CreateTextureOf3Channels(FlowChannel xChannel, FlowChannel yChannel, FlowChannel zChannel, FlowGeometry geometry, int res, bool createDirection)
        {
            // When creating a direction-texture, we use 3 color-channels (one per flow channel)
            int channelsPerPixel = 1;
            // Sets the stride of the texel array: three floats per texel for direction, one for
            // velocity.
            if (createDirection) channelsPerPixel = 3;

            // Create texture ID
            int[] texID = new int[1];
            Gl.glGenTextures(1, texID);

            // Bind texture
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, texID[0]);

            // Aspect ratio of the flow data
            Vector3f aspectRatio = geometry.AspectRatio * res;
            // Example: AspectRatio (1, 0.5) with res 256 gives aspectRatio (256, 128) and a 256 by
            // 128 sample block; the block fits in the res by res image only while both aspect
            // components are at most 1.
            Vector2i textureDimension = new Vector2i((int)System.Math.Round(aspectRatio.X), (int)System.Math.Round(aspectRatio.Y));

            Vector3f curr_pos = new Vector3f(0.0f, 0.0f, 0.0f);
            // Steps of 1/aspectRatio move through normalized positions from 0 towards 1, one texel
            // at a time; with 256 columns x runs 0, 1/256, ... 255/256.
            Vector3f step = new Vector3f(1.0f / aspectRatio.X, 0.0f, 0.0f);
            Vector3f stepy = new Vector3f(0.0f, 1.0f / aspectRatio.Y, 0.0f);

            // Built from each channel's extremes, not from sampled vectors; it is the divisor for
            // the velocity texture.
            float maxNorm = new Vector3f(xChannel.Maximum, yChannel.Maximum, zChannel.Maximum).Norm();
            float minNorm = new Vector3f(xChannel.Minimum, yChannel.Minimum, zChannel.Minimum).Norm();
            // Minima can have the larger magnitude, e.g. maxima (2, 1, 0) and minima (-3, 0, 0)
            // give norms about 2.24 and 3, so 3 is used.
            if (minNorm > maxNorm) maxNorm = minNorm;

            // Initialize texture-data
            float[] textureData = new float[textureDimension.X * textureDimension.Y * channelsPerPixel];
            
            // Sample the flow data
            for (int row = 0; row < textureDimension.Y; row++)
            {
                // Texels are written row-major, so a row of X texels ends before the next begins.
                for (int column = 0; column < textureDimension.X; column++)
                {
                    // Determine index   
                    int index = (row * textureDimension.X + column) * channelsPerPixel;

                    // Get the raw values of the channels and their normalized value
                    float x = xChannel.GetValueAtNormalizedPosition(curr_pos);
                    float x_norm = xChannel.NormalizeValue(x);
                    float y = yChannel.GetValueAtNormalizedPosition(curr_pos);
                    float y_norm = yChannel.NormalizeValue(y);
                    float z = zChannel.GetValueAtNormalizedPosition(curr_pos);
                    float z_norm = zChannel.NormalizeValue(z); 

                    // The raw values are kept for the magnitude; only the direction texture uses
                    // the per-channel normalized values.
                    if (createDirection)
                    {
                        textureData[index] = x_norm;
                        textureData[index + 1] = y_norm;
                        textureData[index + 2] = z_norm;
                    }
                    else
                    {
                        Vector3f vel = new Vector3f(x, y, z);
                        float norm = vel.Norm();
                        // Magnitude of the raw velocity, scaled by the reference norm from above.
                        textureData[index] = norm / maxNorm;
                    }

                    // Step in one direction
                    curr_pos = curr_pos + step;
                }

                // Step to the next row
                curr_pos.X = 0.0f;
                // x is reset before stepping y, so every row starts at normalized x 0.
                curr_pos = curr_pos + stepy;
            }

            // Copy the texture-data to the GPU
            if (createDirection)
            {
                // Null data only allocates the res by res image; the sub-image call then fills the
                // sampled block from the origin.
                Gl.glTexImage2D(Gl.GL_TEXTURE_2D, 0, Gl.GL_RGB, res, res, 0, Gl.GL_RGB, Gl.GL_FLOAT, null);                
                Gl.glTexSubImage2D(Gl.GL_TEXTURE_2D, 0, 0, 0, textureDimension.X, textureDimension.Y, Gl.GL_RGB, Gl.GL_FLOAT, textureData);
            }
            else
            {
                Gl.glTexImage2D(Gl.GL_TEXTURE_2D, 0, Gl.GL_LUMINANCE, res, res, 0, Gl.GL_LUMINANCE, Gl.GL_FLOAT, null);
                Gl.glTexSubImage2D(Gl.GL_TEXTURE_2D, 0, 0, 0, textureDimension.X, textureDimension.Y, Gl.GL_LUMINANCE, Gl.GL_FLOAT, textureData);
            }

            // Linear filtering interpolates between samples, and clamping to edge keeps lookups at
            // the border from wrapping to the opposite side.
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_LINEAR);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_S, Gl.GL_CLAMP_TO_EDGE);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_T, Gl.GL_CLAMP_TO_EDGE);
            
            return texID[0];
        }

        /// <summary>
        /// Creates a single-channel texture
        /// </summary>
        public int CreateChannelTexture(FlowChannel channel, FlowGeometry geometry, int res)
        {
            // Create buffers
            int[] texID = new int[1];
            Gl.glGenTextures(1, texID);

            Gl.glBindTexture(Gl.GL_TEXTURE_2D, texID[0]);
                                   
            Vector3f aspectRatio = geometry.AspectRatio * res;
            Vector2i textureDimension = new Vector2i((int)System.Math.Round(aspectRatio.X), (int)System.Math.Round(aspectRatio.Y));

            // One byte per texel, row-major like the float textures.
            byte[] textureData = new byte[textureDimension.X * textureDimension.Y];

            // Sample the flow data
            for (int row = 0; row < textureDimension.Y; row++)
            {
                for (int column = 0; column < textureDimension.X; column++)
                {
                    // Each position is computed from column and row directly rather than by
                    // summing steps.
                    Vector3f sample_pos = new Vector3f(column / aspectRatio.X, row / aspectRatio.Y, 0.0f);                    
                    float value = channel.GetValueAtNormalizedPosition(sample_pos);
                    
                    // Normalize and create a byte 
                    float norm_value = channel.NormalizeValue(value) * 255;                    
                    // The cast truncates, so a normalized 0.5 gives 127.5 and is stored as 127.
                    textureData[row * textureDimension.X + column] = (byte)norm_value;
                }
            }

            // Copy the texture-data to the GPU
            Gl.glTexImage2D(Gl.GL_TEXTURE_2D, 0, Gl.GL_LUMINANCE, res, res, 0, Gl.GL_LUMINANCE, Gl.GL_UNSIGNED_BYTE, null);                        
            Gl.glTexSubImage2D(Gl.GL_TEXTURE_2D, 0, 0, 0, textureDimension.X, textureDimension.Y, Gl.GL_LUMINANCE, Gl.GL_UNSIGNED_BYTE, textureData);

            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_LINEAR);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_S, Gl.GL_CLAMP_TO_EDGE);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_T, Gl.GL_CLAMP_TO_EDGE);

            return texID[0];
        }

        /// <summary>
        /// Converts a transferfunction into a texture
        /// </summary>
        public int CreateTransferFunctionTexture(TransferFunction tf)
        {
            // CreateID
            int[] texID = new int[1];
            Gl.glGenTextures(1, texID);
                     
            // Get the control points of the transfer function
            Vector3f[] controlPoints = tf.InterpolatedData;
            // The texture width equals the number of interpolated points, one RGB texel each.
            int tf_size = controlPoints.Length;

            float[] texData = new float[tf_size * 3];

            for (int i = 0; i < tf_size; ++i)
            {
                // Three consecutive floats per point: X, Y and Z go to red, green and blue.
                int index = i * 3;
                texData[index] = controlPoints[i].X;
                texData[index + 1] = controlPoints[i].Y;
                texData[index + 2] = controlPoints[i].Z;
            }
            
            // Copy the data to the GPU
            Gl.glBindTexture(Gl.GL_TEXTURE_1D, texID[0]);            
            // Uploaded at its full size in one call, unlike the 2D textures, which are padded to
            // res.
            Gl.glTexImage1D(Gl.GL_TEXTURE_1D, 0, Gl.GL_RGB, tf_size, 0, Gl.GL_RGB, Gl.GL_FLOAT, texData);
            
            Gl.glTexParameteri(Gl.GL_TEXTURE_1D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR);
            Gl.glTexParameteri(Gl.GL_TEXTURE_1D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_LINEAR);            
            Gl.glTexParameteri(Gl.GL_TEXTURE_1D, Gl.GL_TEXTURE_WRAP_S, Gl.GL_CLAMP_TO_EDGE);
            
            return texID[0];
        }
    }
}
