/*
 * Writes small grids with DataSet.Write, loads them through FlowData or FlowGeometry, and checks
 * the results. It covers grid size and channel count, time-step file names, rejection of short or
 * malformed files, bounds, aspect and offsets, nearest-point lookup against a brute-force scan,
 * bilinear cell weights, and channel interpolation and normalisation. Each test writes its files
 * into a fresh temporary folder, so no test reads another's data.
 */
using System;
using System.IO;
using System.Text;
using FlowVis.Data;
using FlowVis.Math;
using Xunit;

namespace FlowVis.Tests
{
    /// <summary>
    /// Loading a data set, and the geometry and channel rules it rests on.
    /// </summary>
    public class FlowDataTests
    {
        /// <summary>
        /// A grid with unit spacing; channel 1 is the linear field 2 x + 3 y, channel 2 is 7.
        /// </summary>
        private static FlowData Load(int width, int height)
        {
            FlowData data = new FlowData();
            // Each point holds vx, vy, vz and two extras, so channel 3 is 2i + 3j and channel 4 is
            // constant 7.
            Assert.True(data.LoadFromFile(DataSet.Write(width, height, 1.0f, 1.0f, (i, j) => new float[] { 1, 0, 0, 2 * i + 3 * j, 7 })));
            return data;
        }

        /// <summary>
        /// The quadtree lookup finds a point as near to position as a search over every grid point.
        /// </summary>
        private static void AssertNearestMatchesFullSearch(FlowGeometry geometry, Vector3f position)
        {
            float best = float.PositiveInfinity;
            // This scans all Width * Height ids, as a reference for the quadtree's answer.
            for (int id = 0; id < geometry.Width * geometry.Height; id++)
            {
                best = System.Math.Min(best, position.Distance2(geometry.GetPos(id)));
            }
            // Distances are compared rather than ids, so when two points are equally near, either
            // one passes.
            Assert.Equal(best, position.Distance2(geometry.GetPos(geometry.GetNearestId(position))));
        }

        [Fact]
        public void LoadFromFileReadsGridAndChannels()
        {
            // Here channel 3 at (i, j) is 10i + j and channel 4 is -i.
            string name = DataSet.Write(4, 3, 1.0f, 1.0f, (i, j) => new float[] { i, j, 0, 10 * i + j, -i });
            FlowData data = new FlowData();

            Assert.True(data.LoadFromFile(name));
            Assert.Equal(5, data.ChannelCount);
            Assert.Equal(4, data.Geometry.Width);
            Assert.Equal(3, data.Geometry.Height);
            // Point (2, 1) holds 10 * 2 + 1 = 21.
            Assert.Equal(21.0f, data.GetChannel(3).GetNearestValue(new Vector3f(2, 1, 0)));
            // On a width of 4, -i runs down to -3.
            Assert.Equal(-3.0f, data.GetChannel(4).Minimum);
            Assert.Equal(2.0f, data.Geometry.GetPos(new Vector2i(2, 1)).X);

            // A missing file makes LoadFromFile return false rather than throw.
            Assert.False(new FlowData().LoadFromFile(Path.Combine(Path.GetDirectoryName(name), "missing")));
        }

        [Fact]
        public void TimeStepFileIsReadWithGridBesideIt()
        {
            string name = DataSet.Write(4, 3, 1.0f, 1.0f, (i, j) => new float[] { i, j, 0, 10 * i + j, -i });
            File.Move(name + ".dat", name + ".00042.dat");
            FlowData data = new FlowData();

            // The load succeeds although only flow.gri exists and no flow.00042.gri.
            Assert.True(data.LoadFromFile(name + ".00042"));
            Assert.Equal(-3.0f, data.GetChannel(4).Minimum);
        }

        [Fact]
        public void ShortOrMalformedFilesFailToLoad()
        {
            string name = DataSet.Write(4, 3, 1.0f, 1.0f, (i, j) => new float[] { i, j, 0, 0, 0 });
            byte[] dat = File.ReadAllBytes(name + ".dat");
            byte[] gri = File.ReadAllBytes(name + ".gri");
            FlowData data = new FlowData();

            // The data file is one float short.
            File.WriteAllBytes(name + ".dat", new byte[dat.Length - 4]);
            Assert.False(data.LoadFromFile(name));
            // After the failed load, no channels remain.
            Assert.Equal(0, data.ChannelCount);
            File.WriteAllBytes(name + ".dat", dat);

            FlowGeometry geometry = new FlowGeometry();
            // The grid file is one float short of its points.
            File.WriteAllBytes(name + ".gri", new byte[gri.Length - 4]);
            Assert.False(geometry.LoadFromFile(name + ".gri"));
            // The first header lacks the last field, and the second has a height that isn't a
            // number.
            foreach (string header in new[] { "flow 4 3 1 2 0", "flow 4 x 1 2 0 0.5" })
            {
                // Clearing the 40 header bytes keeps the tail of a longer earlier header from
                // lingering.
                Array.Clear(gri, 0, 40);
                Encoding.ASCII.GetBytes(header).CopyTo(gri, 0);
                File.WriteAllBytes(name + ".gri", gri);
                Assert.False(geometry.LoadFromFile(name + ".gri"));
            }
        }

        [Fact]
        public void GeometryBoundsAspectAndOffsets()
        {
            FlowGeometry geometry = Load(5, 3).Geometry;

            // A 5 x 3 unit grid spans 4 by 2.
            Assert.Equal(new[] { 4.0f, 2.0f }, new[] { geometry.BoundarySize.X, geometry.BoundarySize.Y });
            // Each side is divided by the longer one: 4 / 4 = 1 and 2 / 4 = 0.5.
            Assert.Equal(new[] { 1.0f, 0.5f }, new[] { geometry.AspectRatio.X, geometry.AspectRatio.Y });
            // The shorter side is centred: (1 - 0.5) / 2 = 0.25.
            Assert.Equal(new[] { 0.0f, 0.25f }, new[] { geometry.Offsets.X, geometry.Offsets.Y });
            // Id 13 is point (3, 2): 2 * 5 + 3.
            Assert.Equal(new[] { 3, 2 }, new[] { geometry.GetCoordinates(13).X, geometry.GetCoordinates(13).Y });
            // (1, 1.5) becomes 1 / 4 = 0.25 and 1.5 / 2 = 0.75.
            Vector3f normalized = geometry.NormalizeCoords(new Vector3f(1, 1.5f, 0));
            Assert.Equal(new[] { 0.25f, 0.75f }, new[] { normalized.X, normalized.Y });
            Assert.Equal(1.5f, geometry.DenormalizeCoords(normalized).Y);
            // A point exactly on the far corner counts as inside.
            Assert.True(geometry.IsInside(new Vector3f(4, 2, 0)));
            Assert.False(geometry.IsInside(new Vector3f(4.01f, 1, 0)));
        }

        [Fact]
        public void NearestPointThroughQuadtreeMatchesFullSearch()
        {
            // Rows shifted along x by up to 0.3 make the grid curvilinear.
            FlowData data = new FlowData();
            // Row 0 has sin 0 and so is unshifted, which is why GetPos(0).X stays 0.
            Assert.True(data.LoadFromFile(DataSet.Write(23, 17, 1.0f, 1.0f, (i, j) => new float[5], (i, j) => 0.3f * (float)System.Math.Sin(j * 0.5))));
            FlowGeometry geometry = data.Geometry;
            Assert.Equal(0.0f, geometry.GetPos(0).X);
            // The fixed seed makes the 500 sampled positions the same on every run.
            Random random = new Random(3);
            for (int n = 0; n < 500; n++)
            {
                AssertNearestMatchesFullSearch(geometry, new Vector3f((float)random.NextDouble() * 22, (float)random.NextDouble() * 16, 0));
            }
            // The most any row shifts is 0.3, so x = -0.5 lies left of every point, and -1 comes
            // back in place of an id.
            Assert.Equal(-1, geometry.GetNearestId(new Vector3f(-0.5f, 3, 0)));
        }

        [Fact]
        public void EdgeRowsReadTheFieldAndGridCurvedOnBothAxesLoads()
        {
            // On the left column and the bottom row, the nearest point is the cell's low corner.
            FlowChannel linear = Load(5, 4).GetChannel(3);
            // On the x = 0 edge the field is 3y, so y = 1.25 gives 3.75, compared to 4 decimals.
            Assert.Equal(3 * 1.25f, linear.GetInterpolatedValue(new Vector3f(0, 1.25f, 0)), 4);
            // On the y = 0 edge the field is 2x, so x = 2.25 gives 4.5.
            Assert.Equal(2 * 2.25f, linear.GetInterpolatedValue(new Vector3f(2.25f, 0, 0)), 4);

            FlowData data = new FlowData();
            // Spacings of 4/63 and 3/47 make a 64 x 48 grid span 4 by 3, with both axes shifted.
            Assert.True(data.LoadFromFile(DataSet.Write(64, 48, 4.0f / 63, 3.0f / 47, (i, j) => new float[5],
                (i, j) => 0.2f * (float)System.Math.Sin(System.Math.PI * j / 47), (i, j) => 0.15f * (float)System.Math.Sin(System.Math.PI * i / 47))));
            FlowGeometry geometry = data.Geometry;
            Random random = new Random(5);
            for (int n = 0; n < 50; n++)
            {
                AssertNearestMatchesFullSearch(geometry, new Vector3f(0.2f + (float)random.NextDouble() * 3.8f, (float)random.NextDouble() * 3, 0));
            }
        }

        [Fact]
        public void NeighbouredIdsGiveBilinearWeightsInEveryCell()
        {
            FlowGeometry geometry = Load(5, 4).Geometry;
            int tl, tr, bl, br;
            float ctl, ctr, cbl, cbr;

            // The cell from grid point (3, 1), id 8, on the right of a 5 x 4 grid.
            Assert.True(geometry.GetNeighbouredIds(new Vector3f(3.5f, 1.25f, 0), out tl, out tr, out bl, out br, out ctl, out ctr, out cbl, out cbr));
            // Ids run j * 5 + i, so (3, 1) is 8, (4, 1) is 9, and the row above gives 13 and 14.
            Assert.Equal(new[] { 8, 9, 13, 14 }, new[] { tl, tr, bl, br });
            // With fx = 0.5 and fy = 0.25, the first pair gets 0.75 * 0.5 = 0.375 and the second
            // pair gets 0.25 * 0.5 = 0.125.
            Assert.Equal(new[] { 0.375f, 0.375f, 0.125f, 0.125f }, new[] { ctl, ctr, cbl, cbr });

            // x = 5 lies past the last column at 4.
            Assert.False(geometry.GetNeighbouredIds(new Vector3f(5, 1, 0), out tl, out tr, out bl, out br, out ctl, out ctr, out cbl, out cbr));
            Assert.Equal(0.0f, ctl + ctr + cbl + cbr);
        }

        [Fact]
        public void ChannelInterpolatesAndNormalizes()
        {
            FlowData data = Load(4, 6);
            FlowChannel linear = data.GetChannel(3);

            // Bilinear interpolation is exact on a linear field, in the last cells too.
            Assert.Equal(2 * 1.3f + 3 * 0.6f, linear.GetInterpolatedValue(new Vector3f(1.3f, 0.6f, 0)), 4);
            // On a 4 x 6 grid, y = 4.5 falls in the last row of cells.
            Assert.Equal(2 * 2.5f + 3 * 4.5f, linear.GetInterpolatedValue(new Vector3f(2.5f, 4.5f, 0)), 4);
            // The span is 3 by 5, so the normalised point (0.5, 0.5) is (1.5, 2.5).
            Assert.Equal(2 * 1.5f + 3 * 2.5f, linear.GetValueAtNormalizedPosition(new Vector3f(0.5f, 0.5f, 0)), 4);

            // Channel 3 runs from 0 to 2 * 3 + 3 * 5 = 21, so 10.5 maps to 0.5.
            Assert.Equal(0.5f, linear.NormalizeValue(10.5f));
            Assert.Equal(10.5f, linear.DenormalizeValue(0.5f));
            // A constant channel normalises with a range of one.
            Assert.Equal(2.0f, data.GetChannel(4).NormalizeValue(9.0f));

            // 19 values don't match the 4 * 6 = 24 points. Assert.Throws needs exactly the type
            // Exception, not a subclass.
            Assert.Throws<Exception>(() => linear.Data = new float[19]);
        }
    }
}
