using System.Collections.Generic;
using System.Linq;
using FlowVis.Data;
using FlowVis.Math;
using FlowVis.Streamlines;
using Xunit;

namespace FlowVis.Tests
{
    /// <summary>
    /// Tracing streamlines: the integrators, seeds outside the field and evenly spaced seeding.
    /// </summary>
    public class StreamlineTests
    {
        /// <summary>
        /// A 21 x 21 grid over the unit square with the flow given by point (x, y).
        /// </summary>
        private static StreamlineManager Manager(System.Func<float, float, float[]> flow)
        {
            FlowData data = new FlowData();
            Assert.True(data.LoadFromFile(DataSet.Write(21, 21, 0.05f, 0.05f, (i, j) => flow(i * 0.05f, j * 0.05f))));
            return new StreamlineManager(data);
        }

        private static List<Point> Points(Streamline line)
        {
            return line.Cast<Point>().ToList();
        }

        /// <summary>
        /// The largest distance from the circle of radius 0.2 around the centre that a line traced
        /// from (0.5, 0.3) through a rotation reaches.
        /// </summary>
        private static float RadiusDrift(bool rungeKutta)
        {
            StreamlineManager manager = Manager((x, y) => new float[] { -(y - 0.5f), x - 0.5f, 0, 0, 0 });
            manager.SetStepsize(0.02f);
            manager.EnableRungeKutta(rungeKutta);
            manager.AddStreamline(new Vector3f(0.5f, 0.3f, 0));
            List<Point> points = Points(manager.Cast<Streamline>().Single());
            Assert.Equal(601, points.Count);
            return points.Max(p => System.Math.Abs(p.Position.Distance(new Vector3f(0.5f, 0.5f, 0)) - 0.2f));
        }

        [Fact]
        public void RungeKuttaFollowsCircleCloserThanEuler()
        {
            float euler = RadiusDrift(false);
            float rungeKutta = RadiusDrift(true);
            Assert.True(euler > 0.05f, "Euler " + euler);
            Assert.True(rungeKutta < euler / 5, "Runge-Kutta " + rungeKutta);
        }

        [Fact]
        public void SeedOutsideFieldTracesNothing()
        {
            StreamlineManager manager = Manager((x, y) => new float[] { 1, 0, 0, 0, 0 });
            manager.AddStreamline(new Vector3f(1.2f, 0.5f, 0));
            Assert.All(Points(manager.Cast<Streamline>().Single()), p => Assert.Equal(1.2f, p.Position.X));
        }

        [Fact]
        public void EvenlySpacedSeedsStayInsideFieldThatIsNotSquare()
        {
            // A 1 x 0.5 field with the flow along x: every line lies at the height of its seed.
            FlowData data = new FlowData();
            Assert.True(data.LoadFromFile(DataSet.Write(21, 11, 0.05f, 0.05f, (i, j) => new float[] { 1, 0, 0 })));
            StreamlineManager manager = new StreamlineManager(data);
            manager.SetStepsize(0.01f);
            manager.GenerateEvenlySpacedStreamlines(0.125f, 0.5f);
            Assert.All(manager.Cast<Streamline>(), l => Assert.InRange(l.GetFirstPoint().Position.Y, 0.0f, 0.5f));
        }

        [Fact]
        public void EvenlySpacedLinesKeepDtestApartAndTaper()
        {
            // The flow converges on y = 0.5 going right, so lines must stop where they close in.
            StreamlineManager manager = Manager((x, y) => new float[] { 1, -3 * (y - 0.5f), 0, 0, 0 });
            manager.SetStepsize(0.01f);
            manager.GenerateEvenlySpacedStreamlines(0.1f, 0.5f);
            List<Streamline> lines = manager.Cast<Streamline>().ToList();
            Assert.True(lines.Count > 3);

            for (int a = 0; a < lines.Count; a++)
            {
                for (int b = a + 1; b < lines.Count; b++)
                {
                    foreach (Point p in lines[a])
                    {
                        Assert.All(Points(lines[b]), q => Assert.True(p.Position.Distance(q.Position) >= 0.05f * 0.999f));
                    }
                }
            }
            // Some line ends inside the field, stopped by another, and tapers where they close in.
            Assert.Contains(lines, l => Points(l).All(p => p.Position.X < 0.95f));
            List<Point> all = lines.SelectMany(Points).ToList();
            Assert.Contains(all, p => p.Thickness < 0.5f);
            Assert.All(all, p => Assert.InRange(p.Thickness, 0.1f, 1.0f));
        }
    }
}
