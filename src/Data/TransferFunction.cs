/*
 * Holds a color transfer function as sorted control nodes, each an RGB Vector3f keyed by an
 * integer slot from 0 to 1023, and maps positions in 0..1 to colors. Coordinate-based methods turn
 * a float position into a key by multiplying by the grid resolution and clamping, then find nodes
 * either exactly or by a widening search around that key. Every change to the node set clears a
 * flag. The next lookup that misses a node then rebuilds a 1024-entry table by linear
 * interpolation between neighboring nodes, or a black-to-white ramp when there are no nodes.
 */
using System;
using System.Collections.Generic;

using FlowVis.Math;

namespace FlowVis.Data
{
    public class TransferFunction
    {
        /// <summary>
        /// Number of grid slots: node keys and interpolated table indices run from 0 to RESOLUTION
        /// - 1, and a position p maps to key (int)(p * RESOLUTION).
        /// </summary>
        static int RESOLUTION = 1024;

        /// <summary>
        /// Nodes sorted by ascending key, so the index order used by GetColorByIndex and
        /// GetCoordByIndex is left-to-right order along the grid, with at most one node per key.
        /// </summary>
        SortedList<int, Vector3f> m_nodes;

        /// <summary>
        /// False whenever m_nodes has changed since m_interpolatedData was last built; it starts
        /// false so that the first lookup builds the table.
        /// </summary>
        bool m_interpolatedDataUpdated;
        Vector3f[] m_interpolatedData;

        public TransferFunction()
        {
            m_nodes = new SortedList<int, Vector3f>();
            m_interpolatedDataUpdated = false;
        }

        public int IndexCount
        {
            get
            {
                return m_nodes.Count;
            }
        }

        public Vector3f[] InterpolatedData
        {
            get
            {
                // The table is rebuilt lazily into a new array, so an array returned earlier is
                // not updated by later edits.
                if(!m_interpolatedDataUpdated)
                {
                    InterpolateData();
                }
                return m_interpolatedData; 
            }
        }

        /// <summary>
        /// Positions outside 0..1 give a default-constructed Vector3f instead of throwing.
        /// </summary>
        public Vector3f GetColorByCoord(float position)
        {
            if (position < 0.0f || position > 1.0f)
            {
                return new Vector3f();
            }

            // Truncates: 0.5 gives key 512, and 1.0 gives 1024, which the next check clamps to
            // 1023.
            int key = (int)(position * RESOLUTION);

            if (key >= RESOLUTION)
            {
                key = RESOLUTION - 1;
            }

            return GetColorByKey(key);
        }

        /// <summary>
        /// The index counts nodes in key order, not grid slots; an out-of-range index gives a
        /// default-constructed Vector3f.
        /// </summary>
        public Vector3f GetColorByIndex(int index)
        {
            if (index < 0 || index >= m_nodes.Count)
            {
                return new Vector3f();
            }
            return m_nodes.Values[index];
        }

        

        /// <summary>
        /// Accepts 0..RESOLUTION inclusive and folds RESOLUTION onto the last slot; any other key
        /// gives a default-constructed Vector3f.
        /// </summary>
        public Vector3f GetColorByKey(int key)
        {
            if (key < 0 || key > RESOLUTION)
            {
                return new Vector3f();
            }

            if (key == RESOLUTION)
            {
                key = RESOLUTION - 1;
            }

            Vector3f actualColor;

            // A node sitting exactly on the key returns its stored color without touching the
            // table; otherwise the table is rebuilt if stale and then read.
            if (!m_nodes.TryGetValue(key, out actualColor))
            {
                if (!m_interpolatedDataUpdated)
                {
                    InterpolateData();
                }
                actualColor = m_interpolatedData[key];
            }
            
            return actualColor;
        }

        /// <summary>
        /// There is no bounds check here, so index must lie in 0..IndexCount-1; key 256 gives 0.25.
        /// </summary>
        public float GetCoordByIndex(int index)
        {
            return (float)m_nodes.Keys[index] / RESOLUTION;
        }

        public int GetKeyByIndex(int index)
        {
            return m_nodes.Keys[index];
        }

        /// <summary>
        /// Simple linear interpolation between the nodes.
        /// </summary>
        void InterpolateData()
        {
            // Each segment between consecutive nodes is filled from the previous node's color to
            // the current one's, with both ends included.
            m_interpolatedData = new Vector3f[RESOLUTION];

            if (m_nodes.Count > 0)
            {
                // Starting from the first node with lastIndex 0 makes the first pass fill slots 0
                // through the first node's key with that node's color, because both ends of the
                // blend are the same.
                Vector3f lastNode = m_nodes.Values[0];
                int lastIndex = 0;

                IEnumerator<KeyValuePair<int, Vector3f>> nodes = m_nodes.GetEnumerator();

                Vector3f nodeColor;
                int nodeKey;

                while (nodes.MoveNext())
                {
                    nodeKey = nodes.Current.Key;
                    nodeColor = nodes.Current.Value;
                    // Example with black at key 0 and white at key 4: the first pass has numVals 0
                    // and writes only slot 0, using factor 0. The second pass has interval 0.25
                    // and writes white weights 0, 0.25, 0.5, 0.75 and 1 into slots 0 to 4.
                    int numVals = nodeKey - lastIndex;
                    float factor = 0.0f;
                    float interval = 1.0f / numVals;
                    for (int i = lastIndex; i <= nodeKey; i++)
                    {
                        m_interpolatedData[i] = nodeColor * factor + lastNode * (1 - factor);
                        factor += interval;
                    }

                    lastIndex = nodeKey;
                    lastNode = nodeColor;
                }

                // Slots after the last node repeat its color, so the function is flat beyond the
                // outermost nodes on both sides.
                for (int i = lastIndex; i < RESOLUTION; i++)
                {
                    m_interpolatedData[i] = lastNode;
                }
            }
            else
            {
                // With no nodes, slot i holds a gray of about i/1024 in all channels, from black
                // at slot 0 to just under white at 1023; slot 512 is 0.5.
                Vector3f firstColor = new Vector3f(0, 0, 0);
                Vector3f direction = new Vector3f(1, 1, 1);

                float factor = 0.0f;
                float interval = 1.0f / RESOLUTION;

                for (int i = 0; i < RESOLUTION; i++)
                {
                    m_interpolatedData[i] = firstColor + factor * direction;
                    factor += interval;
                }
            }
            m_interpolatedDataUpdated = true;
        }

        /// <summary>
        /// Truncates like GetColorByCoord and clamps into 0..1023, so out-of-range positions land
        /// on the end slots. If a node already holds that key, nothing happens and its color is
        /// kept.
        /// </summary>
        public void AddNodeByCoord(float position, Vector3f color)
        {
            int key = (int)(position * RESOLUTION);
            if (key >= RESOLUTION)
            {
                key = RESOLUTION - 1;
            }
            if (key < 0)
            {
                key = 0;
            }
            if (!m_nodes.ContainsKey(key))
            {
                m_nodes.Add(key, color);
                m_interpolatedDataUpdated = false;
            }
        }

        /// <summary>
        /// Removes only the node that GetKeyByCoord finds nearest within range; if none is found,
        /// nothing changes.
        /// </summary>
        public void RemoveNodeByCoord(float position, float range)
        {
            int actualKey = GetKeyByCoord(position, range);
            if (actualKey != -1)
            {
                m_nodes.Remove(actualKey);
                m_interpolatedDataUpdated = false;
            }
        }

        /// <summary>
        /// Checks every key from (position - range) to (position + range), truncated and clamped to
        /// the grid, and treats a negative range as its absolute value. For example, position 0.5
        /// with range 4/300 scans keys 498 to 525.
        /// </summary>
        public bool ContainsNodeByCoord(float position, float range)
        {
            if (range < 0.0f)
            {
                range = -range;
            }

            int key1 = (int)((position - range) * RESOLUTION);
            if (key1 < 0)
            {
                key1 = 0;
            }
            int key2 = (int)((position + range) * RESOLUTION);
            if (key2 >= RESOLUTION)
            {
                key2 = RESOLUTION - 1;
            }

            for (int i = key1; i <= key2; i++)
            {
                if (m_nodes.ContainsKey(i))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Searches outward from the truncated, unclamped position, one key per step on both sides,
        /// and returns -1 if no node is reached. A side stops moving at the grid edge while the
        /// other keeps going.
        /// </summary>
        public int GetKeyByCoord(float position, float range)
        {
            int key1 = (int)(position * RESOLUTION);
            int key2 = key1;
            
            int keyRange = (int)(range * RESOLUTION);
            int curRange = 0;

            // The loop can run keyRange + 1 times, so the reach is one key wider than range.
            // Position 0.5 with range 4/300 gives keyRange 13 and probes out to keys 498 and 526.
            while (!m_nodes.ContainsKey(key1) &&
                   !m_nodes.ContainsKey(key2) && 
                   curRange <= keyRange)
            {
                curRange++;
                if (key1 > 0)
                {
                    key1--;
                }
                if (key2 < RESOLUTION - 1)
                {
                    key2++;
                }
            }

            // When nodes sit at equal distance on both sides, the lower key wins.
            if (m_nodes.ContainsKey(key1))
            {
                return key1;
            }
            if (m_nodes.ContainsKey(key2))
            {
                return key2;
            }

            return -1;
        }

        /// <summary>
        /// The cached table is marked stale even when no node was found.
        /// </summary>
        public void ChangeNodeColorByCoord(float position, float range, Vector3f color)
        {
            int key = GetKeyByCoord(position, range);
            if (key != -1)
            {
                m_nodes[key] = color;
            }
            m_interpolatedDataUpdated = false;
        }

        /// <summary>
        /// Shifts the node nearest oldPosition by translation, rounded to whole keys and clamped to
        /// the grid; a translation of 0.01 moves it 10 keys.
        /// </summary>
        public void MoveNodeByCoord(float oldPosition, float range, float translation)
        {
            int actualKey = GetKeyByCoord(oldPosition, range);
            if (actualKey != -1)
            {
                // As in MoveNodeByKeyToNewCoord, a taken target leaves the node where it is.
                int newKey = actualKey + (int) System.Math.Round(translation * RESOLUTION);
                if (newKey >= RESOLUTION)
                {
                    newKey = RESOLUTION - 1;
                }
                if (newKey < 0)
                {
                    newKey = 0;
                }
                if (!m_nodes.ContainsKey(newKey))
                {
                    Vector3f color = m_nodes[actualKey];
                    m_nodes.Remove(actualKey);
                    m_nodes.Add(newKey, color);
                    m_interpolatedDataUpdated = false;
                }
            }
        }

        /// <summary>
        /// Returns true whenever a node is found near oldPosition, since MoveNodeByKeyToNewCoord
        /// never returns -1; a taken target still counts as success even though the node stays put.
        /// </summary>
        public bool MoveNodeToNewCoord(float oldPosition, float range, float newPosition)
        {
            bool success = false;
            int actualKey = GetKeyByCoord(oldPosition, range);
            if (actualKey != -1)
            {
                int newKey = MoveNodeByKeyToNewCoord(actualKey, newPosition);
                if (newKey != -1)
                {
                    success = true;
                }
            }
            return success;
        }

        /// <summary>
        /// oldkey must be an existing node key. Rounds rather than truncates, so 0.4999 maps to 512
        /// here but to 511 in AddNodeByCoord. Returns the clamped new key after a move, or oldkey
        /// when the target is occupied, including when it equals oldkey.
        /// </summary>
        public int MoveNodeByKeyToNewCoord(int oldkey, float newPosition)
        {
            int newKey = (int)System.Math.Round(newPosition * RESOLUTION);
            if (newKey >= RESOLUTION)
            {
                newKey = RESOLUTION - 1;
            }
            if (newKey < 0)
            {
                newKey = 0;
            }
            if (!m_nodes.ContainsKey(newKey))
            {
                Vector3f color = m_nodes[oldkey];
                m_nodes.Remove(oldkey);
                m_nodes.Add(newKey, color);
                m_interpolatedDataUpdated = false;
            }
            else
            {
                newKey = oldkey;
            }
            return newKey;
        }
    }
}
