using System;
using System.Collections;
using System.Collections.Generic;

namespace FlowVis.Streamlines
{
    /// <summary>
    /// Class to represent a streamline by a list of points in 3D space
    /// </summary>
    public class Streamline : IEnumerable
    {
        /// <summary>
        /// Ordered from one end of the line to the other, so tracing backwards prepends and tracing
        /// forwards appends.
        /// </summary>
        private LinkedList<Point> m_points;

        public Streamline()
        {
            m_points = new LinkedList<Point>();
        }

        public int Count
        {
            get { return m_points.Count; }
        }

        public bool Contains(Point p)
        {
            return m_points.Contains(p);
        }

        public Point GetFirstPoint()
        {
            // Throws NullReferenceException on an empty streamline, because First is null.
            return m_points.First.Value;
        }

        /// <summary>
        /// Add a point to the streamline, either in the front or in the back
        /// </summary>
        public void AddPoint(Point point, bool front)
        {
            if (front)
            {
                m_points.AddFirst(point);
            }
            else
            {
                m_points.AddLast(point);
            }
        }

        #region IEnumerable Members

        /// <summary>
        /// Non-generic enumeration, so each item comes back as object and must be cast to Point.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return m_points.GetEnumerator();
        }

        #endregion
    }
}
