using System;
using System.IO;
using System.Text;

namespace FlowVis.Tests
{
    /// <summary>
    /// Writes a data set in the .gri/.dat format: a Width x Height grid with x running fastest,
    /// point (i, j) at (i * spacingX, j * spacingY), with the extra channels that values gives.
    /// </summary>
    public static class DataSet
    {
        /// <summary>
        /// Writes NAME.gri and NAME.dat into a new temporary folder and returns the path without
        /// extension; values gives vx, vy, vz and the extra channels of point (i, j), and shiftX
        /// and shiftY, where given, move point (i, j) along x and y to make the grid curvilinear.
        /// </summary>
        public static string Write(int width, int height, float spacingX, float spacingY, Func<int, int, float[]> values, Func<int, int, float> shiftX = null, Func<int, int, float> shiftY = null)
        {
            string dir = Path.Combine(Path.GetTempPath(), "flowvis-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string name = Path.Combine(dir, "flow");
            using (BinaryWriter gri = new BinaryWriter(File.Create(name + ".gri")))
            using (BinaryWriter dat = new BinaryWriter(File.Create(name + ".dat")))
            {
                byte[] header = new byte[40];
                Encoding.ASCII.GetBytes("flow " + width + " " + height + " 1 " + (values(0, 0).Length - 3) + " 0 0.5").CopyTo(header, 0);
                gri.Write(header);
                for (int j = 0; j < height; j++)
                {
                    for (int i = 0; i < width; i++)
                    {
                        gri.Write(i * spacingX + (shiftX == null ? 0 : shiftX(i, j)));
                        gri.Write(j * spacingY + (shiftY == null ? 0 : shiftY(i, j)));
                        gri.Write(0.0f);
                        foreach (float v in values(i, j))
                        {
                            dat.Write(v);
                        }
                    }
                }
            }
            return name;
        }
    }
}
