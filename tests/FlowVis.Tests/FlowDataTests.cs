using System.IO;
using FlowVis.Data;
using FlowVis.Math;
using Xunit;

namespace FlowVis.Tests
{
    /// <summary>
    /// Loading a data set (job 2) and the geometry and channel rules it rests on.
    /// </summary>
    public class FlowDataTests
    {
        [Fact]
        public void LoadFromFileReadsGridAndChannels()
        {
            string name = DataSet.Write(4, 3, 1.0f, 1.0f, (i, j) => new float[] { i, j, 0, 10 * i + j, -i });
            FlowData data = new FlowData();

            Assert.True(data.LoadFromFile(name));
            Assert.Equal(5, data.ChannelCount);
            Assert.Equal(4, data.Geometry.Width);
            Assert.Equal(3, data.Geometry.Height);
            Assert.Equal(21.0f, data.GetChannel(3).GetNearestValue(new Vector3f(2, 1, 0)));
            Assert.Equal(-3.0f, data.GetChannel(4).Minimum);
            Assert.Equal(2.0f, data.Geometry.GetPos(new Vector2i(2, 1)).X);

            Assert.False(new FlowData().LoadFromFile(Path.Combine(Path.GetDirectoryName(name), "missing")));
        }
    }
}
