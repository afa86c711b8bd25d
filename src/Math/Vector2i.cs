namespace FlowVis.Math
{
    /// <summary>
    /// A two-component integer vector, used for grid indices. It is a class, so a vector handed
    /// out by a property is changed in place through its X and Y.
    /// </summary>
    public class Vector2i
    {
        private int m_x;
        private int m_y;

        public Vector2i()
        {
        }

        public Vector2i(int x, int y)
        {
            m_x = x;
            m_y = y;
        }

        public int X
        {
            get { return m_x; }
            set { m_x = value; }
        }

        public int Y
        {
            get { return m_y; }
            set { m_y = value; }
        }

        public static Vector2i operator +(Vector2i a, Vector2i b)
        {
            return new Vector2i(a.m_x + b.m_x, a.m_y + b.m_y);
        }

        public static Vector2i operator -(Vector2i a, Vector2i b)
        {
            return new Vector2i(a.m_x - b.m_x, a.m_y - b.m_y);
        }

        /// <summary>
        /// Integer division of both components, rounding toward zero.
        /// </summary>
        public static Vector2i operator /(Vector2i a, int d)
        {
            return new Vector2i(a.m_x / d, a.m_y / d);
        }
    }
}
