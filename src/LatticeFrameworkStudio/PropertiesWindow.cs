using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace LatticeFrameworkStudio
{
    /// <summary>
    /// Docked panel that shows the selected template, or the global settings, for editing.
    /// </summary>
    internal class PropertiesWindow : DockContent
    {
        public PropertiesWindow()
        {
            this.PropertyGrid = new PropertyGrid();
            this.PropertyGrid.Dock = DockStyle.Fill;
            this.Controls.Add(this.PropertyGrid);
            this.HideOnClose = true;
            this.Text = "Properties";
            this.TabText = "Properties";
        }

        public PropertyGrid PropertyGrid { get; private set; }
    }
}
