/*
 * Holds one point of a streamline: a position and a direction, both starting as new Vector3f
 * values, and a thickness starting at 1. Each property reads or replaces its field directly, with
 * no checks.
 */
using FlowVis.Math;

namespace FlowVis.Streamlines
{
    public class Point
    {
        private Vector3f m_position;
        private Vector3f m_direction;
        private float m_thickness;

        public Point()
        {
            m_position = new Vector3f();
            m_direction = new Vector3f();
            m_thickness = 1.0f;
        }

        public Vector3f Position
        {
            get { return m_position; }
            set { m_position = value; }
        }

        public Vector3f Direction
        {
            get { return m_direction; }
            set { m_direction = value; }
        }

        public float Thickness
        {
            get { return m_thickness; }
            set { m_thickness = value; }
        }
    }
}
