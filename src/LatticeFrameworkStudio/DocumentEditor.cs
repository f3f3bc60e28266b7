/*
 * Edits one text file in a RichTextBox that holds the whole file, read in the constructor. It
 * exposes the edit commands that MainForm sends to the active document through IDocumentEditor.
 * The path given at construction never changes, and MainForm compares it to find a window that
 * already holds a file.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace LatticeFrameworkStudio
{
    /// <summary>
    /// Document window that edits one text file.
    /// </summary>
    internal class DocumentEditor : DockContent, IDocumentEditor
    {
        private readonly RichTextBox textBox = new RichTextBox();
        private readonly string documentPath;

        public DocumentEditor(string p_filePath)
        {
            this.documentPath = p_filePath;
            this.textBox.Dock = DockStyle.Fill;
            this.textBox.AcceptsTab = true;
            this.textBox.DetectUrls = false;
            this.textBox.WordWrap = false;
            this.textBox.Font = new Font(FontFamily.GenericMonospace, 9F);
            // The whole file is read up front, so a missing or unreadable file throws out of the
            // constructor. ClearUndo keeps the load itself off the undo stack.
            this.textBox.Text = File.ReadAllText(p_filePath);
            this.textBox.ClearUndo();
            this.Controls.Add(this.textBox);
            this.Text = Path.GetFileName(p_filePath);
            this.TabText = this.Text;
            this.ToolTipText = p_filePath;
        }

        public string DocumentPath
        {
            get { return this.documentPath; }
        }

        /// <summary>
        /// Writes the current text to the given path without changing DocumentPath, so saving
        /// elsewhere leaves the window tied to its first file.
        /// </summary>
        public void Save(string p_filePath)
        {
            File.WriteAllText(p_filePath, this.textBox.Text);
        }

        public void Copy(object sender, EventArgs e)
        {
            this.textBox.Copy();
        }

        public void Paste(object sender, EventArgs e)
        {
            this.textBox.Paste();
        }

        public void Cut(object sender, EventArgs e)
        {
            this.textBox.Cut();
        }

        public void Delete(object sender, EventArgs e)
        {
            // Replacing the selection with an empty string removes it; with nothing selected the
            // text stays as it is.
            this.textBox.SelectedText = string.Empty;
        }

        public void SelectAll(object sender, EventArgs e)
        {
            this.textBox.SelectAll();
        }

        public void Redo()
        {
            this.textBox.Redo();
        }

        public void Undo()
        {
            this.textBox.Undo();
        }
    }
}
