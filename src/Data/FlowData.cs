using System;
using System.IO;
using FlowVis.Math;

namespace FlowVis.Data
{
    /// <summary>
    /// Loads and manages flow data from a binary file (*.dat) and its description (*.gri)
    /// </summary>
    public class FlowData
    {
        private FlowGeometry m_geometry;            // values that describe the gridded mesh
        private FlowChannel[] m_channels;           // flow channels
        private TransferFunction m_velocityTf;      // transferfunction for the flow velocity

        public FlowData()
        {
            m_geometry = new FlowGeometry();
        }

        /// <summary>
        /// How many flow channels are loaded?
        /// </summary>
        public int ChannelCount
        {
            get
            {
                if (m_channels != null)
                    return m_channels.Length;

                return 0;
            }
        }

        /// <summary>
        /// Returns a channel with a given index
        /// </summary>
        public FlowChannel GetChannel(int index)
        {
            return m_channels[index];
        }

        public FlowGeometry Geometry
        {
            get { return m_geometry; }
        }

        public TransferFunction VelocityTransfer
        {
            get { return m_velocityTf; }
            set { m_velocityTf = value; }
        }

        public bool HasVelocityTransfer()
        {
            return (m_velocityTf != null);
        }

        /// <summary>
        /// Loads channels and geometry from a file. Takes a filename without file extension as parameter.
        /// </summary>       
        public bool LoadFromFile(string filename)
        {
            bool retVal = false;

            // Try to load a file with .gri extension first
            string filename_gri = filename + ".gri";
            if(!File.Exists(filename_gri))
            {
                // Probably it is a binary file, whose name ends in six more characters (.xxxxx):
                if (filename.Length < 6)
                    return false;
                filename_gri = filename.Substring(0, filename.Length - 6) + ".gri";

                // Still no file?
                if (!File.Exists(filename_gri))
                    return false;
            }
            
            // Geometrie laden
            if (m_geometry.LoadFromFile(filename_gri))
            {
                string filename_dat = filename + ".dat";
                if(!File.Exists(filename_dat))
                {
                    filename_dat = filename + ".dat";
                }

                if(File.Exists(filename_dat))
                {
                    // Anzahl Channels
                    int channelCount = 3 + m_geometry.ChannelCount;
                    int vertexCount = m_geometry.Width * m_geometry.Height;

                    // Stream erstellen
                    FileStream stream = File.OpenRead(filename_dat);
                    BinaryReader reader = new BinaryReader(stream);
                    // A longer file is accepted and the extra bytes are ignored; a shorter one
                    // fails.
                    int fileSize = channelCount * vertexCount * sizeof(float);

                    if (fileSize <= stream.Length)
                    {
                        // Channels lesen
                        float[][] float_data = new float[channelCount][];
                        
                        for (int i = 0; i < channelCount; i++)
                            float_data[i] = new float[vertexCount];

                        
                        for (int i = 0; i < vertexCount; i++)
                        {
                            for (int j = 0; j < channelCount; j++)
                            {
                                // The file is vertex-major (all channels of vertex 0, then vertex
                                // 1); this loop splits it per channel.
                                float_data[j][i] = reader.ReadSingle();
                            }
                        }

                        // FlowChannels erzeugen und Daten zuweisen
                        m_channels = new FlowChannel[channelCount];
                        for (int i = 0; i < channelCount; i++)
                        {
                            try
                            {
                                m_channels[i] = new FlowChannel(m_geometry);
                                m_channels[i].Data = float_data[i];
                            }
                            catch (Exception)
                            {
                                // An early return leaves the reader open and m_channels partly
                                // filled.
                                return false;
                            }
                        }

                        retVal = true;
                    }

                    reader.Close();
                    stream.Close();
                }
            }

            if (!retVal)
            {
                // On failure, channels become an empty array, so ChannelCount reads 0 rather than
                // null.
                m_channels = new FlowChannel[0];
            }

            return retVal;
        }

        /// <summary>
        /// Release resources
        /// </summary>
        public void Release()
        {
            m_channels = null;
        }
    }
}
