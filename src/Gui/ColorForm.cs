/*
 * A window that lists one ColorBar per transfer function, stacked down the form.
 * CreateTransferFunction builds a two-node function, adds a bar for it and returns the function to
 * the caller. When the window closes, the renderer reloads its transfers and the main form
 * repaints.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using FlowVis.Data;
using FlowVis.Rendering;

namespace FlowVis.Gui
{
    public partial class ColorForm : Form
    {
        private List<ColorBar> m_colorBars;
        private Renderer m_renderer;
        private Form m_mainForm;

        public ColorForm(Renderer renderer, Form main)
        {
            InitializeComponent();
            m_colorBars = new List<ColorBar>();
            m_renderer = renderer;
            m_mainForm = main;
            FormClosed += new FormClosedEventHandler(ColorForm_FormClosed);
        }

        private void ColorForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // This runs only after the form has closed, so the renderer and the main view pick up
            // changes made in the bars at that point.
            m_renderer.UpdateTransfers();
            m_mainForm.Invalidate();
            m_mainForm.Refresh();
        }

        public TransferFunction CreateTransferFunction(string name)
        {
            SuspendLayout();
            TransferFunction tf = new TransferFunction();
            tf.AddNodeByCoord(0.0f, new FlowVis.Math.Vector3f(0.0f, 0.0f, 0.0f));
            tf.AddNodeByCoord(1.0f, new FlowVis.Math.Vector3f(1.0f, 1.0f, 1.0f));
            ColorBar colorBar = new ColorBar(name, tf);
            // Bars are placed 50 pixels apart: with two bars already listed, the next one goes at
            // y = 10 + 2 * 50 = 110.
            colorBar.Location = new System.Drawing.Point(10, 10 + m_colorBars.Count * (50));
            m_colorBars.Add(colorBar);
            Controls.Add(colorBar);
            ResumeLayout(false);
            PerformLayout();
            return tf;
        }

        public void DeleteAllTransferFunctions()
        {
            foreach (ColorBar colorBar in m_colorBars)
            {
                colorBar.Dispose();
            }
            m_colorBars.Clear();
            // Removes every control on the form, not only the bars; the bars were disposed above.
            // The next bar starts again at y = 10.
            Controls.Clear();
        }
    }
}
