using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using FlowVis.Data;
using FlowVis.Math;
using Tao.OpenGl;

namespace FlowVis.Streamlines
{
    /// <summary>
    /// Responsible for generating and managing the streamlines.
    /// </summary>
    public class StreamlineManager : IEnumerable
    {
        /// <summary>
        /// Streamlines in creation order. Cleared on each evenly-spaced run and by
        /// ClearStreamlines; never emptied by AddStreamline.
        /// </summary>
        private LinkedList<Streamline> m_lines;
        private FlowData               m_flowData;

        /// <summary>
        /// Integration step length in aspect-ratio-scaled units, so a step covers the same distance
        /// on both axes. Defaults to 0.5 until SetStepsize is called.
        /// </summary>
        private float m_dt;
        /// <summary>
        /// Separation distance used as grid cell size and as minimum seed distance. Only set by
        /// GenerateEvenlySpacedStreamlines.
        /// </summary>
        private float m_dsep;
        /// <summary>
        /// Absolute test distance, stored as m_dsep times the fraction passed in. With dSep 0.02
        /// and fraction 0.5 it is 0.01.
        /// </summary>
        private float m_dtest;        
        private bool  m_rungeKutta;

        // Only used for the generation of evenly-spaced streamlines
        private LinkedList<Point>[,] m_cartesianGrid; // cartesian grid
        private Queue<Point>         m_samplepointQueue;  // Queue of all sample points            
        /// <summary>
        /// Points of this line lying behind the new sample point are skipped in IsValidPoint, so a
        /// line is not stopped by its own previous points.
        /// </summary>
        private Streamline m_ignoreStreamline; // streamline currently being generated; its own points are only checked ahead of a new samplepoint

        public StreamlineManager(FlowData data)
        {
            m_flowData = data;
            m_lines = new LinkedList<Streamline>();
            m_dt = 0.5f;
            m_rungeKutta = false;
        }

        /// <summary>
        /// Set the step size for the line integration
        /// </summary>
        /// <param name="dt">step size</param>
        public void SetStepsize(float dt)
        {
            m_dt = dt;
        }

        /// <summary>
        /// Removes all streamlines.
        /// </summary>
        public void ClearStreamlines()
        {
            m_lines.Clear();
        }

        /// <summary>
        /// Determines the gridcell of a point in the grid
        /// </summary>
        private Vector2i GetGridPos(Point p)
        {
            return GetGridPos(p.Position);
        }

        /// <summary>
        /// Determines the gridcell of a given position in the grid.
        /// </summary>
        private Vector2i GetGridPos(Vector3f scaledNormalizedPosition)
        {
            // Positions are in the same scaled units as m_dsep, so the cell index is position /
            // m_dsep. With m_dsep 0.1, X 0.35 falls in cell 3.
            Vector2i gridpos = new Vector2i((int)(scaledNormalizedPosition.X / m_dsep), (int)(scaledNormalizedPosition.Y / m_dsep));

            // Clamp the values
            if(gridpos.X < 0) gridpos.X = 0;
            // Clamping keeps positions just outside the data range (for example X equal to
            // AspectRatio.X) inside the grid instead of throwing an index exception.
            if(gridpos.X >= m_cartesianGrid.GetLength(0)) gridpos.X = m_cartesianGrid.GetLength(0) - 1;
            if(gridpos.Y < 0) gridpos.Y = 0;
            if(gridpos.Y >= m_cartesianGrid.GetLength(1)) gridpos.Y = m_cartesianGrid.GetLength(1) - 1;

            return gridpos;
        }

        /// <summary>
        /// Adds a new streamline with a given seedpoint. Does not generate evenly-spaced streamlines (only for the automatic generation)
        /// </summary>
        public void AddStreamline(Vector3f seedpoint)
        {
            AddStreamline(seedpoint, false);
        }

        /// <summary>
        /// With evenlySpaced the grid, queue and m_dsep must already be set up by
        /// GenerateEvenlySpacedStreamlines; otherwise they are null or zero.
        /// </summary>
        private void AddStreamline(Vector3f seedpoint, bool evenlySpaced)
        {
            Streamline line = new Streamline();
            Point start = new Point();
            
            start.Position = new Vector3f(seedpoint.X, seedpoint.Y, 0.0f);
            bool seedOutside;
            // The seed's bounds flag is ignored. An out-of-range seed gets a zero direction and
            // the forward pass stops at once.
            start.Direction = GetDirForPos(start.Position, out seedOutside);
            line.AddPoint(start, false);            

            Vector2i gridpos = new Vector2i();

            if (evenlySpaced)
            {
                // A seed too close to existing sample points is dropped without adding a line. It
                // is also tested against itself, which is not yet in the grid.
                if (!IsValidSamplePoint(start, false, out gridpos))
                    return;

                m_samplepointQueue.Enqueue(start);
                m_cartesianGrid[gridpos.X, gridpos.Y].AddLast(start);
                // The seed is registered before tracing, so both directions of the new line treat
                // it as their own point.
                m_ignoreStreamline = line;
            }

            // Forward first, then backward; both start from the same seed, and AddPoint with
            // reverse prepends, so the point order runs from the backward end to the
            // forward end.
            AddStreamlineDirection(line, start, false, evenlySpaced);
            AddStreamlineDirection(line, start, true, evenlySpaced);

            m_lines.AddLast(line);
        }

        /// <summary>
        /// Generates one direction of the streamline
        /// </summary>
        private void AddStreamlineDirection(Streamline streamline, Point point, bool reverse, bool evenlySpaced)
        {
            bool stop = false;
            // Each direction is capped at 300 steps, so a line has at most 601 points. This also
            // ends loops in closed orbits.
            for(int i = 0; i < 300 && !stop; ++i)
            {
                Point last = point;
                if (!m_rungeKutta) point = NextStep(point, reverse, false, out stop);
                else point = NextStep(point, reverse, true, out stop);

                // At zero velocity NextStep hands back the same point, which the line already holds.
                if (point == last)
                    return;
               
                if(evenlySpaced)
                {
                    Vector2i gridpos = new Vector2i();
                    // A sample point that comes too close to another line ends this direction, and
                    // the point is neither stored nor added.
                    if (!IsValidSamplePoint(point, reverse, out gridpos))
                        return;

                    m_cartesianGrid[gridpos.X, gridpos.Y].AddLast(point);
                    m_samplepointQueue.Enqueue(point);
                }

                streamline.AddPoint(point, reverse);
            }                
        }

        /// <summary>
        /// Generates the next property-values for a point on a streamline in one direction.
        /// </summary>
        private Point NextStep(Point point, bool reverse, bool rungeKutta, out bool stop)
        {
            // Initialize variables
            stop = false;
            Vector3f dir = new Vector3f();
            Vector3f inter_dir = new Vector3f();

            // Compute the intermediate direction vector (for runge-kutta)
            if(rungeKutta)
            {
                // Runge-Kutta (Heun) first takes an Euler step, then averages the direction at the
                // start with the direction at the Euler end.
                Point euler = NextStep(point, reverse, false, out stop);

                if (stop)
                    return euler;

                if(reverse)
                {
                    bool next_stop;
                    // In reverse, stored directions belong to the forward pass, so both directions
                    // are sampled again from the field.
                    Vector3f euler_dir = GetDirForPos(point.Position, out stop);
                    Vector3f next_euler_dir = GetDirForPos(euler.Position, out next_stop);

                    if(stop || next_stop)
                    {
                        return euler;
                    }

                    euler_dir.Normalize();
                    next_euler_dir.Normalize();

                    inter_dir = 0.5f * (euler_dir + next_euler_dir);
                }
                else
                {
                    if (!euler.Direction.IsNormalized())
                        euler.Direction.Normalize();

                    if (!point.Direction.IsNormalized())
                        point.Direction.Normalize();   
                    
                    inter_dir = 0.5f * (point.Direction + euler.Direction);
                }
            }
            else
            {
                // Compute direction vector of the next point.
                if (reverse) inter_dir = GetDirForPos(point.Position, out stop);
                else inter_dir = point.Direction;

                // A zero vector is left unnormalized so that the zero check below can stop the
                // line.
                if (!inter_dir.IsNormalized())
                    inter_dir.Normalize();
            }

            // If the direction (=velocity) is zero we still have to finish the streamline
            if (inter_dir.Norm2() == 0.0f)
            {
                stop = true;
                return point;
            }

            // Actual step:
            dir = m_dt * inter_dir;
            Point new_point = new Point();
            
            if(reverse)
            {
                 // Reverse steps move against the field. Storing inter_dir avoids a second field
                 // lookup.
                 new_point.Position = point.Position - dir;
                 new_point.Direction = inter_dir; // store direction vector
            }
            else
            {
                new_point.Position = point.Position + dir;
                // Forward points carry the field direction at their new position for the next
                // step; stop is set when it leaves [0,1] in normalized space.
                new_point.Direction = GetDirForPos(new_point.Position, out stop);
            }

            return new_point;
        }

        /// <summary>
        /// Compute thickness-coefficents (for evenly-spaced streamlines)
        /// </summary>
        private void ComputeThicknessCoefs()
        {
            // Iterate over every streamline and points
            foreach (Streamline s in m_lines)
            {
                foreach(Point p in s)
                {
                    Vector3f position = p.Position;
                    
                    // Determine the grid-cell
                    Vector2i grid_pos = GetGridPos(position);

                    // Initialize
                    int min_x = grid_pos.X - 1;
                    int min_y = grid_pos.Y - 1;
                    int max_x = grid_pos.X + 1; 
                    int max_y = grid_pos.Y + 1;

                    if(min_x < 0)                         min_x = 0;
                    if(min_y < 0)                         min_y = 0;
                    if(max_x >= m_cartesianGrid.GetLength(0)) max_x = m_cartesianGrid.GetLength(0) - 1;
                    if(max_y >= m_cartesianGrid.GetLength(1)) max_y = m_cartesianGrid.GetLength(1) - 1;
                    
                    // Neighbours farther than m_dsep, or in cells beyond the 3x3 block, leave the
                    // line at full thickness.
                    float min_distance = m_dsep;
                    
                    // Iterate over the neighbour cells
                    for(int x = min_x; x <= max_x; ++x)
                    {
                        for(int y = min_y; y <= max_y; ++y)
                        {
                            foreach(Point other_point in m_cartesianGrid[x, y])
                            {
                                // Dont neighbours with points on the same streamline!
                                if (s.Contains(other_point))
                                    continue;

                                Vector3f other_position = other_point.Position;
                                float distance = other_position.Distance(position);
                                if (distance < min_distance)
                                    min_distance = distance;
                            }
                        }
                    }
                    
                    // Store the thickness in the point.
                    if(min_distance < m_dsep)
                    {
                        // Thickness maps distance linearly from m_dtest (0) to m_dsep (1). With
                        // dsep 0.02, dtest 0.01 and distance 0.015 it is 0.5. The 0.1 floor keeps
                        // very close lines visible.
                        p.Thickness = (min_distance - m_dtest) / (m_dsep - m_dtest);

                        if (p.Thickness < 0.1f) p.Thickness = 0.1f;
                    }
                    else
                    {
                        p.Thickness = 1.0f;
                    }
                }
            }          
        }

        /// <summary>
        /// Return direction vector for given position
        /// </summary>
        private Vector3f GetDirForPos(Vector3f pos, out bool stop)
        {                        
            // Positions are scaled by the aspect ratio; dividing maps them back to [0,1] for
            // channel lookup.
            Vector3f aspect_ratio = m_flowData.Geometry.AspectRatio;
            Vector3f normalized_pos = new Vector3f(pos.X / aspect_ratio.X, pos.Y / aspect_ratio.Y, 0.0f);

            Vector3f dir = new Vector3f();
            stop = true;
            
            // Outside the unit square, stop is true and the direction is zero.
            if(normalized_pos.X >= 0.0f && normalized_pos.X <= 1.0f &&
               normalized_pos.Y >= 0.0f && normalized_pos.Y <= 1.0f)
            {
                // Not out of bounds
                dir.X = m_flowData.GetChannel(0).GetValueAtNormalizedPosition(normalized_pos);
                dir.Y = m_flowData.GetChannel(1).GetValueAtNormalizedPosition(normalized_pos);
                
                stop = false;
                
                return dir;
            }

            return dir;               
        }

        /// <summary>
        /// Iterator for the streamlines
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return m_lines.GetEnumerator();
        }

        public void EnableRungeKutta(bool enable)
        {
            m_rungeKutta = enable;
        }        

        /// <summary>
        /// Is the seedpoint more or equal to m_dsep away from already generated samplepoints?
        /// </summary>
        private bool IsValidSeedPosition(Vector3f position)
        {
            Vector2i gridPos = new Vector2i();
            Point p = new Point();
            p.Position = position;

            return IsValidPoint(p, false, false, out gridPos);
        }

        /// <summary>
        /// Is the samplepoint more or equal to m_dtest away from already generated samplepoints?
        /// </summary>
        private bool IsValidSamplePoint(Point point, bool reverse, out Vector2i gridPos)
        {
            return IsValidPoint(point, true, reverse, out gridPos);
        }        

        /// <summary>
        /// Is a seedpoint more or equal to m_dsep away from already generated samplepoints?
        /// </summary>
        private bool IsValidSeedPoint(Point point)
        {
            Vector2i gridPos = new Vector2i();
            return IsValidPoint(point, false, true, out gridPos);         
        }

        /// <summary>
        /// Is a seedpoint / samplepoint inside its distance to another point in its gridcell as well as surrounding grid cells?
        /// </summary>
        private bool IsValidPoint(Point point, bool isSamplePoint, bool reverse, out Vector2i gridPos)
        {
            // First, determine minimal distance
            float minDist = m_dtest;
            if (!isSamplePoint)
                minDist = m_dsep;

            // Determine range of gridposition to check
            Vector3f pos = point.Position;            
            gridPos = GetGridPos(pos);
            int min_x = gridPos.X - 1;
            int min_y = gridPos.Y - 1;
            int max_x = gridPos.X + 1;
            int max_y = gridPos.Y + 1;

            if (min_x < 0)                               min_x = 0;
            if (min_y < 0)                               min_y = 0;
            if (max_x >= m_cartesianGrid.GetLength(0))   max_x = m_cartesianGrid.GetLength(0) - 1;
            if (max_y >= m_cartesianGrid.GetLength(1))   max_y = m_cartesianGrid.GetLength(1) - 1;

            // Iterate over surrounding cells
            for (int i = min_x; i <= max_x; ++i)
            {
                for (int j = min_y; j <= max_y; ++j)
                {
                    foreach (Point check_point in m_cartesianGrid[i, j])
                    {
                        // Filter: Only use points inside minDist

                        Vector3f test_point = check_point.Position;
                        // The cutoff is strict, so a point exactly minDist away is accepted.
                        if (test_point.Distance(pos) < minDist)
                        {
                            // Filter: Ignore points on the same streamline that lie behind the samplepoint
                            if (isSamplePoint && m_ignoreStreamline.Contains(check_point)) 
                            {
                                Vector3f check_dir = test_point - pos;
                                check_dir.Normalize();

                                // In reverse the line moves opposite to the stored direction, so
                                // the test vector is flipped to measure "ahead" in travel
                                // direction.
                                if (reverse) check_dir = -check_dir;

                                Vector3f point_dir = point.Direction;
                                point_dir.Normalize();

                                // Own-line points with a non-positive dot product lie behind or
                                // level with the point and are ignored. Ahead ones reject it,
                                // which stops loops onto itself.
                                if (!(check_dir.Dot(point_dir) > 0.0f))
                                    continue;
                                else
                                    return false;                                   
                            }
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Evenly-spaced streamlines
        /// </summary>
        public void GenerateEvenlySpacedStreamlines(float dSep, float dTest)
        {   
            // Initialize variables
            m_lines.Clear();

            m_dsep = dSep;
            m_dtest = dSep * dTest;

            m_samplepointQueue = new Queue<Point>();

            Vector3f aspect_ratio = m_flowData.Geometry.AspectRatio;

            // Create grid-cells             
            int grid_size_x = (int)(aspect_ratio.X / m_dsep) + 1;
            int grid_size_y = (int)(aspect_ratio.Y / m_dsep) + 1;

            m_cartesianGrid = new LinkedList<Point>[grid_size_x, grid_size_y];
            
            for (int y = 0; y < grid_size_y; ++y)
            {
                for (int x = 0; x < grid_size_x; ++x)
                {
                    m_cartesianGrid[x, y] = new LinkedList<Point>();
                }
            }

            // Generate an initial seedpoint (center of the data)
            Vector3f seedpoint = new Vector3f(0.5f, 0.5f, 0.0f) * aspect_ratio;            
            // If the centre seed is rejected or traced, every later line grows only from the queue
            // seeded here.
            AddStreamline(seedpoint, true);

            // Process next samples from the queue while there are samplepoints in it
            if(m_samplepointQueue.Count > 0)
            {
                // The first sample is paired with itself, so its seed offset uses only its own
                // direction.
                Point lastP = m_samplepointQueue.Peek();
                while(m_samplepointQueue.Count > 0)
                {
                    Point p = m_samplepointQueue.Dequeue();

                    if (!p.Direction.IsNormalized())
                        p.Direction.Normalize();

                    // Generate two seedpoints for each samplepoint
                    GenerateNewSeedpoint(p, lastP);
                    lastP = p;
                }
            }

            // Compute thickness coefs
            ComputeThicknessCoefs();
        }

        /// <summary>
        /// Generate seedpoints perpendicular to a given samplepoint using the direction vector.
        /// </summary>        
        private void GenerateNewSeedpoint(Point p, Point lastP)
        {
            // The perpendicular of the summed direction of two consecutive samples smooths the
            // offset between them; an opposite pair sums to zero and normalizing it is left to
            // Vector3f.
            Vector3f newDir = new Vector3f(-(lastP.Direction.Y + p.Direction.Y), lastP.Direction.X + p.Direction.X, 0.0f);
            newDir.Normalize();            
            newDir = newDir * m_dsep;

            Vector3f[] newPositions = new Vector3f[2];         
            newPositions[0] = p.Position + newDir;
            newPositions[1] = p.Position - newDir;
            
            // Generate streamlines in both directions
            Vector3f aspect_ratio = m_flowData.Geometry.AspectRatio;
            foreach (Vector3f v in newPositions)
            {
                // Positions are scaled by the aspect ratio, so the field spans 0 to aspect_ratio.
                if (v.X >= 0.0f && v.Y >= 0.0f && v.X <= aspect_ratio.X && v.Y <= aspect_ratio.Y && IsValidSeedPosition(v))
                {
                    AddStreamline(v, true);                    
                }
            }
        }
    }
}
