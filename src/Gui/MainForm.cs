namespace FlowVis.Gui {
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using Tao.Platform.Windows;
    using FlowVis.Data;
    using FlowVis.Rendering;
    using FlowVis.Math;
    
    
    /// <summary>
    /// MainForm.
    /// </summary>
    public class MainForm : System.Windows.Forms.Form {
        
        private System.ComponentModel.IContainer components;
        
        private Tao.Platform.Windows.SimpleOpenGlControl openGLControl;
        
        private System.Windows.Forms.ToolStripMenuItem fileMenu;
        
        private System.Windows.Forms.ToolStripMenuItem openMenuItem;
        
        private System.Windows.Forms.TabControl tabControl;
        
        private System.Windows.Forms.TabPage tabBackground;
        
        private System.Windows.Forms.TabPage tabArrows;
        
        private System.Windows.Forms.TabPage tabStreamlines;
        
        private System.Windows.Forms.ColorDialog colorDialog;
        
        private System.Windows.Forms.Button btnDefineColors;
        
        private System.Windows.Forms.Button btnOpen;
        
        private System.Windows.Forms.Button btnReset;
        
        private System.Windows.Forms.CheckBox chkArrowSizeCoded;
        
        private System.Windows.Forms.CheckBox chkManualSeeding;
        
        private System.Windows.Forms.CheckBox chkShowArrows;
        
        private System.Windows.Forms.CheckBox chkShowBackground;
        
        private System.Windows.Forms.CheckBox chkShowStreamlines;
        
        private System.Windows.Forms.CheckBox chkUseTransfer;
        
        private System.Windows.Forms.GroupBox grpIntegration;
        
        private System.Windows.Forms.GroupBox grpParameters;
        
        private System.Windows.Forms.GroupBox grpStyle;
        
        private System.Windows.Forms.HScrollBar scrlGlyphSize;
        
        private System.Windows.Forms.HScrollBar scrlPeriod;
        
        private System.Windows.Forms.Label lblAlpha;
        
        private System.Windows.Forms.Label lblArrowColor;
        
        private System.Windows.Forms.Label lblArrowDensity;
        
        private System.Windows.Forms.Label lblArrowSize;
        
        private System.Windows.Forms.Label lblColor;
        
        private System.Windows.Forms.Label lblDt;
        
        private System.Windows.Forms.Label lblPeriod;
        
        private System.Windows.Forms.Label lblDsep;
        
        private System.Windows.Forms.Label lblDtest;
        
        private System.Windows.Forms.Label lblGlyphSize;
        
        private System.Windows.Forms.Label lblArrowAlpha;
        
        private System.Windows.Forms.ListBox lstArrowColor;
        
        private System.Windows.Forms.MenuStrip menu;
        
        private System.Windows.Forms.NumericUpDown numAlpha;
        
        private System.Windows.Forms.NumericUpDown numArrowAlpha;
        
        private System.Windows.Forms.NumericUpDown numArrowDensity;
        
        private System.Windows.Forms.NumericUpDown numArrowSize;
        
        private System.Windows.Forms.NumericUpDown numDsep;
        
        private System.Windows.Forms.NumericUpDown numDt;
        
        private System.Windows.Forms.NumericUpDown numDtest;
        
        private System.Windows.Forms.Panel panel;
        
        private System.Windows.Forms.Panel pnlTextureFunction;
        
        private System.Windows.Forms.Panel pnlColor;
        
        private System.Windows.Forms.RadioButton rdChannel1;
        
        private System.Windows.Forms.RadioButton rdChannel2;
        
        private System.Windows.Forms.RadioButton rdEulerIntegration;
        
        private System.Windows.Forms.RadioButton rdGlyph;
        
        private System.Windows.Forms.RadioButton rdNormal;
        
        private System.Windows.Forms.RadioButton rdRungeKuttaIntegration;
        
        private System.Windows.Forms.RadioButton rdTapering;
        
        private System.Windows.Forms.RadioButton rdTexture;
        
        private System.Windows.Forms.RadioButton rdTextureF1;
        
        private System.Windows.Forms.RadioButton rdTextureF2;
        
        private System.Windows.Forms.RadioButton rdVelocity;
        
        private System.Windows.Forms.RadioButton rdVelocityX;
        
        private System.Windows.Forms.RadioButton rdVelocityY;
        
        private System.Windows.Forms.RadioButton rdVelocityZ;
        
        private Button btnUpdate;
        
        private Button btnClearStreamlines;
        
        private ToolStripMenuItem viewToolStripMenuItem;
        
        private ToolStripMenuItem resetTransformationToolStripMenuItem;
        
        private FlowData m_flowData;
        
        private Renderer m_renderer;
        
        private double m_zoom;
        
        private Vector3f m_translation;
        
        private Vector2i m_lastMousePos;
        
        private ColorForm m_colorForm;
        
        protected override void Dispose(bool disposing) {
            if ((disposing && (this.components != null))) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        private void InitializeComponent() {
            this.openGLControl = new Tao.Platform.Windows.SimpleOpenGlControl();
            this.menu = new System.Windows.Forms.MenuStrip();
            this.fileMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.openMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.resetTransformationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabBackground = new System.Windows.Forms.TabPage();
            this.chkShowBackground = new System.Windows.Forms.CheckBox();
            this.chkUseTransfer = new System.Windows.Forms.CheckBox();
            this.rdChannel2 = new System.Windows.Forms.RadioButton();
            this.rdChannel1 = new System.Windows.Forms.RadioButton();
            this.rdVelocity = new System.Windows.Forms.RadioButton();
            this.rdVelocityZ = new System.Windows.Forms.RadioButton();
            this.rdVelocityY = new System.Windows.Forms.RadioButton();
            this.rdVelocityX = new System.Windows.Forms.RadioButton();
            this.tabArrows = new System.Windows.Forms.TabPage();
            this.chkArrowSizeCoded = new System.Windows.Forms.CheckBox();
            this.lstArrowColor = new System.Windows.Forms.ListBox();
            this.lblArrowColor = new System.Windows.Forms.Label();
            this.numArrowSize = new System.Windows.Forms.NumericUpDown();
            this.numArrowDensity = new System.Windows.Forms.NumericUpDown();
            this.lblArrowSize = new System.Windows.Forms.Label();
            this.lblArrowDensity = new System.Windows.Forms.Label();
            this.chkShowArrows = new System.Windows.Forms.CheckBox();
            this.tabStreamlines = new System.Windows.Forms.TabPage();
            this.chkManualSeeding = new System.Windows.Forms.CheckBox();
            this.grpStyle = new System.Windows.Forms.GroupBox();
            this.numAlpha = new System.Windows.Forms.NumericUpDown();
            this.lblAlpha = new System.Windows.Forms.Label();
            this.lblColor = new System.Windows.Forms.Label();
            this.pnlColor = new System.Windows.Forms.Panel();
            this.pnlTextureFunction = new System.Windows.Forms.Panel();
            this.rdTextureF2 = new System.Windows.Forms.RadioButton();
            this.rdTextureF1 = new System.Windows.Forms.RadioButton();
            this.lblPeriod = new System.Windows.Forms.Label();
            this.scrlPeriod = new System.Windows.Forms.HScrollBar();
            this.lblGlyphSize = new System.Windows.Forms.Label();
            this.scrlGlyphSize = new System.Windows.Forms.HScrollBar();
            this.rdTexture = new System.Windows.Forms.RadioButton();
            this.rdGlyph = new System.Windows.Forms.RadioButton();
            this.rdTapering = new System.Windows.Forms.RadioButton();
            this.rdNormal = new System.Windows.Forms.RadioButton();
            this.grpParameters = new System.Windows.Forms.GroupBox();
            this.numDtest = new System.Windows.Forms.NumericUpDown();
            this.numDsep = new System.Windows.Forms.NumericUpDown();
            this.btnUpdate = new System.Windows.Forms.Button();
            this.numDt = new System.Windows.Forms.NumericUpDown();
            this.lblDtest = new System.Windows.Forms.Label();
            this.lblDsep = new System.Windows.Forms.Label();
            this.lblDt = new System.Windows.Forms.Label();
            this.btnClearStreamlines = new System.Windows.Forms.Button();
            this.grpIntegration = new System.Windows.Forms.GroupBox();
            this.rdRungeKuttaIntegration = new System.Windows.Forms.RadioButton();
            this.rdEulerIntegration = new System.Windows.Forms.RadioButton();
            this.chkShowStreamlines = new System.Windows.Forms.CheckBox();
            this.btnDefineColors = new System.Windows.Forms.Button();
            this.panel = new System.Windows.Forms.Panel();
            this.btnReset = new System.Windows.Forms.Button();
            this.btnOpen = new System.Windows.Forms.Button();
            this.colorDialog = new System.Windows.Forms.ColorDialog();
            this.lblArrowAlpha = new System.Windows.Forms.Label();
            this.numArrowAlpha = new System.Windows.Forms.NumericUpDown();
            this.menu.SuspendLayout();
            this.tabControl.SuspendLayout();
            this.tabBackground.SuspendLayout();
            this.tabArrows.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numArrowSize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numArrowDensity)).BeginInit();
            this.tabStreamlines.SuspendLayout();
            this.grpStyle.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numAlpha)).BeginInit();
            this.pnlTextureFunction.SuspendLayout();
            this.grpParameters.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numDtest)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numDsep)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numDt)).BeginInit();
            this.grpIntegration.SuspendLayout();
            this.panel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numArrowAlpha)).BeginInit();
            this.SuspendLayout();
            // 
            // openGLControl
            // 
            this.openGLControl.AccumBits = ((byte)(0));
            this.openGLControl.AutoCheckErrors = false;
            this.openGLControl.AutoFinish = false;
            this.openGLControl.AutoMakeCurrent = true;
            this.openGLControl.AutoSwapBuffers = true;
            this.openGLControl.BackColor = System.Drawing.Color.Black;
            this.openGLControl.ColorBits = ((byte)(32));
            this.openGLControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.openGLControl.DepthBits = ((byte)(16));
            this.openGLControl.Location = new System.Drawing.Point(0, 24);
            this.openGLControl.Name = "openGLControl";
            this.openGLControl.Size = new System.Drawing.Size(785, 639);
            this.openGLControl.StencilBits = ((byte)(0));
            this.openGLControl.TabIndex = 0;
            // 
            // menu
            // 
            this.menu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                        this.fileMenu,
                        this.viewToolStripMenuItem});
            this.menu.Location = new System.Drawing.Point(0, 0);
            this.menu.Name = "menu";
            this.menu.Size = new System.Drawing.Size(785, 24);
            this.menu.TabIndex = 1;
            this.menu.Text = "menu";
            // 
            // fileMenu
            // 
            this.fileMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                        this.openMenuItem});
            this.fileMenu.Name = "fileMenu";
            this.fileMenu.Size = new System.Drawing.Size(35, 20);
            this.fileMenu.Text = "File";
            // 
            // openMenuItem
            // 
            this.openMenuItem.Name = "openMenuItem";
            this.openMenuItem.Size = new System.Drawing.Size(123, 22);
            this.openMenuItem.Text = "Open...";
            this.openMenuItem.Click += new System.EventHandler(this.openMenuItem_Click);
            // 
            // viewToolStripMenuItem
            // 
            this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                        this.resetTransformationToolStripMenuItem});
            this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
            this.viewToolStripMenuItem.Size = new System.Drawing.Size(41, 20);
            this.viewToolStripMenuItem.Text = "View";
            // 
            // resetTransformationToolStripMenuItem
            // 
            this.resetTransformationToolStripMenuItem.Name = "resetTransformationToolStripMenuItem";
            this.resetTransformationToolStripMenuItem.Size = new System.Drawing.Size(113, 22);
            this.resetTransformationToolStripMenuItem.Text = "Reset";
            this.resetTransformationToolStripMenuItem.Click += new System.EventHandler(this.resetTransformationToolStripMenuItem_Click);
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabBackground);
            this.tabControl.Controls.Add(this.tabArrows);
            this.tabControl.Controls.Add(this.tabStreamlines);
            this.tabControl.Location = new System.Drawing.Point(3, 3);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(202, 529);
            this.tabControl.TabIndex = 2;
            // 
            // tabBackground
            // 
            this.tabBackground.Controls.Add(this.chkShowBackground);
            this.tabBackground.Controls.Add(this.chkUseTransfer);
            this.tabBackground.Controls.Add(this.rdChannel2);
            this.tabBackground.Controls.Add(this.rdChannel1);
            this.tabBackground.Controls.Add(this.rdVelocity);
            this.tabBackground.Controls.Add(this.rdVelocityZ);
            this.tabBackground.Controls.Add(this.rdVelocityY);
            this.tabBackground.Controls.Add(this.rdVelocityX);
            this.tabBackground.Location = new System.Drawing.Point(4, 22);
            this.tabBackground.Name = "tabBackground";
            this.tabBackground.Padding = new System.Windows.Forms.Padding(3);
            this.tabBackground.Size = new System.Drawing.Size(194, 503);
            this.tabBackground.TabIndex = 0;
            this.tabBackground.Text = "Background";
            this.tabBackground.UseVisualStyleBackColor = true;
            // 
            // chkShowBackground
            // 
            this.chkShowBackground.AutoSize = true;
            this.chkShowBackground.Checked = true;
            this.chkShowBackground.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkShowBackground.Location = new System.Drawing.Point(15, 224);
            this.chkShowBackground.Name = "chkShowBackground";
            this.chkShowBackground.Size = new System.Drawing.Size(113, 17);
            this.chkShowBackground.TabIndex = 8;
            this.chkShowBackground.Text = "Show background";
            this.chkShowBackground.UseVisualStyleBackColor = true;
            this.chkShowBackground.CheckedChanged += new System.EventHandler(this.chkShowBackground_CheckedChanged);
            // 
            // chkUseTransfer
            // 
            this.chkUseTransfer.AutoSize = true;
            this.chkUseTransfer.Checked = true;
            this.chkUseTransfer.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkUseTransfer.Location = new System.Drawing.Point(15, 200);
            this.chkUseTransfer.Name = "chkUseTransfer";
            this.chkUseTransfer.Size = new System.Drawing.Size(124, 17);
            this.chkUseTransfer.TabIndex = 7;
            this.chkUseTransfer.Text = "Use transfer function";
            this.chkUseTransfer.UseVisualStyleBackColor = true;
            this.chkUseTransfer.CheckedChanged += new System.EventHandler(this.chkUseTransfer_CheckedChanged);
            // 
            // rdChannel2
            // 
            this.rdChannel2.AutoSize = true;
            this.rdChannel2.Location = new System.Drawing.Point(15, 153);
            this.rdChannel2.Name = "rdChannel2";
            this.rdChannel2.Size = new System.Drawing.Size(73, 17);
            this.rdChannel2.TabIndex = 6;
            this.rdChannel2.Text = "Channel 2";
            this.rdChannel2.UseVisualStyleBackColor = true;
            this.rdChannel2.CheckedChanged += new System.EventHandler(this.rdChannel2_CheckedChanged);
            // 
            // rdChannel1
            // 
            this.rdChannel1.AutoSize = true;
            this.rdChannel1.Location = new System.Drawing.Point(15, 130);
            this.rdChannel1.Name = "rdChannel1";
            this.rdChannel1.Size = new System.Drawing.Size(73, 17);
            this.rdChannel1.TabIndex = 5;
            this.rdChannel1.Text = "Channel 1";
            this.rdChannel1.UseVisualStyleBackColor = true;
            this.rdChannel1.CheckedChanged += new System.EventHandler(this.rdChannel1_CheckedChanged);
            // 
            // rdVelocity
            // 
            this.rdVelocity.AutoSize = true;
            this.rdVelocity.Checked = true;
            this.rdVelocity.Location = new System.Drawing.Point(15, 38);
            this.rdVelocity.Name = "rdVelocity";
            this.rdVelocity.Size = new System.Drawing.Size(62, 17);
            this.rdVelocity.TabIndex = 4;
            this.rdVelocity.TabStop = true;
            this.rdVelocity.Text = "Velocity";
            this.rdVelocity.UseVisualStyleBackColor = true;
            this.rdVelocity.CheckedChanged += new System.EventHandler(this.rdVelocity_CheckedChanged);
            // 
            // rdVelocityZ
            // 
            this.rdVelocityZ.AutoSize = true;
            this.rdVelocityZ.Location = new System.Drawing.Point(21, 107);
            this.rdVelocityZ.Name = "rdVelocityZ";
            this.rdVelocityZ.Size = new System.Drawing.Size(77, 17);
            this.rdVelocityZ.TabIndex = 3;
            this.rdVelocityZ.Text = "Z Direction";
            this.rdVelocityZ.UseVisualStyleBackColor = true;
            this.rdVelocityZ.CheckedChanged += new System.EventHandler(this.rdVelocityZ_CheckedChanged);
            // 
            // rdVelocityY
            // 
            this.rdVelocityY.AutoSize = true;
            this.rdVelocityY.Location = new System.Drawing.Point(21, 84);
            this.rdVelocityY.Name = "rdVelocityY";
            this.rdVelocityY.Size = new System.Drawing.Size(77, 17);
            this.rdVelocityY.TabIndex = 2;
            this.rdVelocityY.Text = "Y Direction";
            this.rdVelocityY.UseVisualStyleBackColor = true;
            this.rdVelocityY.CheckedChanged += new System.EventHandler(this.rdVelocityY_CheckedChanged);
            // 
            // rdVelocityX
            // 
            this.rdVelocityX.AutoSize = true;
            this.rdVelocityX.Location = new System.Drawing.Point(21, 61);
            this.rdVelocityX.Name = "rdVelocityX";
            this.rdVelocityX.Size = new System.Drawing.Size(77, 17);
            this.rdVelocityX.TabIndex = 1;
            this.rdVelocityX.Text = "X Direction";
            this.rdVelocityX.UseVisualStyleBackColor = true;
            this.rdVelocityX.CheckedChanged += new System.EventHandler(this.rdVelocityX_CheckedChanged);
            // 
            // tabArrows
            // 
            this.tabArrows.Controls.Add(this.numArrowAlpha);
            this.tabArrows.Controls.Add(this.lblArrowAlpha);
            this.tabArrows.Controls.Add(this.chkArrowSizeCoded);
            this.tabArrows.Controls.Add(this.lstArrowColor);
            this.tabArrows.Controls.Add(this.lblArrowColor);
            this.tabArrows.Controls.Add(this.numArrowSize);
            this.tabArrows.Controls.Add(this.numArrowDensity);
            this.tabArrows.Controls.Add(this.lblArrowSize);
            this.tabArrows.Controls.Add(this.lblArrowDensity);
            this.tabArrows.Controls.Add(this.chkShowArrows);
            this.tabArrows.Location = new System.Drawing.Point(4, 22);
            this.tabArrows.Name = "tabArrows";
            this.tabArrows.Padding = new System.Windows.Forms.Padding(3);
            this.tabArrows.Size = new System.Drawing.Size(194, 503);
            this.tabArrows.TabIndex = 1;
            this.tabArrows.Text = "Arrows";
            this.tabArrows.UseVisualStyleBackColor = true;
            // 
            // chkArrowSizeCoded
            // 
            this.chkArrowSizeCoded.AutoSize = true;
            this.chkArrowSizeCoded.Checked = true;
            this.chkArrowSizeCoded.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkArrowSizeCoded.Location = new System.Drawing.Point(16, 200);
            this.chkArrowSizeCoded.Name = "chkArrowSizeCoded";
            this.chkArrowSizeCoded.Size = new System.Drawing.Size(137, 17);
            this.chkArrowSizeCoded.TabIndex = 8;
            this.chkArrowSizeCoded.Text = "Length coded (velocity)";
            this.chkArrowSizeCoded.UseVisualStyleBackColor = true;
            this.chkArrowSizeCoded.CheckedChanged += new System.EventHandler(this.chkArrowSizeCoded_CheckedChanged);
            // 
            // lstArrowColor
            // 
            this.lstArrowColor.FormattingEnabled = true;
            this.lstArrowColor.Items.AddRange(new object[] {
                        "None",
                        "Velocity",
                        "X Direction",
                        "Y Direction",
                        "Z Direction",
                        "Channel 1",
                        "Channel 2"});
            this.lstArrowColor.Location = new System.Drawing.Point(61, 91);
            this.lstArrowColor.Name = "lstArrowColor";
            this.lstArrowColor.Size = new System.Drawing.Size(99, 56);
            this.lstArrowColor.TabIndex = 7;
            this.lstArrowColor.SelectedIndexChanged += new System.EventHandler(this.lstArrowColor_SelectedIndexChanged);
            // 
            // lblArrowColor
            // 
            this.lblArrowColor.AutoSize = true;
            this.lblArrowColor.Location = new System.Drawing.Point(13, 94);
            this.lblArrowColor.Name = "lblArrowColor";
            this.lblArrowColor.Size = new System.Drawing.Size(31, 13);
            this.lblArrowColor.TabIndex = 6;
            this.lblArrowColor.Text = "Color";
            // 
            // numArrowSize
            // 
            this.numArrowSize.Location = new System.Drawing.Point(61, 65);
            this.numArrowSize.Minimum = new decimal(new int[] {
                        1,
                        0,
                        0,
                        0});
            this.numArrowSize.Name = "numArrowSize";
            this.numArrowSize.Size = new System.Drawing.Size(58, 20);
            this.numArrowSize.TabIndex = 4;
            this.numArrowSize.Value = new decimal(new int[] {
                        10,
                        0,
                        0,
                        0});
            this.numArrowSize.ValueChanged += new System.EventHandler(this.numArrowSize_ValueChanged);
            // 
            // numArrowDensity
            // 
            this.numArrowDensity.Location = new System.Drawing.Point(61, 38);
            this.numArrowDensity.Maximum = new decimal(new int[] {
                        10000,
                        0,
                        0,
                        0});
            this.numArrowDensity.Name = "numArrowDensity";
            this.numArrowDensity.Size = new System.Drawing.Size(58, 20);
            this.numArrowDensity.TabIndex = 3;
            this.numArrowDensity.Value = new decimal(new int[] {
                        20,
                        0,
                        0,
                        0});
            this.numArrowDensity.ValueChanged += new System.EventHandler(this.numArrowDensity_ValueChanged);
            // 
            // lblArrowSize
            // 
            this.lblArrowSize.AutoSize = true;
            this.lblArrowSize.Location = new System.Drawing.Point(13, 67);
            this.lblArrowSize.Name = "lblArrowSize";
            this.lblArrowSize.Size = new System.Drawing.Size(27, 13);
            this.lblArrowSize.TabIndex = 2;
            this.lblArrowSize.Text = "Size";
            // 
            // lblArrowDensity
            // 
            this.lblArrowDensity.AutoSize = true;
            this.lblArrowDensity.Location = new System.Drawing.Point(13, 40);
            this.lblArrowDensity.Name = "lblArrowDensity";
            this.lblArrowDensity.Size = new System.Drawing.Size(42, 13);
            this.lblArrowDensity.TabIndex = 1;
            this.lblArrowDensity.Text = "Density";
            // 
            // chkShowArrows
            // 
            this.chkShowArrows.AutoSize = true;
            this.chkShowArrows.Checked = true;
            this.chkShowArrows.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkShowArrows.Location = new System.Drawing.Point(16, 223);
            this.chkShowArrows.Name = "chkShowArrows";
            this.chkShowArrows.Size = new System.Drawing.Size(87, 17);
            this.chkShowArrows.TabIndex = 0;
            this.chkShowArrows.Text = "Show arrows";
            this.chkShowArrows.UseVisualStyleBackColor = true;
            this.chkShowArrows.CheckedChanged += new System.EventHandler(this.chkShowArrows_CheckedChanged);
            // 
            // tabStreamlines
            // 
            this.tabStreamlines.Controls.Add(this.chkManualSeeding);
            this.tabStreamlines.Controls.Add(this.grpStyle);
            this.tabStreamlines.Controls.Add(this.grpParameters);
            this.tabStreamlines.Controls.Add(this.btnClearStreamlines);
            this.tabStreamlines.Controls.Add(this.grpIntegration);
            this.tabStreamlines.Controls.Add(this.chkShowStreamlines);
            this.tabStreamlines.Location = new System.Drawing.Point(4, 22);
            this.tabStreamlines.Name = "tabStreamlines";
            this.tabStreamlines.Size = new System.Drawing.Size(194, 503);
            this.tabStreamlines.TabIndex = 2;
            this.tabStreamlines.Text = "Streamlines";
            this.tabStreamlines.UseVisualStyleBackColor = true;
            // 
            // chkManualSeeding
            // 
            this.chkManualSeeding.AutoSize = true;
            this.chkManualSeeding.Location = new System.Drawing.Point(14, 452);
            this.chkManualSeeding.Name = "chkManualSeeding";
            this.chkManualSeeding.Size = new System.Drawing.Size(101, 17);
            this.chkManualSeeding.TabIndex = 9;
            this.chkManualSeeding.Text = "Manual seeding";
            this.chkManualSeeding.UseVisualStyleBackColor = true;
            this.chkManualSeeding.CheckedChanged += new System.EventHandler(this.chkManualSeeding_CheckedChanged);
            // 
            // grpStyle
            // 
            this.grpStyle.Controls.Add(this.numAlpha);
            this.grpStyle.Controls.Add(this.lblAlpha);
            this.grpStyle.Controls.Add(this.lblColor);
            this.grpStyle.Controls.Add(this.pnlColor);
            this.grpStyle.Controls.Add(this.pnlTextureFunction);
            this.grpStyle.Controls.Add(this.lblPeriod);
            this.grpStyle.Controls.Add(this.scrlPeriod);
            this.grpStyle.Controls.Add(this.lblGlyphSize);
            this.grpStyle.Controls.Add(this.scrlGlyphSize);
            this.grpStyle.Controls.Add(this.rdTexture);
            this.grpStyle.Controls.Add(this.rdGlyph);
            this.grpStyle.Controls.Add(this.rdTapering);
            this.grpStyle.Controls.Add(this.rdNormal);
            this.grpStyle.Location = new System.Drawing.Point(15, 207);
            this.grpStyle.Name = "grpStyle";
            this.grpStyle.Size = new System.Drawing.Size(164, 235);
            this.grpStyle.TabIndex = 8;
            this.grpStyle.TabStop = false;
            this.grpStyle.Text = "Style";
            // 
            // numAlpha
            // 
            this.numAlpha.DecimalPlaces = 2;
            this.numAlpha.Increment = new decimal(new int[] {
                        5,
                        0,
                        0,
                        131072});
            this.numAlpha.Location = new System.Drawing.Point(80, 209);
            this.numAlpha.Maximum = new decimal(new int[] {
                        1,
                        0,
                        0,
                        0});
            this.numAlpha.Name = "numAlpha";
            this.numAlpha.Size = new System.Drawing.Size(45, 20);
            this.numAlpha.TabIndex = 12;
            this.numAlpha.Value = new decimal(new int[] {
                        1,
                        0,
                        0,
                        0});
            this.numAlpha.ValueChanged += new System.EventHandler(this.numAlpha_ValueChanged);
            // 
            // lblAlpha
            // 
            this.lblAlpha.AutoSize = true;
            this.lblAlpha.Location = new System.Drawing.Point(10, 211);
            this.lblAlpha.Name = "lblAlpha";
            this.lblAlpha.Size = new System.Drawing.Size(34, 13);
            this.lblAlpha.TabIndex = 11;
            this.lblAlpha.Text = "Alpha";
            // 
            // lblColor
            // 
            this.lblColor.AutoSize = true;
            this.lblColor.Location = new System.Drawing.Point(10, 186);
            this.lblColor.Name = "lblColor";
            this.lblColor.Size = new System.Drawing.Size(31, 13);
            this.lblColor.TabIndex = 10;
            this.lblColor.Text = "Color";
            // 
            // pnlColor
            // 
            this.pnlColor.BackColor = System.Drawing.Color.White;
            this.pnlColor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlColor.Location = new System.Drawing.Point(80, 183);
            this.pnlColor.Name = "pnlColor";
            this.pnlColor.Size = new System.Drawing.Size(45, 20);
            this.pnlColor.TabIndex = 9;
            this.pnlColor.DoubleClick += new System.EventHandler(this.pnlColor_DoubleClick);
            // 
            // pnlTextureFunction
            // 
            this.pnlTextureFunction.Controls.Add(this.rdTextureF2);
            this.pnlTextureFunction.Controls.Add(this.rdTextureF1);
            this.pnlTextureFunction.Location = new System.Drawing.Point(25, 158);
            this.pnlTextureFunction.Name = "pnlTextureFunction";
            this.pnlTextureFunction.Size = new System.Drawing.Size(133, 19);
            this.pnlTextureFunction.TabIndex = 8;
            // 
            // rdTextureF2
            // 
            this.rdTextureF2.AutoSize = true;
            this.rdTextureF2.Location = new System.Drawing.Point(55, 1);
            this.rdTextureF2.Name = "rdTextureF2";
            this.rdTextureF2.Size = new System.Drawing.Size(45, 17);
            this.rdTextureF2.TabIndex = 1;
            this.rdTextureF2.Text = "f2(x)";
            this.rdTextureF2.UseVisualStyleBackColor = true;
            // 
            // rdTextureF1
            // 
            this.rdTextureF1.AutoSize = true;
            this.rdTextureF1.Checked = true;
            this.rdTextureF1.Location = new System.Drawing.Point(4, 1);
            this.rdTextureF1.Name = "rdTextureF1";
            this.rdTextureF1.Size = new System.Drawing.Size(45, 17);
            this.rdTextureF1.TabIndex = 0;
            this.rdTextureF1.TabStop = true;
            this.rdTextureF1.Text = "f1(x)";
            this.rdTextureF1.UseVisualStyleBackColor = true;
            this.rdTextureF1.CheckedChanged += new System.EventHandler(this.rdTextureF1_CheckedChanged);
            // 
            // lblPeriod
            // 
            this.lblPeriod.AutoSize = true;
            this.lblPeriod.Location = new System.Drawing.Point(22, 140);
            this.lblPeriod.Name = "lblPeriod";
            this.lblPeriod.Size = new System.Drawing.Size(37, 13);
            this.lblPeriod.TabIndex = 7;
            this.lblPeriod.Text = "Period";
            // 
            // scrlPeriod
            // 
            this.scrlPeriod.Location = new System.Drawing.Point(61, 138);
            this.scrlPeriod.Minimum = 1;
            this.scrlPeriod.Name = "scrlPeriod";
            this.scrlPeriod.Size = new System.Drawing.Size(80, 17);
            this.scrlPeriod.TabIndex = 6;
            this.scrlPeriod.Value = 50;
            this.scrlPeriod.Scroll += new System.Windows.Forms.ScrollEventHandler(this.scrlPeriod_Scroll);
            // 
            // lblGlyphSize
            // 
            this.lblGlyphSize.AutoSize = true;
            this.lblGlyphSize.Location = new System.Drawing.Point(22, 90);
            this.lblGlyphSize.Name = "lblGlyphSize";
            this.lblGlyphSize.Size = new System.Drawing.Size(27, 13);
            this.lblGlyphSize.TabIndex = 5;
            this.lblGlyphSize.Text = "Size";
            // 
            // scrlGlyphSize
            // 
            this.scrlGlyphSize.Location = new System.Drawing.Point(61, 88);
            this.scrlGlyphSize.Minimum = 1;
            this.scrlGlyphSize.Name = "scrlGlyphSize";
            this.scrlGlyphSize.Size = new System.Drawing.Size(80, 17);
            this.scrlGlyphSize.TabIndex = 4;
            this.scrlGlyphSize.Value = 10;
            this.scrlGlyphSize.Scroll += new System.Windows.Forms.ScrollEventHandler(this.scrlGlyphSize_Scroll);
            // 
            // rdTexture
            // 
            this.rdTexture.AutoSize = true;
            this.rdTexture.Location = new System.Drawing.Point(6, 118);
            this.rdTexture.Name = "rdTexture";
            this.rdTexture.Size = new System.Drawing.Size(61, 17);
            this.rdTexture.TabIndex = 3;
            this.rdTexture.Text = "Texture";
            this.rdTexture.UseVisualStyleBackColor = true;
            this.rdTexture.CheckedChanged += new System.EventHandler(this.rdTexture_CheckedChanged);
            // 
            // rdGlyph
            // 
            this.rdGlyph.AutoSize = true;
            this.rdGlyph.Location = new System.Drawing.Point(6, 68);
            this.rdGlyph.Name = "rdGlyph";
            this.rdGlyph.Size = new System.Drawing.Size(96, 17);
            this.rdGlyph.TabIndex = 2;
            this.rdGlyph.TabStop = true;
            this.rdGlyph.Text = "Glyph Mapping";
            this.rdGlyph.UseVisualStyleBackColor = true;
            this.rdGlyph.CheckedChanged += new System.EventHandler(this.rdGlyph_CheckedChanged);
            // 
            // rdTapering
            // 
            this.rdTapering.AutoSize = true;
            this.rdTapering.Location = new System.Drawing.Point(6, 44);
            this.rdTapering.Name = "rdTapering";
            this.rdTapering.Size = new System.Drawing.Size(67, 17);
            this.rdTapering.TabIndex = 1;
            this.rdTapering.Text = "Tapering";
            this.rdTapering.UseVisualStyleBackColor = true;
            this.rdTapering.CheckedChanged += new System.EventHandler(this.rdTapering_CheckedChanged);
            // 
            // rdNormal
            // 
            this.rdNormal.AutoSize = true;
            this.rdNormal.Checked = true;
            this.rdNormal.Location = new System.Drawing.Point(7, 20);
            this.rdNormal.Name = "rdNormal";
            this.rdNormal.Size = new System.Drawing.Size(58, 17);
            this.rdNormal.TabIndex = 0;
            this.rdNormal.TabStop = true;
            this.rdNormal.Text = "Normal";
            this.rdNormal.UseVisualStyleBackColor = true;
            this.rdNormal.CheckedChanged += new System.EventHandler(this.rdNormal_CheckedChanged);
            // 
            // grpParameters
            // 
            this.grpParameters.Controls.Add(this.numDtest);
            this.grpParameters.Controls.Add(this.numDsep);
            this.grpParameters.Controls.Add(this.btnUpdate);
            this.grpParameters.Controls.Add(this.numDt);
            this.grpParameters.Controls.Add(this.lblDtest);
            this.grpParameters.Controls.Add(this.lblDsep);
            this.grpParameters.Controls.Add(this.lblDt);
            this.grpParameters.Location = new System.Drawing.Point(15, 75);
            this.grpParameters.Name = "grpParameters";
            this.grpParameters.Size = new System.Drawing.Size(164, 126);
            this.grpParameters.TabIndex = 2;
            this.grpParameters.TabStop = false;
            this.grpParameters.Text = "Parameters";
            // 
            // numDtest
            // 
            this.numDtest.Location = new System.Drawing.Point(63, 71);
            this.numDtest.Minimum = new decimal(new int[] {
                        1,
                        0,
                        0,
                        0});
            this.numDtest.Name = "numDtest";
            this.numDtest.Size = new System.Drawing.Size(50, 20);
            this.numDtest.TabIndex = 7;
            this.numDtest.Value = new decimal(new int[] {
                        50,
                        0,
                        0,
                        0});
            // 
            // numDsep
            // 
            this.numDsep.Increment = new decimal(new int[] {
                        10,
                        0,
                        0,
                        0});
            this.numDsep.Location = new System.Drawing.Point(63, 46);
            this.numDsep.Maximum = new decimal(new int[] {
                        500,
                        0,
                        0,
                        0});
            this.numDsep.Minimum = new decimal(new int[] {
                        1,
                        0,
                        0,
                        0});
            this.numDsep.Name = "numDsep";
            this.numDsep.Size = new System.Drawing.Size(50, 20);
            this.numDsep.TabIndex = 6;
            this.numDsep.Value = new decimal(new int[] {
                        50,
                        0,
                        0,
                        0});
            // 
            // btnUpdate
            // 
            this.btnUpdate.Location = new System.Drawing.Point(9, 97);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Size = new System.Drawing.Size(69, 23);
            this.btnUpdate.TabIndex = 6;
            this.btnUpdate.Text = "Update";
            this.btnUpdate.UseVisualStyleBackColor = true;
            this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
            // 
            // numDt
            // 
            this.numDt.Increment = new decimal(new int[] {
                        10,
                        0,
                        0,
                        0});
            this.numDt.Location = new System.Drawing.Point(63, 20);
            this.numDt.Maximum = new decimal(new int[] {
                        1000,
                        0,
                        0,
                        0});
            this.numDt.Minimum = new decimal(new int[] {
                        1,
                        0,
                        0,
                        0});
            this.numDt.Name = "numDt";
            this.numDt.Size = new System.Drawing.Size(50, 20);
            this.numDt.TabIndex = 5;
            this.numDt.Value = new decimal(new int[] {
                        100,
                        0,
                        0,
                        0});
            this.numDt.ValueChanged += new System.EventHandler(this.numDt_ValueChanged);
            // 
            // lblDtest
            // 
            this.lblDtest.AutoSize = true;
            this.lblDtest.Location = new System.Drawing.Point(6, 73);
            this.lblDtest.Name = "lblDtest";
            this.lblDtest.Size = new System.Drawing.Size(47, 13);
            this.lblDtest.TabIndex = 4;
            this.lblDtest.Text = "dtest (%)";
            // 
            // lblDsep
            // 
            this.lblDsep.AutoSize = true;
            this.lblDsep.Location = new System.Drawing.Point(6, 48);
            this.lblDsep.Name = "lblDsep";
            this.lblDsep.Size = new System.Drawing.Size(55, 13);
            this.lblDsep.TabIndex = 2;
            this.lblDsep.Text = "dsep (1/x)";
            // 
            // lblDt
            // 
            this.lblDt.AutoSize = true;
            this.lblDt.Location = new System.Drawing.Point(6, 22);
            this.lblDt.Name = "lblDt";
            this.lblDt.Size = new System.Drawing.Size(41, 13);
            this.lblDt.TabIndex = 0;
            this.lblDt.Text = "dt (1/x)";
            // 
            // btnClearStreamlines
            // 
            this.btnClearStreamlines.Enabled = false;
            this.btnClearStreamlines.Location = new System.Drawing.Point(121, 448);
            this.btnClearStreamlines.Name = "btnClearStreamlines";
            this.btnClearStreamlines.Size = new System.Drawing.Size(56, 23);
            this.btnClearStreamlines.TabIndex = 4;
            this.btnClearStreamlines.Text = "Clear";
            this.btnClearStreamlines.UseVisualStyleBackColor = true;
            this.btnClearStreamlines.Click += new System.EventHandler(this.btnClearStreamlines_Click);
            // 
            // grpIntegration
            // 
            this.grpIntegration.Controls.Add(this.rdRungeKuttaIntegration);
            this.grpIntegration.Controls.Add(this.rdEulerIntegration);
            this.grpIntegration.Location = new System.Drawing.Point(15, 3);
            this.grpIntegration.Name = "grpIntegration";
            this.grpIntegration.Size = new System.Drawing.Size(164, 66);
            this.grpIntegration.TabIndex = 1;
            this.grpIntegration.TabStop = false;
            this.grpIntegration.Text = "Integration";
            // 
            // rdRungeKuttaIntegration
            // 
            this.rdRungeKuttaIntegration.AutoSize = true;
            this.rdRungeKuttaIntegration.Location = new System.Drawing.Point(7, 43);
            this.rdRungeKuttaIntegration.Name = "rdRungeKuttaIntegration";
            this.rdRungeKuttaIntegration.Size = new System.Drawing.Size(85, 17);
            this.rdRungeKuttaIntegration.TabIndex = 1;
            this.rdRungeKuttaIntegration.Text = "Runge-Kutta";
            this.rdRungeKuttaIntegration.UseVisualStyleBackColor = true;
            this.rdRungeKuttaIntegration.CheckedChanged += new System.EventHandler(this.rdRungeKuttaIntegration_CheckedChanged);
            // 
            // rdEulerIntegration
            // 
            this.rdEulerIntegration.AutoSize = true;
            this.rdEulerIntegration.Checked = true;
            this.rdEulerIntegration.Location = new System.Drawing.Point(7, 20);
            this.rdEulerIntegration.Name = "rdEulerIntegration";
            this.rdEulerIntegration.Size = new System.Drawing.Size(49, 17);
            this.rdEulerIntegration.TabIndex = 0;
            this.rdEulerIntegration.TabStop = true;
            this.rdEulerIntegration.Text = "Euler";
            this.rdEulerIntegration.UseVisualStyleBackColor = true;
            // 
            // chkShowStreamlines
            // 
            this.chkShowStreamlines.AutoSize = true;
            this.chkShowStreamlines.Checked = true;
            this.chkShowStreamlines.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkShowStreamlines.Location = new System.Drawing.Point(14, 475);
            this.chkShowStreamlines.Name = "chkShowStreamlines";
            this.chkShowStreamlines.Size = new System.Drawing.Size(108, 17);
            this.chkShowStreamlines.TabIndex = 0;
            this.chkShowStreamlines.Text = "Show streamlines";
            this.chkShowStreamlines.UseVisualStyleBackColor = true;
            this.chkShowStreamlines.CheckedChanged += new System.EventHandler(this.chkShowStreamlines_CheckedChanged);
            // 
            // btnDefineColors
            // 
            this.btnDefineColors.Location = new System.Drawing.Point(21, 538);
            this.btnDefineColors.Name = "btnDefineColors";
            this.btnDefineColors.Size = new System.Drawing.Size(114, 23);
            this.btnDefineColors.TabIndex = 7;
            this.btnDefineColors.Text = "Define Colors";
            this.btnDefineColors.UseVisualStyleBackColor = true;
            this.btnDefineColors.Click += new System.EventHandler(this.btnDefineColors_Click);
            // 
            // panel
            // 
            this.panel.Controls.Add(this.btnReset);
            this.panel.Controls.Add(this.btnOpen);
            this.panel.Controls.Add(this.btnDefineColors);
            this.panel.Controls.Add(this.tabControl);
            this.panel.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel.Location = new System.Drawing.Point(0, 24);
            this.panel.Name = "panel";
            this.panel.Size = new System.Drawing.Size(205, 639);
            this.panel.TabIndex = 3;
            // 
            // btnReset
            // 
            this.btnReset.Location = new System.Drawing.Point(22, 598);
            this.btnReset.Name = "btnReset";
            this.btnReset.Size = new System.Drawing.Size(114, 23);
            this.btnReset.TabIndex = 9;
            this.btnReset.Text = "Reset View";
            this.btnReset.UseVisualStyleBackColor = true;
            this.btnReset.Click += new System.EventHandler(this.btnReset_Click);
            // 
            // btnOpen
            // 
            this.btnOpen.Location = new System.Drawing.Point(22, 568);
            this.btnOpen.Name = "btnOpen";
            this.btnOpen.Size = new System.Drawing.Size(114, 23);
            this.btnOpen.TabIndex = 8;
            this.btnOpen.Text = "Open Data";
            this.btnOpen.UseVisualStyleBackColor = true;
            this.btnOpen.Click += new System.EventHandler(this.btnOpen_Click);
            // 
            // lblArrowAlpha
            // 
            this.lblArrowAlpha.AutoSize = true;
            this.lblArrowAlpha.Location = new System.Drawing.Point(13, 156);
            this.lblArrowAlpha.Name = "lblArrowAlpha";
            this.lblArrowAlpha.Size = new System.Drawing.Size(34, 13);
            this.lblArrowAlpha.TabIndex = 9;
            this.lblArrowAlpha.Text = "Alpha";
            // 
            // numArrowAlpha
            // 
            this.numArrowAlpha.DecimalPlaces = 2;
            this.numArrowAlpha.Increment = new decimal(new int[] {
                        1,
                        0,
                        0,
                        131072});
            this.numArrowAlpha.Location = new System.Drawing.Point(61, 154);
            this.numArrowAlpha.Maximum = new decimal(new int[] {
                        1,
                        0,
                        0,
                        0});
            this.numArrowAlpha.Name = "numArrowAlpha";
            this.numArrowAlpha.Size = new System.Drawing.Size(58, 20);
            this.numArrowAlpha.TabIndex = 10;
            this.numArrowAlpha.Value = new decimal(new int[] {
                        1,
                        0,
                        0,
                        0});
            this.numArrowAlpha.ValueChanged += new System.EventHandler(this.numArrowAlpha_ValueChanged);
            // 
            // MainForm
            // 
            this.ClientSize = new System.Drawing.Size(785, 663);
            this.Controls.Add(this.panel);
            this.Controls.Add(this.openGLControl);
            this.Controls.Add(this.menu);
            this.MainMenuStrip = this.menu;
            this.Name = "MainForm";
            this.Text = "Flow Visualization";
            this.menu.ResumeLayout(false);
            this.menu.PerformLayout();
            this.tabControl.ResumeLayout(false);
            this.tabBackground.ResumeLayout(false);
            this.tabBackground.PerformLayout();
            this.tabArrows.ResumeLayout(false);
            this.tabArrows.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numArrowSize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numArrowDensity)).EndInit();
            this.tabStreamlines.ResumeLayout(false);
            this.tabStreamlines.PerformLayout();
            this.grpStyle.ResumeLayout(false);
            this.grpStyle.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numAlpha)).EndInit();
            this.pnlTextureFunction.ResumeLayout(false);
            this.pnlTextureFunction.PerformLayout();
            this.grpParameters.ResumeLayout(false);
            this.grpParameters.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numDtest)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numDsep)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numDt)).EndInit();
            this.grpIntegration.ResumeLayout(false);
            this.grpIntegration.PerformLayout();
            this.panel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numArrowAlpha)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        
        /// <summary>
        /// MainForm
        /// </summary>
        public MainForm(FlowData data) {
            // These fields are set before InitializeComponent because setting ClientSize there can
            // raise OnResize, and SetView reads m_zoom and m_translation.
            m_lastMousePos = new Vector2i();
            m_zoom = 1;
            m_translation = new Vector3f(0f, 0f, 0f);
            InitializeComponent();
            this.openGLControl.InitializeContexts();
            m_flowData = data;
            this.openGLControl.MouseWheel += new MouseEventHandler(this.openGLControl_MouseWheel);
            this.openGLControl.MouseMove += new MouseEventHandler(this.openGLControl_MouseMove);
            this.openGLControl.MouseDown += new MouseEventHandler(this.openGLControl_MouseDown);
            this.openGLControl.MouseClick += new MouseEventHandler(this.openGLControl_MouseClick);
            this.openGLControl.Paint += new PaintEventHandler(this.openGLControl_Paint);
            Tao.OpenGl.Gl.IsExtensionSupported("GL_ARB_vertex_buffer_object");
            Tao.OpenGl.Gl.ReloadFunctions();
            Tao.OpenGl.Gl.glShadeModel(Tao.OpenGl.Gl.GL_SMOOTH);
            Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_DEPTH_TEST);
            Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_CULL_FACE);
            Tao.OpenGl.Gl.glCullFace(Tao.OpenGl.Gl.GL_FRONT);
            // The renderer is created only after the context exists and GL functions are reloaded,
            // since it is built on that context. ColorForm needs the renderer, so it comes after.
            m_renderer = new Renderer(m_flowData);
            m_renderer.SetActiveBackground(0);
            m_colorForm = new ColorForm(m_renderer, this);
            // Setting the index raises SelectedIndexChanged, which calls the renderer, so this
            // must follow its creation. Index 0 ("None") reaches the renderer as -1.
            lstArrowColor.SelectedIndex = 0;
            setStreamlineParameters();
            // This runs last because it needs the final sizes of the panel and the GL control.
            ResetView();
        }
        
        private void openGLControl_MouseClick(object sender, MouseEventArgs e) {
            // Seeds are placed only on the Streamlines tab (index 2) and only in manual seeding
            // mode.
            if ((e.Button == System.Windows.Forms.MouseButtons.Left)
                        && ((tabControl.SelectedIndex == 2)
                        && chkManualSeeding.Checked)) {
                int w = this.openGLControl.Width;
                int h = this.openGLControl.Height;
                if (h == 0) {
                    h = 1;
                }
                float ratio = w / ((float)(h));
                // Y is not inverted, because SetView flips the y axis so data y grows downward
                // like window y.
                float y = (float)e.Y / h;
                // This maps the click into the unit data square, centred horizontally like the
                // view. For example, with w=800 and h=600, a click at (400,300) gives
                // x=(400-100)/600=0.5 and y=0.5, the data centre.
                float x = (e.X - ((w - h) * 0.5f)) / h;
                // The translation is scaled by the aspect ratio to match the eye offset that
                // SetView passes to gluLookAt.
                x += m_translation.X * ratio;
                y -= m_translation.Y;
                // (y*z - (z-1)/2) equals (y-0.5)*z + 0.5, so zoom scales about the data centre. At
                // zoom 1 the offset is 0.
                float offset = ((((float)(m_zoom)) - 1f) * 0.5f);
                y = ((y * ((float)(this.m_zoom))) - offset);
                x = ((x * ((float)(this.m_zoom))) - offset);
                m_renderer.AddStreamline(new Vector3f(x, y, 0f));
                this.Invalidate();
                this.Refresh();
            }
        }
        
        private void openGLControl_MouseDown(object sender, MouseEventArgs e) {
            m_lastMousePos.X = e.X;
            m_lastMousePos.Y = e.Y;
        }
        
        private void openGLControl_MouseMove(object sender, MouseEventArgs e) {
            if ((e.Button != System.Windows.Forms.MouseButtons.None)) {
                // X is negated and Y is not, so the content follows the drag in the flipped-y
                // view.
                int deltaX = -(e.X - m_lastMousePos.X);
                int deltaY = (e.Y - m_lastMousePos.Y);
                // Only the middle button pans. Other buttons just track the position and redraw.
                if ((e.Button == System.Windows.Forms.MouseButtons.Middle)) {
                    // Translation is kept as a fraction of the control size. This makes it
                    // independent of the window size and scales it by the view extent in SetView.
                    m_translation.X += (float)deltaX / this.openGLControl.Width;
                    m_translation.Y += (float)deltaY / this.openGLControl.Height;
                }
                m_lastMousePos.X = e.X;
                m_lastMousePos.Y = e.Y;
                SetView();
            }
        }
        
        private void openGLControl_MouseWheel(object sender, MouseEventArgs e) {
            // One wheel notch of 120 multiplies m_zoom by 10^0.24, about 1.74. A larger m_zoom
            // widens the ortho extent, so wheeling forward shows more of the data.
            m_zoom = (m_zoom * System.Math.Pow(10, (e.Delta / 500d)));
            SetView();
        }
        
        private void openGLControl_Paint(object sender, PaintEventArgs e) {
            Tao.OpenGl.Gl.glClear((Tao.OpenGl.Gl.GL_COLOR_BUFFER_BIT | Tao.OpenGl.Gl.GL_DEPTH_BUFFER_BIT));
            Tao.OpenGl.Gl.glClearColor(0f, 0f, 0f, 0f);
            if (((m_flowData != null) 
                        && (m_flowData.ChannelCount > 0))) {
                // Push/pop keeps the translation from accumulating across paints on the modelview
                // set by SetView.
                Tao.OpenGl.Gl.glPushMatrix();
                // This shifts the unit data square so its centre lands on the view origin.
                Tao.OpenGl.Gl.glTranslatef(-0.5f, -0.5f, 0f);
                // Depth testing is disabled, so draw order decides layering: background, then
                // streamlines, then arrows on top.
                if (chkShowBackground.Checked) {
                    m_renderer.RenderBackground();
                }
                if (chkShowStreamlines.Checked) {
                    m_renderer.RenderStreamlines();
                }
                if (chkShowArrows.Checked) {
                    // Dividing by zoom keeps arrows the same size on screen at any zoom.
                    m_renderer.RenderArrows(((int)(numArrowDensity.Value)), (((float)(numArrowSize.Value)) / ((float)(m_zoom))));
                }
                Tao.OpenGl.Gl.glPopMatrix();
            }
            Tao.OpenGl.Gl.glFlush();
        }
        
        protected override void OnResize(EventArgs e) {
            base.OnResize(e);
            SetView();
        }
        
        private void SetView(int w, int h) {
            Tao.OpenGl.Gl.glViewport(0, 0, w, h);
            Tao.OpenGl.Gl.glMatrixMode(Tao.OpenGl.Gl.GL_PROJECTION);
            Tao.OpenGl.Gl.glLoadIdentity();
            // The viewport above still uses the real height. Only the division is guarded against
            // zero.
            if (h == 0) {
                h = 1;
            }
            // The zoom is folded into both extents, so a zoom of 2 shows twice the data width and
            // height.
            double aspectRatio = (double)w / h * m_zoom;
            double yzoom = this.m_zoom;
            Tao.OpenGl.Gl.glOrtho(
                        (-aspectRatio * 0.5), 
                        (aspectRatio * 0.5), 
                        (-yzoom * 0.5), 
                        (yzoom * 0.5), 
                        10.0, 
                        -10.0);
            Tao.OpenGl.Gl.glMatrixMode(Tao.OpenGl.Gl.GL_MODELVIEW);
            Tao.OpenGl.Gl.glLoadIdentity();
            // The eye sits at z=1 straight above the translated point, looking down -z with +y up.
            Tao.OpenGl.Glu.gluLookAt(
                        (m_translation.X * aspectRatio), 
                        (m_translation.Y * yzoom), 
                        1.0, 
                        (m_translation.X * aspectRatio), 
                        (m_translation.Y * yzoom), 
                        0, 
                        0.0, 
                        1.0, 
                        0.0);
            // This flips y so that data rows and mouse coordinates share the same downward
            // direction.
            Tao.OpenGl.Gl.glScalef(1.0f, (-1.0f), 1.0f);
            this.Invalidate();
            this.Refresh();
        }
        
        private void SetView() {
            SetView(this.openGLControl.Width, this.openGLControl.Height);
        }
        
        private void OpenFile() {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.InitialDirectory = Application.StartupPath;
            ofd.Filter = "Dat files (*.dat)|*.dat|All files (*.*)|*.*";
            ofd.Title = "Select data file";
            if ((ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)) {
                // Old transfer functions are removed before loading, so reloads do not pile them
                // up.
                m_colorForm.DeleteAllTransferFunctions();
                string filename = ofd.FileName;
                // LoadFromFile takes the name without its extension. A dot at position 0 is kept.
                int pos = filename.LastIndexOf('.');
                if ((pos > 0)) {
                    filename = filename.Substring(0, pos);
                }
                if (m_flowData.LoadFromFile(filename)) {
                    // Remove the directory from the filename
                    pos = filename.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
                    if ((pos > 0)) {
                        filename = filename.Substring((pos + 1));
                    }
                    this.Text = ("Flow Vis - " + filename);
                    // Setup the transfer functions
                    m_flowData.VelocityTransfer = m_colorForm.CreateTransferFunction("Velocity");
                    // Channels 0 to 2 are the X, Y and Z flow components. The extra channels are
                    // numbered from 1.
                    m_flowData.GetChannel(0).Transfer = m_colorForm.CreateTransferFunction("X flow");
                    m_flowData.GetChannel(1).Transfer = m_colorForm.CreateTransferFunction("Y flow");
                    m_flowData.GetChannel(2).Transfer = m_colorForm.CreateTransferFunction("Z flow");
                    // For example, with ChannelCount 5, channels 3 and 4 get "Channel 1" and
                    // "Channel 2".
                    for (int i = 1; i <= m_flowData.ChannelCount - 3; i++) {
                        m_flowData.GetChannel((i + 2)).Transfer = m_colorForm.CreateTransferFunction(("Channel " + i));
                    }
                    m_renderer.UpdateTransfers();
                }
                else {
                    this.Text = "Flow Vis";
                    System.Windows.Forms.MessageBox.Show("Couldn\'t load data-file or grid file.");
                    m_flowData.Release();
                }
                // Recompute and upload all resources depending on the flow data
                m_renderer.UpdateResources();
                updateLines();
            }
            ofd.Dispose();
            this.Invalidate();
            this.Refresh();
        }
        
        private void RefreshWindow() {
            this.openGLControl.Refresh();
        }
        
        private void btnOpen_Click(object sender, EventArgs e) {
            OpenFile();
        }
        
        private void openMenuItem_Click(object sender, EventArgs e) {
            OpenFile();
        }
        
        private void rdVelocity_CheckedChanged(object sender, EventArgs e) {
            // Background indices are 0 for velocity, 1 to 3 for X/Y/Z, and 4 and 5 for channels 1
            // and 2. These match the arrow color list shifted by one.
            m_renderer.SetActiveBackground(0);
            RefreshWindow();
        }
        
        private void rdVelocityX_CheckedChanged(object sender, EventArgs e) {
            m_renderer.SetActiveBackground(1);
            RefreshWindow();
        }
        
        private void rdVelocityY_CheckedChanged(object sender, EventArgs e) {
            m_renderer.SetActiveBackground(2);
            RefreshWindow();
        }
        
        private void rdVelocityZ_CheckedChanged(object sender, EventArgs e) {
            m_renderer.SetActiveBackground(3);
            RefreshWindow();
        }
        
        private void rdChannel1_CheckedChanged(object sender, EventArgs e) {
            m_renderer.SetActiveBackground(4);
            RefreshWindow();
        }
        
        private void rdChannel2_CheckedChanged(object sender, EventArgs e) {
            m_renderer.SetActiveBackground(5);
            RefreshWindow();
        }
        
        private void btnDefineColors_Click(object sender, EventArgs e) {
            m_colorForm.ShowDialog();
        }
        
        private void resetTransformationToolStripMenuItem_Click(object sender, EventArgs e) {
            ResetView();
        }
        
        private void btnReset_Click(object sender, EventArgs e) {
            ResetView();
        }

        private void ResetView()
        {
            // The panel overlays the left side of the full-width GL control. Shifting by half its
            // width centres the data in the uncovered area. For example, 205 / 785 gives a shift
            // of about -0.13.
            m_translation.X = (-0.5f * this.panel.Width) / this.openGLControl.Width;
            m_translation.Y = 0f;
            m_zoom = 1;
            SetView();
        }
        
        private void chkShowArrows_CheckedChanged(object sender, EventArgs e) {
            RefreshWindow();
        }
        
        private void chkShowBackground_CheckedChanged(object sender, EventArgs e) {
            RefreshWindow();
        }
        
        private void chkShowStreamlines_CheckedChanged(object sender, EventArgs e) {
            this.Invalidate();
            this.Refresh();
        }
        
        private void numArrowSize_ValueChanged(object sender, EventArgs e) {
            if (this.chkShowArrows.Checked) {
                RefreshWindow();
            }
        }
        
        private void numArrowDensity_ValueChanged(object sender, EventArgs e) {
            if (this.chkShowArrows.Checked) {
                RefreshWindow();
            }
        }
        
        private void lstArrowColor_SelectedIndexChanged(object sender, EventArgs e) {
            // The list order puts "None" first. Subtracting one gives -1 for none and aligns the
            // other entries with the background indices.
            m_renderer.SetActiveArrowColor((this.lstArrowColor.SelectedIndex - 1));
            RefreshWindow();
        }
        
        private void chkUseTransfer_CheckedChanged(object sender, EventArgs e) {
            m_renderer.EnableTransferForBackground(this.chkUseTransfer.Checked);
            RefreshWindow();
        }
        
        private void chkArrowSizeCoded_CheckedChanged(object sender, EventArgs e) {
            m_renderer.EnableArrowSizeCoding(this.chkArrowSizeCoded.Checked);
            RefreshWindow();
        }
        
        private void numArrowAlpha_ValueChanged(object sender, EventArgs e) {
            m_renderer.SetArrowAlpha(((float)(numArrowAlpha.Value)));
            RefreshWindow();
        }
        
        private void btnClearStreamlines_Click(object sender, EventArgs e) {
            m_renderer.ClearStreamlines();
            RefreshWindow();
        }
        
        /// <summary>
        /// This handler is attached only to the Runge-Kutta button. Because switching to Euler
        /// unchecks it, it also covers the Euler choice.
        /// </summary>
        private void rdRungeKuttaIntegration_CheckedChanged(object sender, EventArgs e) {
            // Update streamline parameters
            setStreamlineParameters();
            if (!chkManualSeeding.Checked) {
                updateLines();
            }
        }
        
        /// <summary>
        /// A new dt reaches the renderer at once, but lines are regenerated only by Update or
        /// another call to updateLines.
        /// </summary>
        private void numDt_ValueChanged(object sender, EventArgs e) {
            // Update parameters
            setStreamlineParameters();
        }
        
        private void setStreamlineParameters() {
            // The control holds the reciprocal of the step, so 100 gives dt = 0.01.
            m_renderer.SetStreamlineParameters(rdRungeKuttaIntegration.Checked, (1f / ((float)(numDt.Value))));
        }
        
        private void updateLines() {
            // Nothing is regenerated while streamlines are hidden.
            if (chkShowStreamlines.Checked) {
                if (!chkManualSeeding.Checked) {
                    // For example, dsep 50 gives 0.02 and dtest 50% gives 0.5. Both controls take
                    // effect only here.
                    m_renderer.GenerateEvenlySpacedStreamlines((1f / ((float)(numDsep.Value))), (((float)(numDtest.Value)) * 0.01f));
                }
                else {
                    m_renderer.ClearStreamlines();
                }
                RefreshWindow();
            }
        }
        
        private void chkManualSeeding_CheckedChanged(object sender, EventArgs e) {
            updateLines();
            if (chkManualSeeding.Checked) {
                btnClearStreamlines.Enabled = true;
            }
            else {
                btnClearStreamlines.Enabled = false;
            }
        }
        
        private void btnUpdate_Click(object sender, EventArgs e) {
            updateLines();
        }

        private void rdNormal_CheckedChanged(object sender, EventArgs e)
        {
            // Unchecking a button also raises CheckedChanged. The guard applies only the newly
            // selected style.
            if (rdNormal.Checked) {
                m_renderer.SetStreamlineStyle(Renderer.StreamlineStyle.NORMAL);
                RefreshWindow();
            }
        }
        
        private void rdTapering_CheckedChanged(object sender, EventArgs e) {
            if (rdTapering.Checked) {
                m_renderer.SetStreamlineStyle(Renderer.StreamlineStyle.TAPERING);
                RefreshWindow();
            }
        }
        
        private void rdGlyph_CheckedChanged(object sender, EventArgs e) {
            if (rdGlyph.Checked) {
                m_renderer.SetStreamlineStyle(Renderer.StreamlineStyle.GLYPH);
                RefreshWindow();
            }
        }
        
        private void rdTexture_CheckedChanged(object sender, EventArgs e) {
            if (rdTexture.Checked) {
                m_renderer.SetStreamlineStyle(Renderer.StreamlineStyle.TEXTURE);
                RefreshWindow();
            }
        }
        
        /// <summary>
        /// One handler on F1 is enough, because selecting F2 unchecks F1 and raises this event.
        /// </summary>
        private void rdTextureF1_CheckedChanged(object sender, EventArgs e) {
            setStreamlineStyle();
        }
        
        private void scrlPeriod_Scroll(object sender, ScrollEventArgs e) {
            setStreamlineStyle();
        }
        
        private void scrlGlyphSize_Scroll(object sender, ScrollEventArgs e) {
            setStreamlineStyle();
        }
        
        private void setStreamlineStyle() {
            Color c = pnlColor.BackColor;
            Vector3f texColor = new Vector3f(c.R / 255f, c.G / 255f, c.B / 255f);
            // A scroll value of 10 gives a glyph size of 1.0. The color bytes are mapped to the 0
            // to 1 range.
            m_renderer.SetStreamlineStyleParameters((scrlGlyphSize.Value * 0.1f), scrlPeriod.Value, rdTextureF2.Checked, texColor, ((float)(numAlpha.Value)));
            RefreshWindow();
        }
        
        private void pnlColor_DoubleClick(object sender, EventArgs e) {
            // Show the color dialog
            if (colorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                // Get the selected color
                pnlColor.BackColor = colorDialog.Color;
            }
            // This is sent even when the dialog is cancelled. That resends the unchanged color.
            setStreamlineStyle();
        }
        
        private void numAlpha_ValueChanged(object sender, EventArgs e) {
            setStreamlineStyle();
        }
    }
}
