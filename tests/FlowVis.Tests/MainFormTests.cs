/*
 * Drives MainForm through UiThread: it opens files via the menu handler, sets controls found by
 * field name, and reads private renderer state, textures and OpenGL buffers back. Open answers the
 * file dialog from a hook that UiThread.WhenDialogOpens runs, and it arms a second hook for any
 * message box a failed load shows. Many tests end by setting the controls they changed back to the
 * values they found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using FlowVis.Gui;
using FlowVis.Math;
using FlowVis.Rendering;
using FlowVis.Streamlines;
using Tao.OpenGl;
using Xunit;

namespace FlowVis.Tests
{
    /// <summary>
    /// What the program does, run through the main window.
    /// </summary>
    public class MainFormTests
    {
        /// <summary>
        /// A uniform flow along x on an 11 x 11 grid over the unit square; channel 1 is 10 x, so
        /// it runs from 0 to 10, and channel 2 is -x.
        /// </summary>
        private static readonly string s_square = DataSet.Write(11, 11, 0.1f, 0.1f, (i, j) => new float[] { 1, 0, 0, i, -i });

        private static T Field<T>(object owner, string name)
        {
            // Members are looked up by their private field names, so renaming a field in MainForm
            // or Renderer breaks these lookups.
            return UiThread.Field<T>(owner, name);
        }

        /// <summary>
        /// Opens NAME.dat through File > Open..., answering the file dialog, and closes the message
        /// box that a failed load shows.
        /// </summary>
        private static void Open(MainForm form, string name)
        {
            // This holds the timer that closes a message box, so Open can stop it once the load is
            // over.
            System.Windows.Forms.Timer message = null;
            UiThread.WhenDialogOpens(form, dialog =>
            {
                foreach (Control c in dialog.Controls)
                {
                    // The file dialog's editable combo box is taken as its file-name field.
                    if (c.GetType() == typeof(ComboBox) && ((ComboBox)c).DropDownStyle == ComboBoxStyle.DropDown)
                    {
                        c.Text = name + ".dat";
                    }
                }
                // This hook is armed before the dialog is accepted, so a message box raised by the
                // load is closed as well.
                message = UiThread.WhenDialogOpens(form, box => box.Close());
                dialog.AcceptButton.PerformClick();
            });
            // The handler is called directly, and the hook above answers the dialog it opens.
            UiThread.Call(form, "openMenuItem_Click", form, EventArgs.Empty);
            // Stopping the timer keeps it from closing a later, unrelated dialog.
            message.Stop();
        }

        private static List<Streamline> Lines(MainForm form)
        {
            // The streamline manager enumerates Streamline objects, and this copies them into a
            // list.
            return Field<StreamlineManager>(Field<Renderer>(form, "m_renderer"), "m_streamlines").Cast<Streamline>().ToList();
        }

        private static List<Point> Points(Streamline line)
        {
            return line.Cast<Point>().ToList();
        }

        [Fact]
        public void StartOpensMainWindow()
        {
            UiThread.Run(shared =>
            {
                // The shader programs ship beside the program, so loading them reports no error.
                System.IO.StringWriter console = new System.IO.StringWriter();
                System.IO.TextWriter standard = Console.Out;
                // Console output is captured only while the form is built, where errors from
                // loading the shader programs would be written.
                Console.SetOut(console);
                MainForm started = new MainForm(new FlowVis.Data.FlowData());
                Console.SetOut(standard);
                Assert.Equal("", console.ToString());
                using (MainForm form = started)
                {
                    form.Show();
                    Assert.Equal("Flow Visualization", form.Text);
                    TabControl tabs = Field<TabControl>(form, "tabControl");
                    Assert.Equal(new[] { "Background", "Arrows", "Streamlines" }, tabs.TabPages.Cast<TabPage>().Select(p => p.Text));
                    // A nonzero texture name shows that the arrow texture was loaded.
                    Assert.NotEqual(0, Field<int>(Field<Renderer>(form, "m_renderer"), "m_arrowTex"));
                }
            });
        }

        [Fact]
        public void OpenDataSetsTitleTransfersTexturesAndStreamlines()
        {
            UiThread.Run(form =>
            {
                Open(form, s_square);
                // The title takes the data set's base name, flow.
                Assert.Equal("Flow Vis - flow", form.Text);
                Assert.Equal(6, Field<ColorForm>(form, "m_colorForm").Controls.Count);
                Renderer renderer = Field<Renderer>(form, "m_renderer");
                Assert.Equal(6, Field<int[]>(renderer, "m_backgroundTextures").Length);
                // No transfer texture name is 0, so each one was created.
                Assert.DoesNotContain(0, Field<int[]>(renderer, "m_transferTextures"));
                Assert.NotEmpty(Lines(form));

                // Reloaded with the streamlines hidden, the old lines leave the vertex buffer too.
                Field<CheckBox>(form, "chkShowStreamlines").Checked = false;
                Open(form, s_square);
                // The vertex buffer is left with no indices even though the lines aren't drawn.
                Assert.Equal(0, Field<int>(Field<VertexBufferObject>(renderer, "m_streamlinesVBO"), "m_indexCount"));
                Field<CheckBox>(form, "chkShowStreamlines").Checked = true;

                // A data file shorter than the grid needs.
                string shortName = DataSet.Write(11, 11, 0.1f, 0.1f, (i, j) => new float[] { 1, 0, 0, i, -i });
                // 20 bytes hold 5 floats, far fewer than 11 * 11 * 5.
                System.IO.File.WriteAllBytes(shortName + ".dat", new byte[20]);
                Open(form, shortName);
                Assert.Equal("Flow Vis", form.Text);
                // A failed load resets the title and leaves no streamlines behind.
                Assert.Empty(Lines(form));
            });
        }

        [Fact]
        public void BackgroundChoiceSelectsChannelTexture()
        {
            UiThread.Run(form =>
            {
                Open(form, s_square);
                Field<RadioButton>(form, "rdChannel1").Checked = true;
                Renderer renderer = Field<Renderer>(form, "m_renderer");
                Assert.Equal(4, Field<int>(renderer, "m_activeBackground"));

                // Channel 1 is 10 x, normalised to x: texel (64, 0) lies at x = 0.25.
                int texture = Field<int[]>(renderer, "m_backgroundTextures")[4];
                // This reads back the whole 256 x 256 luminance texture.
                float[] texels = UiThread.ReadTexture(Gl.GL_TEXTURE_2D, texture, Gl.GL_LUMINANCE, 256 * 256);
                // Index 64 + 100 * 256 is column 64, which is x = 64 / 256 = 0.25. The value
                // depends only on x, whatever the row.
                Assert.InRange(texels[64 + 100 * 256], 0.24f, 0.26f);
                // Texel (243, 38) lies at (0.95, 0.15), inside the cell from grid point (9, 1).
                Assert.InRange(texels[243 + 38 * 256], 0.94f, 0.96f);
                // Sets the background back to velocity.
                Field<RadioButton>(form, "rdVelocity").Checked = true;
            });
        }

        [Fact]
        public void ArrowPlotDrawsOneArrowPerSampleWithCodedLength()
        {
            // 1 x 0.5 field without extra channels: density 10 gives 11 x 6 arrows.
            string name = DataSet.Write(11, 6, 0.1f, 0.1f, (i, j) => new float[] { 0, 3, 0 });
            UiThread.Run(form =>
            {
                Open(form, name);
                Renderer renderer = Field<Renderer>(form, "m_renderer");
                // Colour by Channel 1, which this data set lacks: the arrows are drawn uncoloured.
                Field<ListBox>(form, "lstArrowColor").SelectedIndex = 5;
                // The orthographic view spans -1 to 2 on both axes, so no arrow of the field's 0
                // to 1 range is clipped out of the feedback.
                Gl.glMatrixMode(Gl.GL_PROJECTION);
                Gl.glLoadIdentity();
                Gl.glOrtho(-1, 2, -1, 2, -1, 1);
                Gl.glMatrixMode(Gl.GL_MODELVIEW);
                Gl.glLoadIdentity();
                // A light along y makes each arrow's colour a quarter of its normal's y, which the
                // feedback buffer then reports per point: token, x, y, z, r, g, b, a.
                Gl.glEnable(Gl.GL_LIGHTING);
                Gl.glEnable(Gl.GL_LIGHT0);
                Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_POSITION, new[] { 0.0f, 1.0f, 0.0f, 0.0f });
                Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_DIFFUSE, new[] { 0.25f, 0.25f, 0.25f, 1.0f });
                Gl.glLightModelfv(Gl.GL_LIGHT_MODEL_AMBIENT, new[] { 0.0f, 0.0f, 0.0f, 1.0f });
                Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_DIFFUSE, new[] { 1.0f, 1.0f, 1.0f, 1.0f });
                // There is room for the 66 * 8 = 528 values expected.
                float[] feedback = new float[1000];
                Gl.glFeedbackBuffer(feedback.Length, Gl.GL_3D_COLOR, feedback);
                Gl.glRenderMode(Gl.GL_FEEDBACK);
                renderer.RenderArrows(10, 5.0f);
                // Leaving feedback mode returns the number of values written: 11 x 6 = 66 arrows
                // at 8 values each.
                Assert.Equal(66 * 8, Gl.glRenderMode(Gl.GL_RENDER));
                // vy is 3 everywhere: length coded, 2 * 3 / 3; the first arrow sits at (0.05, 0.05).
                Assert.Equal(new[] { 0.5f, 0.5f }, new[] { feedback[4], feedback[5] });

                // With size coding off, the red value falls to 0.25, half the coded 0.5.
                Field<CheckBox>(form, "chkArrowSizeCoded").Checked = false;
                Gl.glRenderMode(Gl.GL_FEEDBACK);
                renderer.RenderArrows(10, 5.0f);
                Gl.glRenderMode(Gl.GL_RENDER);
                // Lighting is switched off again, and the colour, size and view settings are
                // restored below.
                Gl.glDisable(Gl.GL_LIGHTING);
                Assert.Equal(0.25f, feedback[4]);
                Field<CheckBox>(form, "chkArrowSizeCoded").Checked = true;
                Field<ListBox>(form, "lstArrowColor").SelectedIndex = 0;
                UiThread.Call(form, "ResetView");
            });
        }

        [Fact]
        public void UpdateTracesEvenlySpacedStreamlines()
        {
            UiThread.Run(form =>
            {
                Open(form, s_square);
                Field<TabControl>(form, "tabControl").SelectedIndex = 2;
                Field<RadioButton>(form, "rdRungeKuttaIntegration").Checked = true;
                Field<NumericUpDown>(form, "numDsep").Value = 10;
                Field<Button>(form, "btnUpdate").PerformClick();

                // The flow runs along x, so every line is horizontal, and lines lie dsep apart.
                List<float> heights = new List<float>();
                foreach (Streamline line in Lines(form))
                {
                    float y = line.GetFirstPoint().Position.Y;
                    // Every point of a line shares its first point's y to 4 decimals.
                    Assert.All(Points(line), p => Assert.Equal(y, p.Position.Y, 4));
                    heights.Add(y);
                }
                heights.Sort();
                // At least two lines are needed for the spacing check to mean anything.
                Assert.True(heights.Count > 1);
                for (int i = 1; i < heights.Count; i++)
                {
                    Assert.Equal(0.1f, heights[i] - heights[i - 1], 3);
                }
                Field<RadioButton>(form, "rdEulerIntegration").Checked = true;
            });
        }

        [Fact]
        public void ManualSeedingAddsStreamlineAtClickAndClearRemovesIt()
        {
            UiThread.Run(form =>
            {
                Open(form, s_square);
                Field<TabControl>(form, "tabControl").SelectedIndex = 2;
                Field<CheckBox>(form, "chkManualSeeding").Checked = true;
                Assert.Empty(Lines(form));

                // The centre of the field is drawn half a view left of the centre, by the panel's
                // share of the translation.
                Control view = Field<Control>(form, "openGLControl");
                // This converts the field's x of 0.5 into a pixel column through the form's
                // translation.
                float x = (0.5f - Field<Vector3f>(form, "m_translation").X) * view.Width;
                // The click lands at the view's vertical middle, which is y = 0.5 in the field.
                UiThread.Call(form, "openGLControl_MouseClick", view, new MouseEventArgs(MouseButtons.Left, 1, (int)x, view.Height / 2, 0));
                Streamline line = Assert.Single(Lines(form));
                // The new line must pass within 0.01 of the clicked point.
                Assert.Contains(Points(line), p => p.Position.Distance(new Vector3f(0.5f, 0.5f, 0)) < 0.01f);

                Button clear = Field<Button>(form, "btnClearStreamlines");
                // Clear is enabled once a line exists.
                Assert.True(clear.Enabled);
                clear.PerformClick();
                Assert.Empty(Lines(form));
                Field<CheckBox>(form, "chkManualSeeding").Checked = false;
            });
        }

        [Fact]
        public void StyleSwitchesIndexBufferAndColour()
        {
            UiThread.Run(form =>
            {
                Open(form, s_square);
                Renderer renderer = Field<Renderer>(form, "m_renderer");
                // Starting from no lines fixes the order of the two lines added next.
                renderer.ClearStreamlines();
                renderer.AddStreamline(new Vector3f(0.5f, 0.5f, 0));
                renderer.AddStreamline(new Vector3f(0.5f, 0.2f, 0));
                // Each point gives two vertices; the second line's indices start after the first's.
                int first = Points(Lines(form)[0]).Count;
                // A line of n points has n - 1 segments.
                int segments = Lines(form).Sum(l => Points(l).Count - 1);
                // The index buffer is the fourth of the VBO's buffers.
                int[] buffers = Field<int[]>(Field<VertexBufferObject>(renderer, "m_streamlinesVBO"), "m_bufferIds");

                Field<RadioButton>(form, "rdTapering").Checked = true;
                // Tapering uses two triangles per segment, 0, 1, 2 and 2, 1, 3, so 6 indices per
                // segment.
                uint[] indices = ReadIndices(buffers[3]);
                Assert.Equal(6 * segments, indices.Length);
                Assert.Equal(new uint[] { 0, 1, 2, 2, 1, 3 }, indices.Take(6));
                // The second line begins after first - 1 segments, at vertex 2 * first.
                Assert.Equal(2 * first, (int)indices[6 * (first - 1)]);

                Field<RadioButton>(form, "rdTexture").Checked = true;
                indices = ReadIndices(buffers[3]);
                Assert.Equal(2 * segments, indices.Length);
                // The texture style takes 2 indices per segment and steps over every other vertex:
                // 0-2, then 2-4.
                Assert.Equal(new uint[] { 0, 2, 2, 4 }, indices.Take(4));
                Assert.Equal(2 * first, (int)indices[2 * (first - 1)]);

                Field<Panel>(form, "pnlColor").BackColor = System.Drawing.Color.Red;
                Field<NumericUpDown>(form, "numAlpha").Value = 0.5m;
                renderer.RenderStreamlines();
                float[] colour = new float[4];
                Gl.glGetFloatv(Gl.GL_CURRENT_COLOR, colour);
                // After rendering, the current colour is the panel's red with numAlpha as alpha.
                Assert.Equal(new[] { 1.0f, 0.0f, 0.0f, 0.5f }, colour);
                // Sets the style back to normal.
                Field<RadioButton>(form, "rdNormal").Checked = true;
            });
        }

        private static uint[] ReadIndices(int buffer)
        {
            int[] size = new int[1];
            Gl.glBindBuffer(Gl.GL_ELEMENT_ARRAY_BUFFER, buffer);
            Gl.glGetBufferParameteriv(Gl.GL_ELEMENT_ARRAY_BUFFER, Gl.GL_BUFFER_SIZE, size);
            // The buffer's size is in bytes, and each 32-bit index takes 4.
            int[] data = new int[size[0] / 4];
            // The block is 4 bytes larger than the buffer, so it is never smaller than what the
            // read writes.
            IntPtr memory = System.Runtime.InteropServices.Marshal.AllocHGlobal(size[0] + 4);
            Gl.glGetBufferSubData(Gl.GL_ELEMENT_ARRAY_BUFFER, IntPtr.Zero, new IntPtr(size[0]), memory);
            System.Runtime.InteropServices.Marshal.Copy(memory, data, 0, data.Length);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(memory);
            // Unbinding leaves the element array binding as it was for later drawing.
            Gl.glBindBuffer(Gl.GL_ELEMENT_ARRAY_BUFFER, 0);
            return data.Select(i => (uint)i).ToArray();
        }

        [Fact]
        public void DefineColorsHandsEditedFunctionToRendererOnClose()
        {
            UiThread.Run(form =>
            {
                Open(form, s_square);
                UiThread.WhenDialogOpens(form, dialog =>
                {
                    // Velocity's bar: a node at 0.5, then the node at 0 removed.
                    ColorBar bar = (ColorBar)dialog.Controls[0];
                    // The left click adds a node and the right click removes one. Both are called
                    // on the bar directly, while the dialog is open.
                    UiThread.Call(bar, "ColorBar_MouseClick", bar, new MouseEventArgs(MouseButtons.Left, 1, 230, 25, 0));
                    UiThread.Call(bar, "ColorBar_MouseClick", bar, new MouseEventArgs(MouseButtons.Right, 1, 80, 25, 0));
                    dialog.Close();
                });
                Field<Button>(form, "btnDefineColors").PerformClick();

                int texture = Field<int[]>(Field<Renderer>(form, "m_renderer"), "m_transferTextures")[0];
                // Reads back 1024 RGB texels of the velocity transfer texture, so texel k's red is
                // at k * 3.
                float[] texels = UiThread.ReadTexture(Gl.GL_TEXTURE_1D, texture, Gl.GL_RGB, 1024 * 3);
                Assert.Equal(0.0f, texels[256 * 3]);
                Assert.Equal(0.5f, texels[768 * 3], 2);
            });
        }

        [Fact]
        public void ViewPansZoomsAndResets()
        {
            UiThread.Run(form =>
            {
                Control view = Field<Control>(form, "openGLControl");
                float[] projection = new float[16];
                float[] modelView = new float[16];

                UiThread.Call(form, "openGLControl_MouseWheel", view, new MouseEventArgs(MouseButtons.None, 0, 0, 0, 500));
                Gl.glGetFloatv(Gl.GL_PROJECTION_MATRIX, projection);
                // An orthographic projection[5] is 2 / height, so 0.2 means a visible height of
                // 10.
                Assert.Equal(0.2f, projection[5], 4);

                // A middle-button press at (100, 100) starts the pan, and the move to (50, 100)
                // drags 50 pixels left.
                UiThread.Call(form, "openGLControl_MouseDown", view, new MouseEventArgs(MouseButtons.Middle, 1, 100, 100, 0));
                Gl.glGetFloatv(Gl.GL_MODELVIEW_MATRIX, modelView);
                // modelView[12] is the x translation.
                float before = modelView[12];
                UiThread.Call(form, "openGLControl_MouseMove", view, new MouseEventArgs(MouseButtons.Middle, 0, 50, 100, 0));
                Gl.glGetFloatv(Gl.GL_MODELVIEW_MATRIX, modelView);
                // Dragging 50 pixels left moves the eye 50 pixels' worth of the 10 x zoomed height.
                Assert.Equal(-50.0 * 10 / view.Height, modelView[12] - before, 3);

                Field<Button>(form, "btnReset").PerformClick();
                Gl.glGetFloatv(Gl.GL_PROJECTION_MATRIX, projection);
                // 2.0 means a visible height of 1 again after reset.
                Assert.Equal(2.0f, projection[5], 4);
            });
        }
    }
}
