/*
 * Checks the start-up layout of MainForm. The Product Line tree shows Templates and Models, the
 * properties window is docked right, and the server explorer is already disposed. The Product Line
 * folder is then moved aside to check that the tree starts empty, and finally moves it back so
 * later tests find it.
 */
using System.IO;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using Xunit;

namespace LatticeFrameworkStudio.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsProductLineAndPropertiesWithServerExplorerClosedForWantOfALicence()
        {
            TestEnvironment.OnUiThread(() =>
            {
                TestEnvironment.ResetConfig();
                using (MainForm form = new MainForm())
                {
                    form.Show();
                    TreeView tree = TestEnvironment.ProductLine(form);
                    Assert.Equal("Product Line", tree.Nodes[0].Text);
                    Assert.NotNull(tree.Nodes[0].Nodes["Templates"]);
                    Assert.NotNull(tree.Nodes[0].Nodes["Models"]);
                    Assert.Equal(DockState.DockRight, form.PropertiesWindow.DockState);
                    // TestEnvironment.Field returns the form's explorer instance, which must
                    // already be disposed once the form has been shown.
                    Assert.True(TestEnvironment.Field<ServerExplorer>(form, "serverExplorer").IsDisposed);
                }

                // Without a Product Line folder the program starts with an empty tree.
                string productLine = TestEnvironment.BasePath + "Product Line";
                // The folder is renamed instead of deleted, and the finally block restores it even
                // when an assertion fails.
                Directory.Move(productLine, productLine + " aside");
                try
                {
                    using (MainForm form = new MainForm())
                    {
                        form.Show();
                        Assert.Empty(TestEnvironment.ProductLine(form).Nodes);
                    }
                }
                finally
                {
                    Directory.Move(productLine + " aside", productLine);
                }
            });
        }
    }
}
