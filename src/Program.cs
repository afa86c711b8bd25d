using System;
using System.Windows.Forms;
using FlowVis.Rendering;
using FlowVis.Data;
using Tao.OpenGl;
using FlowVis.Gui;

namespace FlowVis
{         
    /// <summary>
    /// The main entry point
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            FlowData data = new FlowData();
           
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm(data));

            // Cleanup
            ShaderManager.GetInstance().Dispose();
        }
    }
}
