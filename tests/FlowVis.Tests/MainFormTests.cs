using System.Windows.Forms;
using Xunit;

namespace FlowVis.Tests
{
    /// <summary>
    /// The jobs as the main window runs them.
    /// </summary>
    public class MainFormTests
    {
        [Fact]
        public void StartOpensMainWindow()
        {
            UiThread.Run(form =>
            {
                Assert.Equal("Flow Visualization", form.Text);
                TabControl tabs = UiThread.Field<TabControl>(form, "tabControl");
                Assert.Equal(new[] { "Background", "Arrows", "Streamlines" }, new[] { tabs.TabPages[0].Text, tabs.TabPages[1].Text, tabs.TabPages[2].Text });
                Assert.NotNull(UiThread.Field<FlowVis.Rendering.Renderer>(form, "m_renderer"));
            });
        }
    }
}
