/*
 * A mutable float vector whose arithmetic operators each build a new vector, while the setters,
 * the indexer and Normalize change the instance they are called on. Norm, Norm2, Distance and
 * Distance2 all come down to Dot, and the squared forms skip the square root when only order or a
 * threshold matters.
 */
namespace FlowVis.Math
{
    /// <summary>
    /// A three-component float vector. It is a class, so a vector handed out by a property is
    /// changed in place through its X, Y and Z or by Normalize.
    /// </summary>
    public class Vector3f
    {
        private float m_x;
        private float m_y;
        private float m_z;

        public Vector3f()
        {
        }

        public Vector3f(float x, float y, float z)
        {
            m_x = x;
            m_y = y;
            m_z = z;
        }

        public float X
        {
            get { return m_x; }
            set { m_x = value; }
        }

        public float Y
        {
            get { return m_y; }
            set { m_y = value; }
        }

        public float Z
        {
            get { return m_z; }
            set { m_z = value; }
        }

        /// <summary>
        /// Component 0 is X, 1 is Y and 2 is Z.
        /// </summary>
        public float this[int index]
        {
            // Any index other than 0 or 1, such as 3 or -1, reads Z, since nothing checks the
            // range.
            get { return index == 0 ? m_x : (index == 1 ? m_y : m_z); }
            set
            {
                // The same rule applies to writes: any index other than 0 or 1 writes Z.
                if (index == 0)
                    m_x = value;
                else if (index == 1)
                    m_y = value;
                else
                    m_z = value;
            }
        }

        public static Vector3f operator +(Vector3f a, Vector3f b)
        {
            return new Vector3f(a.m_x + b.m_x, a.m_y + b.m_y, a.m_z + b.m_z);
        }

        public static Vector3f operator -(Vector3f a, Vector3f b)
        {
            return new Vector3f(a.m_x - b.m_x, a.m_y - b.m_y, a.m_z - b.m_z);
        }

        public static Vector3f operator -(Vector3f a)
        {
            return new Vector3f(-a.m_x, -a.m_y, -a.m_z);
        }

        public static Vector3f operator *(Vector3f a, float s)
        {
            return new Vector3f(a.m_x * s, a.m_y * s, a.m_z * s);
        }

        public static Vector3f operator *(float s, Vector3f a)
        {
            // Delegates to the vector-first overload, so 2 * v and v * 2 give the same result.
            return a * s;
        }

        /// <summary>
        /// Component-wise product.
        /// </summary>
        public static Vector3f operator *(Vector3f a, Vector3f b)
        {
            // (1, 2, 3) * (4, 5, 6) gives (4, 10, 18), which is not a dot product.
            return new Vector3f(a.m_x * b.m_x, a.m_y * b.m_y, a.m_z * b.m_z);
        }

        public float Norm2()
        {
            // The dot product with itself gives the squared length: (3, 4, 0) gives 25.
            return Dot(this);
        }

        public float Norm()
        {
            return (float)System.Math.Sqrt(Norm2());
        }

        /// <summary>
        /// Scales the vector to length 1 in place; a zero vector stays zero.
        /// </summary>
        public void Normalize()
        {
            float norm = Norm();
            // This guard keeps a zero vector from being divided by zero, which would turn its
            // components into NaN.
            if (norm > 0.0f)
            {
                m_x /= norm;
                m_y /= norm;
                m_z /= norm;
            }
        }

        public bool IsNormalized()
        {
            // The squared length is compared with 1, which saves a square root. The 1e-6 tolerance
            // lets rounding left by Normalize pass.
            return System.Math.Abs(Norm2() - 1.0f) < 1e-6f;
        }

        public float Distance(Vector3f other)
        {
            return (float)System.Math.Sqrt(Distance2(other));
        }

        public float Distance2(Vector3f other)
        {
            // This builds a temporary difference vector and squares its length. Comparing squared
            // distances gives the same order as comparing distances.
            return (this - other).Norm2();
        }

        public float Dot(Vector3f other)
        {
            return m_x * other.m_x + m_y * other.m_y + m_z * other.m_z;
        }
    }
}
