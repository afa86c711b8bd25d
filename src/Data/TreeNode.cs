/*
 * Represents one node of a quadtree over a rectangle, pairing float bounds with an integer index
 * range into a grid. GetSmallestNode walks down the four children given through SetChildren to the
 * deepest node holding a position, and GetGridCoordinates lists the grid cells that node covers.
 */
using System.Collections.Generic;
using FlowVis.Math;

namespace FlowVis.Data
{
    public class TreeNode
    {
        private Vector3f m_boundaryMin;
        private Vector3f m_boundaryMax;
        /// <summary>
        /// Cached as max minus min once in the constructor, which holds because the bounds have no
        /// setters.
        /// </summary>
        private Vector3f m_boundarySize;

        private Vector2i m_indexMin;
        private Vector2i m_indexMax;

        /// <summary>
        /// Stays null for a leaf, where GetSmallestNode stops descending.
        /// </summary>
        private TreeNode[] m_children;

        public TreeNode(Vector3f boundaryMin, Vector3f boundaryMax, Vector2i iMin, Vector2i iMax)
        {
            m_boundaryMax = boundaryMax;
            m_boundaryMin = boundaryMin;
            m_boundarySize = m_boundaryMax - m_boundaryMin;

            m_indexMax = iMax;
            m_indexMin = iMin;
        }

        public Vector2i IndexMin
        {
            get { return m_indexMin; }
            set { m_indexMin = value; }
        }

        public Vector2i IndexMax
        {
            get { return m_indexMax; }
            set { m_indexMax = value; }
        }

        /// <summary>
        /// Slots 0 to 3 receive lt, rt, lb and rb in that order, which fixes the search order in
        /// GetSmallestNode; the array is allocated once and reused on later calls.
        /// </summary>
        public void SetChildren(TreeNode lt, TreeNode rt, TreeNode lb, TreeNode rb)
        {
            if (m_children == null)
            {
                m_children = new TreeNode[4];
            }

            m_children[0] = lt;
            m_children[1] = rt;
            m_children[2] = lb;
            m_children[3] = rb;
        }

        public Vector3f GetBoundaryCenter()
        {
            return m_boundaryMin + m_boundarySize * 0.5f;
        }

        public Vector2i GetIndexCenter()
        {
            return m_indexMin + (m_indexMax - m_indexMin) / 2;
        }

        public Vector3f GetBoundaryMin()
        {
            return m_boundaryMin;
        }

        public Vector3f GetBoundaryMax()
        {
            return m_boundaryMax;
        }

        public Vector3f BoundarySize
        {
            get { return m_boundarySize; }
        }

        /// <summary>
        /// Returns whether or not the node is interior to this position
        /// </summary>
        public bool ContainsPosition(Vector3f position)
        {
            // Only X and Y are tested, so Z is ignored; both edges are inclusive, so a point on an
            // edge shared by two children lies in both.
            return position.X >= m_boundaryMin.X &&
                   position.Y >= m_boundaryMin.Y &&
                   position.X <= m_boundaryMax.X &&
                   position.Y <= m_boundaryMax.Y;
        }
        
        /// <summary>
        /// Returns the smallest node containing position
        /// </summary>
        public TreeNode GetSmallestNode(Vector3f position)
        {
            if (m_children != null)
            {
                // The first child in slot order that holds the point wins, so a point on a shared
                // edge goes to the lower slot; if no child holds it, this node is returned.
                foreach (TreeNode tn in m_children)
                {
                    if (tn.ContainsPosition(position))
                    {
                        return tn.GetSmallestNode(position);
                    }
                }
            }

            return this;
        }

        public LinkedList<Vector2i> GetGridCoordinates()
        {
            LinkedList<Vector2i> result = new LinkedList<Vector2i>();

            // Ranges exclude the max index: min (0,0) and max (2,1) give (0,0) then (1,0), with Y
            // as the outer loop; the list is empty if max is not above min on either axis.
            for (int y = m_indexMin.Y; y < m_indexMax.Y; ++y)
            {
                for (int x = m_indexMin.X; x < m_indexMax.X; ++x)
                {
                    result.AddLast(new Vector2i(x, y));
                }
            }

            return result;
        }
    }
}
