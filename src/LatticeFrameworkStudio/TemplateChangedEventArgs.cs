using System;

namespace LatticeFrameworkStudio
{
    /// <summary>
    /// Carries the template that SolutionExplorer.TemplateSelected reports.
    /// </summary>
    internal class TemplateChangedEventArgs : EventArgs
    {
        public TemplateInfo Template;
    }
}
