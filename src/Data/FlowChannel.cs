using System;
using FlowVis.Math;

namespace FlowVis.Data
{
    /// <summary>
    /// Represents one data channel in the specified geometry.
    /// </summary>
    public class FlowChannel
    {

        /// <summary>
        /// The geometry object is shared with the caller, not copied, so its Width and Height can
        /// change under this channel.
        /// </summary>
        private FlowGeometry m_geometry;
        private float[] m_values;
        private float m_minimum;
        private float m_maximum;
        private TransferFunction m_transferFunction;

        /// <summary>
        /// Constructs the data representation of a channel.
        /// </summary>
        /// <param name="geometry">The 2D geometry of the channel</param>
        public FlowChannel(FlowGeometry geometry)
        {
            m_geometry = geometry;
            // Until Data is set both bounds are zero, so NormalizeValue falls back to a range of
            // one and returns the value unchanged.
            m_maximum = 0.0f;
            m_minimum = 0.0f;
        }

        /// <summary>
        /// Set an array of floats to the channel data. Geometry and 
        /// data arrays are not copied into but directly used by the channel.
        /// </summary>
        /// The dimension of the data array given must fit the geometry dimension.
        public float[] Data
        {
            set
            {
                m_values = value;
                // The array must hold exactly one value per grid node. For example, a 4 x 3
                // geometry needs 12 values.
                int nValues = m_geometry.Width * m_geometry.Height;
                
                if (m_values.Length != nValues)
                {
                    throw new Exception("Number of channel values doesn't fit to geometry");
                }

                // Starting from the infinities lets the first sample replace both bounds. With
                // zero nodes the loop never runs, so Minimum stays positive infinity and Maximum
                // stays negative infinity.
                m_minimum = Single.PositiveInfinity;
                m_maximum = Single.NegativeInfinity;
                for (int i = 0; i < nValues; i++)
                {
                    m_minimum = (m_values[i] < m_minimum) ? m_values[i] : m_minimum;
                    m_maximum = (m_values[i] > m_maximum) ? m_values[i] : m_maximum;
                }
            }
        }

        /// <summary>
        /// Returns the maximum field value of the channel.
        /// </summary>
        public float Maximum
        {
            get
            {
                return m_maximum;
            }
        }

        /// <summary>
        /// Returns the minimum field value of the channel.
        /// </summary>
        public float Minimum
        {
            get
            {
                return m_minimum;
            }
        }

        /// <summary>
        /// Sets or retrieves the transfer function that should be used for converting
        /// scalar values of the channel to colors during the visualization.
        /// </summary>
        public TransferFunction Transfer
        {
            get
            {
                return m_transferFunction;
            }
            set
            {
                m_transferFunction = value;
            }
        }

        /// <summary>
        /// Checks whether a transfer function has been applied to the channel.
        /// </summary>
        public bool HasTransfer()
        {
            return (m_transferFunction != null);
        }

        /// <summary>
        /// Retrieve the channel value at a specified position using cell based
        /// bi/trilinear interpolation.
        /// </summary>
        /// <param name="pos">A two dimensional position in world coordinates</param>
        /// <returns>The interpolated value</returns>
        public float GetInterpolatedValue(Vector3f pos)
        {
            int[] ids = new int[4];
            float[] weights = new float[4];

            float value = 0.0f;

            // The geometry supplies four node ids and their weights around pos, and the result is
            // their weighted sum.
            m_geometry.GetNeighbouredIds(pos, out ids[0], out ids[1], out ids[2], out ids[3], out weights[0], out weights[1], out weights[2], out weights[3]);

            //Interpolate the value
            for (int i = 0; i < 4; i++)
            {
                value += m_values[ids[i]] * weights[i];
            }

            return value;
        }

        /// <summary>
        /// Retrieves the nearest channel value to a specified position.
        /// </summary>
        /// <param name="pos">A two dimensional position in world coordinates near</param>
        /// <returns>The nearest value</returns>
        public float GetNearestValue(Vector3f pos)
        {
            int id = m_geometry.GetNearestId(pos);

            // A return of -1 from GetNearestId means there is no nearest node, and the value
            // reported is then 0.
            if (id == -1)
            {
                return 0.0f;
            }
            else
            {
                return m_values[id];
            }
        }

        /// <summary>
        /// Retrieve the channel value at a relative position specified in the range [0..1, 0..1, 0..1] 
        /// for 2 dimensional fields analog to 3D textures.
        /// </summary>
        /// <param name="normalizedPosition">position in the normalized range [0..1, 0..1, 0..1] </param>
        public float GetValueAtNormalizedPosition(Vector3f normalizedPosition)
        {
            // The normalized position is mapped into world coordinates first, because
            // interpolation works on world positions.
            Vector3f posWorld = m_geometry.DenormalizeCoords(normalizedPosition);
            return GetInterpolatedValue(posWorld);
        }

        /// <summary>
        /// Normalizes a given field value between the channels minimum and maximum.
        /// If minimum and maximum are equal, a range of one is used.
        /// </summary>
        /// <param name="value">field value to normalize</param>
        /// <returns>normalized field value</returns>
        public float NormalizeValue(float value)
        {
            float range = m_maximum - m_minimum;
            // A constant field would give a zero range here, so a range of one avoids dividing by
            // zero. For example, min = max = 5 gives value - 5.
            if (range == 0)
            {
                range = 1.0f;
            }

            // For example, with min 2 and max 6, a value of 4 maps to (4 - 2) / 4 = 0.5.
            return (value - m_minimum) / range;
        }

        /// <summary>
        /// Denormalizes a given field value that has been normalized to a range [0..1] using NormalizeValue()
        /// between the channels minimum and maximum.
        /// If minimum and maximum are equal, the minimum is returned.
        /// </summary>
        /// <param name="value">field value to denormalize</param>
        /// <returns>denormalized field value</returns>
        public float DenormalizeValue(float value)
        {
            // This is the inverse of NormalizeValue when the range is nonzero. For example, 0.5
            // with min 2 and max 6 gives 4. With equal bounds every input returns the minimum.
            return (value * (m_maximum - m_minimum) + m_minimum);
        }
    }
}
