/*
 * Contract for a document editor: save, undo/redo, the current path, and clipboard and selection
 * commands that match the EventHandler signature, so they can be attached to control events.
 */
using System.Windows.Forms;

namespace LatticeFrameworkStudio
{
    internal interface IDocumentEditor
    {
        void Save(string p_filePath);
        void Copy(object sender, System.EventArgs e);
        void Paste(object sender, System.EventArgs e);
        void Cut(object sender, System.EventArgs e);
        void Delete(object sender, System.EventArgs e);
        void SelectAll(object sender, System.EventArgs e);
        void Redo();
        void Undo();

        string DocumentPath { get; }
    }
}
