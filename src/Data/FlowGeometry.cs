/*
 * Loads a 2D grid of point positions from a binary file and answers lookups on it: converting
 * between ids and index coordinates, finding the nearest grid point to a position, and finding the
 * four cell corners around a position with bilinear weights. LoadFromFile reads the header and the
 * points into m_grid. It then derives the bounding box and the aspect ratio, works out whether ids
 * advance along Y first (m_xyFlipped), and builds a quadtree over index ranges. GetNeighbouredIds
 * calls GetNearestId, which walks that quadtree down to a leaf and scans the leaf's points. Every
 * lookup needs a successful LoadFromFile first, because the grid and the quadtree are only filled
 * there. DrawGridQuads draws the grid with OpenGL in normalized coordinates.
 */
using System;
using System.IO;
using FlowVis.Math;
using Tao.OpenGl;
using System.Text;

namespace FlowVis.Data
{
    public class FlowGeometry
    {
        /// <summary>
        /// Point counts along the two index axes, as given in the file header. When m_xyFlipped is
        /// false, each stored run of ids holds m_dimension.X points; when it is true, each run
        /// holds m_dimension.Y points.
        /// </summary>
        private Vector2i m_dimension;
        private int m_channelCount;
        private int m_timestep;
        private float m_dt;
        /// <summary>
        /// Point positions indexed by id, in the order the file stores them; GetId and
        /// GetCoordinates convert between ids and index coordinates.
        /// </summary>
        private Vector3f[] m_grid;
        /// <summary>
        /// True when ids advance along the Y index first. LoadFromFile sets it from where the end
        /// of the first stored run lies, and Width, Height, GetId and GetCoordinates all switch on
        /// it.
        /// </summary>
        private bool m_xyFlipped;
        private Vector3f m_boundaryMin;
        private Vector3f m_boundaryMax;
        private Vector3f m_boundarySize;
        private Vector3f m_aspectRatio;
        /// <summary>
        /// Root of the quadtree over index ranges, built by LoadFromFile; GetNearestId uses it to
        /// narrow its search to one leaf.
        /// </summary>
        private TreeNode m_quadTreeStart;
        /// <summary>
        /// A node is split only while both of its index spans exceed this value.
        /// </summary>
        private int m_quadTreePrecision;
        /// <summary>
        /// Stays true only if no edge point lies outside the box spanned by the first and last
        /// stored points; when it is false, BuildQuadTree widens the index ranges of child nodes.
        /// </summary>
        private bool m_rectilinear;

        public FlowGeometry()
        {
            m_dimension = new Vector2i();
            m_channelCount = 0;
            m_timestep = 0;
            m_dt = 0.0f;
            m_xyFlipped = false;
            m_quadTreePrecision = 2;
        }

        /// <summary>
        /// In both layouts Width is the length of one stored run of ids: m_dimension.X, or
        /// m_dimension.Y when m_xyFlipped is set.
        /// </summary>
        public int Width
        {
            get
            {
                if (m_xyFlipped == false)
                    return m_dimension.X;
                else
                    return m_dimension.Y;
            }
        }

        /// <summary>
        /// Number of stored runs, the counterpart of Width.
        /// </summary>
        public int Height
        {
            get
            {
                if (m_xyFlipped == false)
                    return m_dimension.Y;
                else
                    return m_dimension.X;
            }
        }

        public Vector3f BoundarySize
        {
            get { return m_boundarySize; }
        }

        public Vector3f BoundaryMinimum
        {
            get { return m_boundaryMin; }
        }

        public Vector3f BoundaryMaximum
        {
            get { return m_boundaryMax; }
        }

        public Vector3f AspectRatio
        {
            get { return m_aspectRatio; }
        }

        public int ChannelCount
        {
            get { return m_channelCount; }
        }

        /// <summary>
        /// Offsets that centre the bounding box inside the unit square after it is scaled so that
        /// its longer side is 1. For a size of (4, 2), w = 1 and h = 0.5, which gives (0, 0.25).
        /// Equal sides give (0, 0), and a zero size gives (0.5, 0.5).
        /// </summary>
        public Vector3f Offsets
        {
            get
            {
                float w = 0.0f;
                float h = 0.0f;
                if (m_boundarySize.X > m_boundarySize.Y && m_boundarySize.X > 0.0f)
                {
                    w = 1.0f;
                    h = m_boundarySize.Y / m_boundarySize.X;
                }
                else if (m_boundarySize.Y > 0.0f)
                {
                    w = m_boundarySize.X / m_boundarySize.Y;
                    h = 1.0f;
                }
                float x = (1.0f - w) * 0.5f;
                float y = (1.0f - h) * 0.5f;
                return new Vector3f(x, y, 0.0f);
            }
        }

        /// <summary>
        /// Returns whether a position is inside the 2D geometry or not.
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public bool IsInside(Vector3f pos)
        {
            // Tests the axis-aligned bounding box in X and Y with inclusive edges and ignores Z,
            // so on a curved grid a position in a corner of the box outside the grid still counts
            // as inside.
            return (pos.X >= m_boundaryMin.X && pos.Y >= m_boundaryMin.Y && pos.X <= m_boundaryMax.X && pos.Y <= m_boundaryMax.Y);
        }

        /// <summary>
        /// Returns the position of the nearest grid point related to an id.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Vector3f GetPos(int id)
        {
            // There is no range check: an id outside 0 to Width * Height - 1 makes the array
            // access throw.
            return m_grid[id];
        }

        /// <summary>
        /// Returns the position of the nearest grid point related to a coordinate-vector.
        /// </summary>
        /// <param name="coordinates"></param>
        /// <returns></returns>
        public Vector3f GetPos(Vector2i coordinates)
        {
            return m_grid[GetId(coordinates)];
        }

        /// <summary>
        /// Returns the id related to a coordinate-vector.
        /// </summary>
        /// <param name="coordinates"></param>
        /// <returns></returns>
        public int GetId(Vector2i coordinates)
        {
            // With 10 x 5 stored points, (3, 2) gives 2 * 10 + 3 = 23; in the flipped layout it
            // gives 3 * 5 + 2 = 17.
            if (m_xyFlipped == false)
                return (coordinates.Y * m_dimension.X) + coordinates.X;
            return (coordinates.X * m_dimension.Y) + coordinates.Y;
        }

        /// <summary>
        /// Returns the coordinates in the grid related to an id.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Vector2i GetCoordinates(int id)
        {
            Vector2i coordinates = new Vector2i();
            // Inverse of GetId. In the flipped layout, id 17 with m_dimension.Y = 5 gives Y = 2
            // and X = 3.
            if (m_xyFlipped == true)
            {
                coordinates.Y = id % m_dimension.Y;
                coordinates.X = id / m_dimension.Y;
            }
            else
            {
                // In the unflipped layout, id 23 with m_dimension.X = 10 gives X = 3 and Y = 2.
                coordinates.X = id % m_dimension.X;
                coordinates.Y = id / m_dimension.X;
            }
            return coordinates;
        }

        /// <summary>
        /// Returns the 4 corners of a cell containing a position.
        /// </summary>
        /// <param name="position"></param>
        /// <param name="tl"></param>
        /// <param name="tr"></param>
        /// <param name="bl"></param>
        /// <param name="br"></param>
        /// <returns></returns>
        public bool GetNeighbouredIds(Vector3f position, out int tl, out int tr, out int bl, out int br,
            out float coef_tl, out float coef_tr, out float coef_bl, out float coef_br
            )
        {
            // All outputs are zeroed first, so a false return leaves every id and weight at 0.
            tl = tr = bl = br = 0;
            coef_tl = coef_tr = coef_bl = coef_br = 0.0f;

            int[] ids = new int[4];
            int id = GetNearestId(position);
            // This is the only false return; it happens when the position lies outside the
            // quadtree root's bounds.
            if (id < 0)
                return false;
            Vector3f p0 = GetPos(id);
            // Steps back one column, one row or both from the nearest point, so that ids[0] is the
            // corner on the low X and low Y side of the position. A position on the nearest
            // point's own column or row keeps that point.
            if (p0.X <= position.X)
            {
                if (p0.Y <= position.Y)
                    ids[0] = id;
                else
                    ids[0] = id - Width;
            }
            else
            {
                if (p0.Y <= position.Y)
                    ids[0] = id - 1;
                else
                    ids[0] = id - Width - 1;
            }

            // Builds the other three corners from ids[0]. Unflipped, they are ids[0] + 1, ids[0] +
            // Width and ids[0] + Width + 1; the flipped layout uses Height and 1 in place of 1 and
            // Width.
            if (m_xyFlipped == false)
            {
                ids[1] = ids[0] + 1;
                ids[2] = ids[0] + Width;
                ids[3] = ids[2] + 1;
            }
            else
            {
                ids[1] = ids[0] + Height;
                ids[2] = ids[0] + 1;
                ids[3] = ids[2] + Height;
            }

            // Clamping keeps every corner a valid index into m_grid, whose length is Width *
            // Height, so the GetPos calls below stay in range.
            int max = (Width * Height) - 1;
            for (int i = 0; i < 4; ++i)
            {
                if (ids[i] < 0)
                    ids[i] = 0;
                if (ids[i] > max)
                    ids[i] = max;
            }

            // At the grid's edge, missing corners are replaced by copies of existing ones. Take
            // Width 10 and Height 5, so max is 49. If ids[0] = 29, it is in the last column, so
            // ids[1] = 29 and ids[3] = ids[2] = 39. If ids[0] = 42, it is past 39 and so in the
            // last run, so ids[2] = 42 and ids[3] = ids[1] = 43.
            if (m_xyFlipped == false)
            {
                if (ids[0] % Width == Width - 1)
                {
                    ids[1] = ids[0];
                    ids[3] = ids[2];
                }
                if (ids[0] > max - Width)
                {
                    ids[2] = ids[0];
                    ids[3] = ids[1];
                }
            }
            else
            {
                if (ids[0] % (Height - 1) == 0 && ids[0] != 0)
                {
                    ids[2] = ids[0];
                    ids[3] = ids[1];
                }
                if (ids[0] > max - Width)
                {
                    ids[1] = ids[0];
                    ids[3] = ids[2];
                }
            }

            Vector3f[] p = new Vector3f[4];
            for (int i = 0; i < 4; ++i)
                p[i] = GetPos(ids[i]);

            // The weights use only the span from ids[0] to ids[3], treating the cell as an
            // axis-aligned rectangle. A collapsed corner gives a span of 0 on that axis, so the
            // weight along that axis stays 0 and the two corners on its far side get nothing.
            float dx = p[3].X - p[0].X;
            float dy = p[3].Y - p[0].Y;

            float wx = 0.0f;
            float wy = 0.0f;
            if (dx > 0)
                wx = (position.X - p[0].X) / dx;
            if (dy > 0)
                wy = (position.Y - p[0].Y) / dy;

            // These bilinear weights always sum to 1. With p[0] = (0, 0), p[3] = (2, 4) and a
            // position of (0.5, 1), wx = 0.25 and wy = 0.25, so tl = 0.5625, tr = 0.1875, bl =
            // 0.1875 and br = 0.0625. wx and wy are not clamped, so a position beyond the span
            // gives weights outside 0 to 1.
            coef_tl = (1.0f - wx) * (1.0f - wy);
            coef_tr = wx * (1.0f - wy);
            coef_bl = (1.0f - wx) * wy;
            coef_br = wx * wy;

            tl = ids[0];
            tr = ids[1];
            bl = ids[2];
            br = ids[3];
            return true;
        }

        /// <summary>
        /// Returns the id of the nearest grid point to a position.
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public int GetNearestId(Vector3f position)
        {
            // m_quadTreeStart is only built by a successful LoadFromFile; before that, this call
            // throws a NullReferenceException.
            if (m_quadTreeStart.ContainsPosition(position) == false)
                return -1;
            // The search covers only this leaf's index range, inclusive at both ends. For a leaf
            // spanning indices 4 to 6 in X and in Y, that is 9 points.
            TreeNode smallestNode = m_quadTreeStart.GetSmallestNode(position);

            float distance2 = float.PositiveInfinity;
            int nearestId = -1;

            for (int y = smallestNode.IndexMin.Y; y <= smallestNode.IndexMax.Y; ++y)
            {
                for (int x = smallestNode.IndexMin.X; x <= smallestNode.IndexMax.X; ++x)
                {
                    int id = GetId(new Vector2i(x, y));
                    Vector3f p = GetPos(id);
                    float d2 = position.Distance2(p);
                    // The strict comparison keeps the first of several equally near points, in the
                    // order the loops visit them.
                    if (d2 < distance2)
                    {
                        distance2 = d2;
                        nearestId = id;
                    }
                }
            }

            return nearestId;
        }

        /// <summary>
        /// Converts coordinates from world space to normalized coordinates using the axis aligned boundaries.
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public Vector3f NormalizeCoords(Vector3f position)
        {
            // Maps the bounding box to 0 to 1 in X and Y, while Z is only shifted by the minimum.
            // With a minimum of (2, 4) and a size of (8, 2), the point (6, 5) becomes (0.5, 0.5).
            // A zero size on an axis gives infinity or NaN on that axis.
            Vector3f ret = position - m_boundaryMin;
            ret.X /= m_boundarySize.X;
            ret.Y /= m_boundarySize.Y;
            return ret;
        }

        public Vector3f DenormalizeCoords(Vector3f position)
        {
            // Inverse of NormalizeCoords, so with the bounds above (0.5, 0.5) maps back to (6, 5).
            // The result is built as a new vector, so the argument is left unchanged.
            Vector3f ret = new Vector3f(position.X, position.Y, position.Z);
            ret.X *= m_boundarySize.X;
            ret.Y *= m_boundarySize.Y;
            ret += m_boundaryMin;
            return ret;
        }

        /// <summary>
        /// Loads the geometry from a file.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public bool LoadFromFile(string filename)
        {
            // The dimensions and channel count are reset first. On a false return, m_grid, the
            // bounds and the quadtree keep whatever an earlier load left, while m_dimension and
            // m_channelCount may already hold values from the new header.
            bool success = false;
            m_channelCount = 0;
            m_dimension.X = 0;
            m_dimension.Y = 0;
            m_rectilinear = true;

            // Exceptions from opening the file are not caught here and pass to the caller.
            FileStream f = File.OpenRead(filename);
            BinaryReader b = new BinaryReader(f);

            // The header is the first 40 bytes, read as ASCII and cut at the first NUL. It must
            // split into exactly 7 space-separated tokens, and token 0 is not read.
            byte[] strbuf = b.ReadBytes(40);
            string description = Encoding.ASCII.GetString(strbuf);
            int idx = description.IndexOf('\0');
            if (idx > 0)
                description = description.Substring(0, idx);
            string[] info = description.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (info.Length == 7)
            {
                try
                {
                    // Tokens 1, 2, 4 and 5 give the X and Y point counts, the channel count and
                    // the timestep. A token that is not an integer throws, and the load returns
                    // false.
                    m_dimension.X = int.Parse(info[1]);
                    m_dimension.Y = int.Parse(info[2]);
                    int zdim = int.Parse(info[3]);
                    m_channelCount = int.Parse(info[4]);
                    m_timestep = int.Parse(info[5]);
                    m_dt = 0.0f;
                    // If the last token does not parse as a float, its last two characters are cut
                    // off and it is tried again, until it parses or is one character or shorter. A
                    // failed TryParse leaves m_dt at 0.
                    while (float.TryParse(info[6], out m_dt) == false && info[6].Length > 1)
                        info[6] = info[6].Remove(info[6].Length - 2);
                }
                catch (Exception)
                {
                    b.Close();
                    f.Close();
                    return false;
                }

                int numPoints = m_dimension.X * m_dimension.Y;
                // Each point is three 4-byte floats after the 40-byte header. For 100 x 50 points,
                // the file must hold at least 5000 * 12 + 40 = 60040 bytes; any bytes beyond that
                // are not read here.
                int dataSize = (numPoints * 3 * sizeof(float)) + 40;
                if (f.Length >= dataSize)
                {
                    m_grid = new Vector3f[numPoints];
                    // Reads X, Y and Z per point with BinaryReader's little-endian floats and
                    // stores the points in file order, so the file's order sets the id layout.
                    for (int i = 0; i < numPoints; ++i)
                    {
                        m_grid[i] = new Vector3f();
                        for (int j = 0; j < 3; ++j)
                            m_grid[i][j] = b.ReadSingle();
                    }

                    success = true;
                }

                b.Close();
                f.Close();
            }
            else
            {
                b.Close();
                f.Close();
            }

            if (success == true)
            {
                // Starts from the first and last stored points, then widens using the four edge
                // rows and columns. m_xyFlipped is recomputed only further down, so these lookups
                // use its current value. The bounds are copies, so widening them leaves the grid
                // points as they are.
                m_boundaryMin = GetPos(0) + new Vector3f();
                m_boundaryMax = GetPos(m_dimension.X * m_dimension.Y - 1) + new Vector3f();

                // Each edge point that lies past the corners' box widens the box and marks the
                // grid as not rectilinear. With 3 x 3 points and corners at (0, 0) and (2, 2), a
                // first-row point at (1, -0.1) lowers the minimum Y to -0.1.
                for (int x = 0; x < m_dimension.X; ++x)
                {
                    Vector3f p = GetPos(GetId(new Vector2i(x, 0)));
                    if (p.Y < m_boundaryMin.Y)
                    {
                        m_boundaryMin.Y = p.Y;
                        m_rectilinear = false;
                    }
                    p = GetPos(GetId(new Vector2i(x, m_dimension.Y - 1)));
                    if (p.Y > m_boundaryMax.Y)
                    {
                        m_boundaryMax.Y = p.Y;
                        m_rectilinear = false;
                    }
                }

                for (int y = 0; y < m_dimension.Y; ++y)
                {
                    Vector3f p = GetPos(GetId(new Vector2i(0, y)));
                    if (p.X < m_boundaryMin.X)
                    {
                        m_boundaryMin.X = p.X;
                        m_rectilinear = false;
                    }
                    p = GetPos(GetId(new Vector2i(m_dimension.X - 1, y)));
                    if (p.X > m_boundaryMax.X)
                    {
                        m_boundaryMax.X = p.X;
                        m_rectilinear = false;
                    }
                }

                // The aspect ratio divides both sides by the longer one, so a size of (4, 2) gives
                // (1, 0.5).
                m_boundarySize = m_boundaryMax - m_boundaryMin;
                float max = m_boundarySize.Y;
                if (m_boundarySize.X > m_boundarySize.Y)
                    max = m_boundarySize.X;
                m_aspectRatio = new Vector3f(
                    m_boundarySize.X / max,
                    m_boundarySize.Y / max,
                    0.0f);

                // If the last point of the first stored run lies in the upper half of the Y range,
                // ids advance along Y first. With Y running from 0 to 10, a Y of 9 at that point
                // is above 5, so m_xyFlipped becomes true.
                if (GetPos(m_dimension.X - 1).Y > (m_boundaryMin.Y + m_boundaryMax.Y) * 0.5)
                    m_xyFlipped = true;
                else
                    m_xyFlipped = false;

                // The root spans the whole bounding box and index range (0, 0) to m_dimension
                // minus one on each axis. It has to come after the bounds and m_xyFlipped above,
                // because BuildQuadTree reads positions through GetId.
                m_quadTreeStart = new TreeNode(m_boundaryMin, m_boundaryMax, new Vector2i(0, 0), m_dimension - new Vector2i(1, 1));
                BuildQuadTree(m_quadTreeStart);
            }

            return success;
        }

        /// <summary>
        /// Draws a grid with OpenGL with a fixed coarseness.
        /// </summary>
        public void DrawGridQuads()
        {
            // Draws one line strip for every second j and visits every second i within it; a cell
            // whose far corner c3 would pass the last index ends the strip.
            int coarseness = 2;
            // The translate and scale are applied to the current OpenGL matrix and left in place,
            // so normalized coordinates land in the centred box. For a size of (4, 2), y from 0 to
            // 1 is drawn from 0.25 to 0.75.
            Gl.glTranslatef(Offsets.X, Offsets.Y, 0.0f);
            Gl.glScalef(m_aspectRatio.X, m_aspectRatio.Y, 1.0f);

            Gl.glColor3f(0, 1, 0);
            for (int j = 0; j < m_dimension.Y; j += coarseness)
            {
                Gl.glBegin(Gl.GL_LINE_STRIP);
                for (int i = 0; i < m_dimension.X; i += coarseness)
                {
                    Vector2i c0 = new Vector2i(i, j);
                    Vector2i c1 = c0 + new Vector2i(coarseness, 0);
                    Vector2i c2 = c0 + new Vector2i(0, coarseness);
                    Vector2i c3 = c0 + new Vector2i(coarseness, coarseness);

                    // With m_dimension.X = 7, i takes 0, 2 and 4; at i = 6 the cell would need
                    // index 8, so the strip ends there. A j in the last two rows ends its strip
                    // before any vertex is drawn.
                    if (i >= m_dimension.X - coarseness)
                        break;
                    if (j >= m_dimension.Y - coarseness)
                        break;
                    if (GetId(c3) >= m_grid.Length)
                        break;

                    // Each cell adds c0, the diagonal corner c3, then c2 and c0 again, so the
                    // strip traces one triangle per cell and its next vertex links on to the next
                    // cell's c0.
                    Vector3f v0 = NormalizeCoords(GetPos(c0));
                    Gl.glVertex3f(v0.X, v0.Y, 0);
                    Vector3f v3 = NormalizeCoords(GetPos(c3));
                    Gl.glVertex3f(v3.X, v3.Y, 0);
                    Vector3f v2 = NormalizeCoords(GetPos(c2));
                    Gl.glVertex3f(v2.X, v2.Y, 0);
                    Gl.glVertex3f(v0.X, v0.Y, 0);
                }
                Gl.glEnd();
            }
        }

        /// <summary>
        /// Builds a temporary quadtree to accelerate searching for the nearest grid point.
        /// </summary>
        /// <param name="parent"></param>
        private void BuildQuadTree(TreeNode parent)
        {
            //index spans
            Vector2i parentSpan = parent.IndexMax - parent.IndexMin;

            //if both index spans are bigger than the threshold
            if ((parentSpan.X > m_quadTreePrecision) && (parentSpan.Y > m_quadTreePrecision))
            {
                //the four coordinates by indices for the children nodes
                Vector2i c1 = parent.IndexMin;
                // The children meet at the grid point of index c2, and neighbouring children share
                // the row and the column at c2.
                Vector2i c2 = parent.GetIndexCenter();
                Vector2i c3 = parent.IndexMax;

                // World bounds come from the parent's box corners and the position p2 of the
                // centre point, so on a curved grid the child boxes follow p2 rather than the
                // index split.
                Vector3f p1 = parent.GetBoundaryMin();
                Vector3f p2 = GetPos(c2);
                Vector3f p3 = parent.GetBoundaryMax();

                // Each child holds its own index vectors, which the widening below changes in
                // place.
                TreeNode child0 = new TreeNode(p1, p2, new Vector2i(c1.X, c1.Y), new Vector2i(c2.X, c2.Y));
                // child0 covers low X and low Y, child1 high X and low Y, child2 low X and high Y,
                // and child3 high X and high Y, both by index and by world box. child1 and child2
                // get a Z of 0 in their bounds.
                TreeNode child1 = new TreeNode(new Vector3f(p2.X, p1.Y, 0), new Vector3f(p3.X, p2.Y, 0), new Vector2i(c2.X, c1.Y), new Vector2i(c3.X, c2.Y));
                TreeNode child2 = new TreeNode(new Vector3f(p1.X, p2.Y, 0), new Vector3f(p2.X, p3.Y, 0), new Vector2i(c1.X, c2.Y), new Vector2i(c2.X, c3.Y));
                TreeNode child3 = new TreeNode(p2, p3, new Vector2i(c2.X, c2.Y), new Vector2i(c3.X, c3.Y));

                // On a curved grid, the index halves need not match the world halves. Each child's
                // index range is therefore widened one step per pass, until its edge column or row
                // holds no point on the child's own side of p2, or until it reaches the parent's
                // range.
                if (m_rectilinear == false)
                {
                    bool child1Moved = false;
                    bool child0Moved = false;
                    do
                    {
                        child1Moved = false;
                        child0Moved = false;
                        // Rows c1.Y to c2.Y - 1 are tested for the low-Y pair. If column c2.X
                        // holds a point with X greater than p2.X, child1.IndexMin.X drops to c2.X
                        // - 1, and the next pass tests that column.
                        for (int j = c1.Y; j < c2.Y; ++j)
                        {
                            // Each child moves at most once per pass, guarded by its flag. The
                            // do-while repeats while either child moved, and the parent's range
                            // limits how far each can go.
                            if (child1.IndexMin.X > parent.IndexMin.X && child1Moved == false)
                            {
                                if (GetPos(GetId(new Vector2i(child1.IndexMin.X, j))).X > p2.X)
                                {
                                    child1.IndexMin.X -= 1;
                                    child1Moved = true;
                                }
                            }
                            if (child0.IndexMax.X < parent.IndexMax.X && child0Moved == false)
                            {
                                if (GetPos(GetId(new Vector2i(child0.IndexMax.X, j))).X < p2.X)
                                {
                                    child0Moved = true;
                                    child0.IndexMax.X += 1;
                                }
                            }
                        }
                    }
                    while (child1Moved == true || child0Moved == true);
                    // The same widening for child2 and child3, over rows c2.Y to c3.Y - 1.
                    bool child3Moved = false;
                    bool child2Moved = false;
                    do
                    {
                        child3Moved = false;
                        child2Moved = false;
                        for (int j = c2.Y; j < c3.Y; ++j)
                        {
                            if (child3.IndexMin.X > parent.IndexMin.X && child3Moved == false)
                            {
                                if (GetPos(GetId(new Vector2i(child3.IndexMin.X, j))).X > p2.X)
                                {
                                    child3.IndexMin.X -= 1;
                                    child3Moved = true;
                                }
                            }
                            if (child2.IndexMax.X < parent.IndexMax.X && child2Moved == false)
                            {
                                if (GetPos(GetId(new Vector2i(child2.IndexMax.X, j))).X < p2.X)
                                {
                                    child2Moved = true;
                                    child2.IndexMax.X += 1;
                                }
                            }
                        }
                    }
                    while (child3Moved == true || child2Moved == true);

                    // Next comes Y, over columns c2.X to c3.X - 1. child1's upper edge grows while
                    // it holds a point below p2.Y, and child3's lower edge grows while it holds
                    // one above.
                    child3Moved = false;
                    child1Moved = false;
                    do
                    {
                        child3Moved = false;
                        child1Moved = false;
                        for (int i = c2.X; i < c3.X; ++i)
                        {
                            if (child1.IndexMax.Y < parent.IndexMax.Y && child1Moved == false)
                            {
                                if (GetPos(GetId(new Vector2i(i, child1.IndexMax.Y))).Y < p2.Y)
                                {
                                    child1.IndexMax.Y += 1;
                                    child1Moved = true;
                                }
                            }
                            if (child3.IndexMin.Y > parent.IndexMin.Y && child3Moved == false)
                            {
                                if (GetPos(GetId(new Vector2i(i, child3.IndexMin.Y))).Y > p2.Y)
                                {
                                    child3Moved = true;
                                    child3.IndexMin.Y -= 1;
                                }
                            }
                        }
                    }
                    while (child3Moved == true || child1Moved == true);
                    // The same along Y for child0 and child2, over columns c1.X to c2.X - 1.
                    child2Moved = false;
                    child0Moved = false;
                    do
                    {
                        child2Moved = false;
                        child0Moved = false;
                        for (int i = c1.X; i < c2.X; ++i)
                        {
                            if (child0.IndexMax.Y < parent.IndexMax.Y && child0Moved == false)
                            {
                                if (GetPos(GetId(new Vector2i(i, child0.IndexMax.Y))).Y < p2.Y)
                                {
                                    child0.IndexMax.Y += 1;
                                    child0Moved = true;
                                }
                            }
                            if (child2.IndexMin.Y > parent.IndexMin.Y && child2Moved == false)
                            {
                                if (GetPos(GetId(new Vector2i(i, child2.IndexMin.Y))).Y > p2.Y)
                                {
                                    child2Moved = true;
                                    child2.IndexMin.Y -= 1;
                                }
                            }
                        }
                    }
                    while (child2Moved == true || child0Moved == true);
                }
                // Children are attached before recursion. A child recurses only if one of its
                // index spans is smaller than its parent's, so one widened back to its parent's
                // whole range stays a leaf and the recursion ends. Splitting stops once one index
                // span is at most m_quadTreePrecision.
                parent.SetChildren(child0, child1, child2, child3);

                //build recursively the child nodes
                foreach (TreeNode child in new TreeNode[] { child0, child1, child2, child3 })
                {
                    Vector2i span = child.IndexMax - child.IndexMin;
                    if (span.X < parentSpan.X || span.Y < parentSpan.Y)
                        BuildQuadTree(child);
                }
            }
        }
    }
}
