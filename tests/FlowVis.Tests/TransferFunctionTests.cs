/*
 * Tests a transfer function whose nodes sit at integer keys from 0 to 1023, where a coordinate in
 * 0 to 1 becomes a key by rounding coordinate times 1023. Colours between nodes are interpolated
 * into a 1024 entry table. The colour bar tests call its private mouse handlers through reflection
 * on the UI thread, so a node can be added and dragged without real input.
 */
using System.Windows.Forms;
using FlowVis.Data;
using FlowVis.Gui;
using FlowVis.Math;
using Xunit;

namespace FlowVis.Tests
{
    /// <summary>
    /// The transfer function rules and the colour bar that edits them.
    /// </summary>
    public class TransferFunctionTests
    {
        /// <summary>
        /// A function as ColorForm makes it: black at 0, white at 1.
        /// </summary>
        private static TransferFunction Ramp()
        {
            TransferFunction tf = new TransferFunction();
            tf.AddNodeByCoord(0.0f, new Vector3f(0, 0, 0));
            tf.AddNodeByCoord(1.0f, new Vector3f(1, 1, 1));
            return tf;
        }

        [Fact]
        public void AddAndRemoveNodes()
        {
            TransferFunction tf = Ramp();
            // Coordinate 1.0 rounds to key 1023, the top of the key range.
            Assert.Equal(1023, tf.GetKeyByIndex(1));

            // A taken key keeps its colour; a coordinate out of range is clamped.
            tf.AddNodeByCoord(0.0f, new Vector3f(1, 0, 0));
            // -0.5 is clamped to key 0, which is taken, so the count stays 2 and node 0 stays
            // black.
            tf.AddNodeByCoord(-0.5f, new Vector3f(1, 0, 0));
            Assert.Equal(2, tf.IndexCount);
            Assert.Equal(0.0f, tf.GetColorByIndex(0).X);

            tf.AddNodeByCoord(0.5f, new Vector3f(0, 1, 0));
            // The tolerance is 0.02: 0.51 is 0.01 from the node at 0.5, while 0.53 is 0.03 away.
            Assert.True(tf.ContainsNodeByCoord(0.51f, 0.02f));
            Assert.False(tf.ContainsNodeByCoord(0.53f, 0.02f));
            // No node lies within tolerance of 0.53, so nothing is removed.
            tf.RemoveNodeByCoord(0.53f, 0.02f);
            Assert.Equal(3, tf.IndexCount);
            tf.RemoveNodeByCoord(0.51f, 0.02f);
            Assert.Equal(2, tf.IndexCount);
        }

        [Fact]
        public void MoveAndRecolourNodes()
        {
            TransferFunction tf = Ramp();
            tf.AddNodeByCoord(0.5f, new Vector3f(0, 1, 0));

            // A taken target leaves the node where it is.
            Assert.Equal(512, tf.MoveNodeByKeyToNewCoord(512, 1.0f));
            // The return value is the new key: 0.25 times 1023 is 255.75, which rounds to 256, and
            // the node keeps its green.
            Assert.Equal(256, tf.MoveNodeByKeyToNewCoord(512, 0.25f));
            Assert.Equal(1.0f, tf.GetColorByKey(256).Y);
            Assert.True(tf.MoveNodeToNewCoord(0.26f, 0.02f, 0.75f));
            // After the move to 0.75, no node is left near 0.26, so this returns false.
            Assert.False(tf.MoveNodeToNewCoord(0.26f, 0.02f, 0.5f));
            Assert.Equal(768, tf.GetKeyByIndex(1));
            tf.MoveNodeByCoord(0.76f, 0.02f, 0.25f);
            Assert.Equal(768, tf.GetKeyByIndex(1));

            tf.ChangeNodeColorByCoord(0.74f, 0.02f, new Vector3f(0, 0, 1));
            Assert.Equal(1.0f, tf.GetColorByCoord(0.75f).Z);
        }

        [Fact]
        public void InterpolatesBetweenNodes()
        {
            TransferFunction tf = new TransferFunction();
            // No nodes: a grey ramp.
            Assert.Equal(0.5f, tf.InterpolatedData[512].X, 3);

            tf.AddNodeByCoord(0.25f, new Vector3f(1, 0, 0));
            tf.AddNodeByCoord(0.75f, new Vector3f(0, 0, 1));
            Vector3f[] table = tf.InterpolatedData;
            Assert.Equal(1.0f, table[0].X);
            // Key 512 lies halfway between the red node at 256 and the blue node at 768.
            Assert.Equal(new[] { 0.5f, 0.5f }, new[] { table[512].X, table[512].Z });
            Assert.Equal(1.0f, table[1023].Z);
            Assert.Equal(0.5f, tf.GetColorByCoord(0.5f).Z, 3);
            Assert.Equal(0.0f, tf.GetColorByCoord(1.5f).Z);
        }

        [Fact]
        public void ColorBarClicksAddAndDragNodesInStripOnly()
        {
            UiThread.Run(form =>
            {
                TransferFunction tf = Ramp();
                ColorBar bar = new ColorBar("Velocity", tf);
                // y 15 is above the strip, so no node is added.
                Click(bar, "ColorBar_MouseClick", MouseButtons.Left, 230, 15);
                Assert.Equal(2, tf.IndexCount);

                // The strip under the bar, from x 80 to 380: a left click at 230 adds a node at 0.5.
                Click(bar, "ColorBar_MouseClick", MouseButtons.Left, 230, 25);
                Assert.Equal(512, tf.GetKeyByIndex(1));
                Assert.Equal(0.0f, tf.GetColorByIndex(1).X);

                // Dragging it 30 pixels right moves it to 0.6; leaving the strip ends the drag.
                Click(bar, "ColorBar_MouseDown", MouseButtons.Left, 231, 25);
                Click(bar, "ColorBar_MouseMove", MouseButtons.Left, 260, 25);
                // The new key comes from the pointer's x and not from the distance moved: (260 -
                // 80) / 300 is 0.6, and 0.6 times 1023 is 613.8, which rounds to 614.
                Assert.Equal(614, tf.GetKeyByIndex(1));
                Click(bar, "ColorBar_MouseMove", MouseButtons.Left, 300, 35);
                // The drag has ended, so x 320, which would map to 0.8, leaves the node at 614.
                Click(bar, "ColorBar_MouseMove", MouseButtons.Left, 320, 25);
                Assert.Equal(614, tf.GetKeyByIndex(1));
            });
        }

        private static void Click(ColorBar bar, string handler, MouseButtons button, int x, int y)
        {
            // The arguments match a mouse event handler, with the bar itself as sender.
            UiThread.Call(bar, handler, bar, new MouseEventArgs(button, 1, x, y, 0));
        }
    }
}
