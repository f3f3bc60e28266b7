/*
 * Lets a designer such as PropertyGrid edit a folder-path property through a folder browser: the
 * modal edit style makes the grid offer a button that calls EditValue, which opens the dialog at
 * the current value and returns the chosen path on OK, or the value it was given on cancel.
 */
#region

using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

#endregion

namespace LatticeFrameworkStudio
{
    public class LatticeFolderNameEditor : FolderNameEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var fd = new FolderBrowserDialog();
            fd.Description = "Please select the directory where the generated code will be saved.";
            // A path that was never set is null and opens the dialog with no folder selected.
            fd.SelectedPath = Convert.ToString(value);

            if (fd.ShowDialog() == DialogResult.OK)
            {
                value = fd.SelectedPath;
            }
            fd.Dispose();
            return value;
        }
    }
}
