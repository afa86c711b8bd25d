/*
 * Draws a titled, clickable color bar for a shared TransferFunction and lets the user edit its
 * nodes with the mouse. Painting builds a GDI+ gradient from the nodes in key order, pads both
 * ends with the outermost colors, and draws a square marker for each node in a strip under the
 * bar. Mouse handlers act only inside that strip: left click adds a node, right click removes the
 * nearest one, double click opens a color picker for it, and left drag moves it. Pixel positions
 * are turned into 0..1 bar fractions with a 4-pixel hit tolerance, and each edit ends in a
 * repaint.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

using Tao.Cg;
using Tao.DevIl;
using Tao.OpenGl;
using Tao.Platform.Windows;

using FlowVis.Data;
using FlowVis.Math;

using Vector3 = FlowVis.Math.Vector3f;


namespace FlowVis.Gui
{
    public class ColorBar : UserControl
    {
        /// <summary>
        /// Bar rectangle in control pixels: 300 wide and 20 tall, with its left edge at x 80,
        /// leaving room for the title drawn at the origin.
        /// </summary>
        Rectangle m_colorBar;
        /// <summary>
        /// Created once in the constructor and disposed in Dispose; its blend colors are replaced
        /// on every paint.
        /// </summary>
        System.Drawing.Drawing2D.LinearGradientBrush m_colorGradient;

        /// <summary>
        /// Edits made by the mouse handlers go straight into the instance passed to the
        /// constructor.
        /// </summary>
        TransferFunction m_transferFunction;
        Point m_startPoint;
        string m_title;

        bool m_isDragging;
        /// <summary>
        /// Key of the node being dragged; it is reassigned after every move because moving a node
        /// changes its key.
        /// </summary>
        int m_draggedNodeKey;
        Point m_lastMousePos;
        /// <summary>
        /// Half the marker size and the hit tolerance in pixels; as a bar fraction it becomes
        /// m_nodeSize / bar width, here 4/300.
        /// </summary>
        int m_nodeSize;

        public ColorBar(string name, TransferFunction tf)
        {
            InitializeComponent();

            m_nodeSize = 4;
            m_isDragging = false;
            int barWidth = 300;
            m_startPoint = new Point(0, 0);
            m_transferFunction = tf;
            m_title = name;
            Point start = new Point(80, 0);

            // Replaces the size set by InitializeComponent with the bar width plus 100, by 40.
            Size = new Size(barWidth + 100, 40);
            SetStyle(ControlStyles.UserPaint, true);
            
            m_colorBar = new Rectangle(start, new Size(barWidth, 20));
            // Spans the bar horizontally; black-to-white is only the starting blend until
            // ColorBar_Paint replaces it.
            m_colorGradient = new System.Drawing.Drawing2D.LinearGradientBrush(
                start,
                new Point(start.X + barWidth, 0),
                Color.Black,
                Color.White);

            this.Paint += new PaintEventHandler(ColorBar_Paint);
            this.MouseClick += new MouseEventHandler(ColorBar_MouseClick);
            this.MouseDoubleClick += new MouseEventHandler(ColorBar_MouseDoubleClick);
            this.MouseDown += new MouseEventHandler(ColorBar_MouseDown);
            this.MouseUp += new MouseEventHandler(ColorBar_MouseUp);
            this.MouseMove += new MouseEventHandler(ColorBar_MouseMove);
        }

        /// <summary>
        /// The hit region is the strip just below the bar, where markers are drawn, not the bar
        /// itself. With this layout it covers y 21 to 29 and x 77 to 379, since all bounds are
        /// exclusive.
        /// </summary>
        bool IsInClickArea(int x, int y)
        {
            int yMin, yMax, xMin, xMax;

            Point start = m_colorBar.Location;

            yMin = start.Y + m_colorBar.Height;
            yMax = yMin + 10;
            xMin = m_colorBar.Location.X - m_nodeSize;
            xMax = xMin + m_colorBar.Width + m_nodeSize;

            return y > yMin && y < yMax && x > xMin && x < xMax;
        }

        /// <summary>
        /// Refresh repaints immediately, so the bar shows each edit before the next mouse event.
        /// </summary>
        void HasChanged()
        {
            Refresh();
        }

        /// <summary>
        /// Starts a drag only with the left button on a node within tolerance; the found key, not
        /// the position, is kept so that later moves address that node directly.
        /// </summary>
        void ColorBar_MouseDown(object sender, MouseEventArgs e)
        {
            if (IsInClickArea(e.X, e.Y) && e.Button == MouseButtons.Left)
            {
                float guiPos = Gui2Percent(e.X - m_colorBar.Location.X);
                float range = (float)m_nodeSize / m_colorBar.Width;
                m_draggedNodeKey = m_transferFunction.GetKeyByCoord(guiPos, range);
                if (m_draggedNodeKey != -1)
                {
                    m_isDragging = true;
                    m_lastMousePos = new Point(e.X, e.Y);
                    return;
                }
            }
        }

        void ColorBar_MouseUp(object sender, MouseEventArgs e)
        {
            m_isDragging = false;
        }



        /// <summary>
        /// Leaving the strip ends the drag, even while the button is still held.
        /// </summary>
        void ColorBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (!IsInClickArea(e.X, e.Y))
            {
                m_isDragging = false;
            }
            if (m_isDragging)
            {
                Point actualPos = new Point(e.X, e.Y);
                float oldPos = Gui2Percent(m_lastMousePos.X - m_colorBar.Location.X);
                float range = (float)m_nodeSize / m_colorBar.Width;
                float newPos = Gui2Percent(actualPos.X - m_colorBar.Location.X);

                if (m_draggedNodeKey != -1)
                {
                    // Moves the node to the absolute pointer position rather than by a delta. If
                    // the target key is taken, the old key comes back and the node stays until the
                    // pointer reaches a free slot; positions left of the bar clamp to key 0.
                    m_draggedNodeKey = m_transferFunction.MoveNodeByKeyToNewCoord(m_draggedNodeKey, newPos);
                }
                else
                {
                    m_isDragging = false;
                }
                m_lastMousePos = actualPos;
                HasChanged();
            }
            
        }

        /// <summary>
        /// Opens the dialog only when a node lies within tolerance; cancelling it leaves the node
        /// unchanged.
        /// </summary>
        void ColorBar_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (IsInClickArea(e.X, e.Y) && e.Button == MouseButtons.Left)
            {
                float guiPos = Gui2Percent(e.X - m_colorBar.Location.X);
                float range = (float)m_nodeSize / m_colorBar.Width;

                if (m_transferFunction.ContainsNodeByCoord(guiPos, range))
                {
                    ColorDialog dialog = new ColorDialog();
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        Color color = dialog.Color;
                        // Converts 0..255 channel bytes to the 0..1 floats the transfer function
                        // stores.
                        Vector3 vector = new Vector3(color.R / 255.0f, color.G / 255.0f, color.B / 255.0f);
                        m_transferFunction.ChangeNodeColorByCoord(guiPos, range, vector);

                        HasChanged();
                    }
                }
            }
        }

        /// <summary>
        /// The tolerance check runs first, so a left click within 4 pixels of an existing node does
        /// nothing rather than creating a neighbor.
        /// </summary>
        void ColorBar_MouseClick(object sender, MouseEventArgs e)
        {
            if (IsInClickArea(e.X, e.Y))
            {
                float guiPos = Gui2Percent(e.X - m_colorBar.Location.X);
                float range = (float)m_nodeSize / m_colorBar.Width;

                if (e.Button == MouseButtons.Left)
                {
                    if (!m_transferFunction.ContainsNodeByCoord(guiPos, range))
                    {
                        // New nodes always start black.
                        m_transferFunction.AddNodeByCoord(guiPos, new Vector3());
                        HasChanged();
                    }
                }
                else if (e.Button == MouseButtons.Right)
                {
                    if (m_transferFunction.ContainsNodeByCoord(guiPos, range))
                    {
                        m_transferFunction.RemoveNodeByCoord(guiPos, range);
                        HasChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Converts a bar fraction to a pixel offset from the bar's left edge, truncated; 0.5 gives
        /// 150.
        /// </summary>
        int Percent2Gui(float pos)
        {
            return (int)(pos * m_colorBar.Width);
        }

        /// <summary>
        /// Converts a pixel offset from the bar's left edge to a bar fraction; 150 gives 0.5, and
        /// offsets outside the bar give values below 0 or above 1.
        /// </summary>
        float Gui2Percent(int pos)
        {
            return (float)pos / m_colorBar.Width;
        }

        void ColorBar_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            SolidBrush brush = new SolidBrush(Color.Black);

            Font drawFont = new Font("Verdana", 10);

            g.DrawString(m_title, drawFont, brush, m_startPoint);
            brush.Dispose();
            drawFont.Dispose();

            System.Drawing.Drawing2D.ColorBlend cb = 
                new System.Drawing.Drawing2D.ColorBlend(m_transferFunction.IndexCount);

            // The two extra slots, slot 0 at position 0 and the last at position 1, repeat the
            // outermost node colors, because a GDI+ blend must start at 0 and end at 1. Nodes
            // arrive in ascending key order, so positions ascend.
            float[] positions = new float[m_transferFunction.IndexCount + 2];
            Color[] colors = new Color[m_transferFunction.IndexCount + 2];

            for (int i = 0; i < m_transferFunction.IndexCount; i++)
            {
                Vector3 nodeColor = m_transferFunction.GetColorByIndex(i);
                // Node channels are expected in 0..1 and are scaled to bytes.
                Color color = Color.FromArgb(
                        (int)(nodeColor.X * 255),
                        (int)(nodeColor.Y * 255),
                        (int)(nodeColor.Z * 255)
                    );

                float pos = m_transferFunction.GetCoordByIndex(i);

                positions[i + 1] = pos;
                colors[i + 1] = color;

                int guiPos = Percent2Gui(pos) + m_colorBar.Location.X;

                // Each marker is 8 pixels square at y 22, inside the click strip; a node at 0.5
                // sits at x 230, so its marker spans 227 to 235.
                Rectangle r = new Rectangle(guiPos - (m_nodeSize - 1) , 22, m_nodeSize * 2, m_nodeSize * 2);
                
                using (SolidBrush nodeBrush = new SolidBrush(color))
                {
                    g.FillRectangle(nodeBrush, r);
                }
            }

            positions[0] = 0.0f;
            
            // With no nodes, a plain black-to-white blend matches the ramp that TransferFunction
            // interpolates in that case.
            if (m_transferFunction.IndexCount == 0)
            {
                positions[1] = 1.0f;
                colors[0] = Color.Black;
                colors[1] = Color.White;
            }
            else
            {
                positions[m_transferFunction.IndexCount + 1] = 1.0f;

                Vector3 nodeColor = m_transferFunction.GetColorByIndex(0);
                colors[0] = Color.FromArgb(
                            (int)(nodeColor.X * 255),
                            (int)(nodeColor.Y * 255),
                            (int)(nodeColor.Z * 255)
                        );

                nodeColor = m_transferFunction.GetColorByIndex(m_transferFunction.IndexCount - 1);
                colors[m_transferFunction.IndexCount + 1] = Color.FromArgb(
                            (int)(nodeColor.X * 255),
                            (int)(nodeColor.Y * 255),
                            (int)(nodeColor.Z * 255)
                        );
            }

            cb.Colors = colors;
            cb.Positions = positions;

            if (cb.Colors.Length != 0)
            {
                m_colorGradient.InterpolationColors = cb;
            }

            g.FillRectangle(m_colorGradient, m_colorBar);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            // The gradient brush belongs to the control and is released here.
            if (disposing)
            {
                m_colorGradient.Dispose();
            }
            base.Dispose( disposing );
        }

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Runs before the constructor sets its own size, so the 447 by 42 size set here does not
        /// last.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ColorBar
            // 
            this.BackColor = System.Drawing.Color.Transparent;
            this.Name = "ColorBar";
            this.Size = new System.Drawing.Size(447, 42);
            this.ResumeLayout(false);

        }
    }

}
