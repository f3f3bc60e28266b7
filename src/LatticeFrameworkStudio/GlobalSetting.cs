/*
 * Holds two folder paths, global output and GraphViz, for display in a property grid under one
 * category with a folder-picker editor. Each setter stores a value only when it differs from the
 * current one, then raises PropertyChanged with the property's name so bound views refresh.
 */
using System;
using System.ComponentModel;

namespace LatticeFrameworkStudio
{
    public class GlobalSetting : INotifyPropertyChanged, ICloneable
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate to a local first keeps a subscriber removed between the null
            // check and the call from causing a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public object Clone()
        {
            // Strings are immutable, so changing a path on the copy leaves this object unchanged,
            // but the copy keeps the same PropertyChanged subscribers.
            return this.MemberwiseClone();
        }

        private String _GlobalOutPutPath;
        [Category("Global Setting")]
        [DisplayName("Global Output Path")]
        [Editor(typeof(LatticeFolderNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [Description("Please enter or select the directory for the global output path.")]
        public String GlobalOutPutPath
        {
            get
            {
                return _GlobalOutPutPath;
            }

            set
            {
                // String equality is ordinal, so assigning identical text raises no event, while a
                // change from null to empty does.
                if (value != _GlobalOutPutPath)
                {
                    _GlobalOutPutPath = value;
                    OnPropertyChanged("GlobalOutPutPath");
                }
            }
        }

        private String _GraphVizPath;

        [Category("Global Setting")]
        [DisplayName("GraphViz Path")]
        [Editor(typeof(LatticeFolderNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [Description("Please enter or select the directory for the GraphViz path.")]
        public String GraphVizPath
        {
            get
            {
                return _GraphVizPath;
            }

            set
            {
                if (value != _GraphVizPath)
                {
                    _GraphVizPath = value;
                    OnPropertyChanged("GraphVizPath");
                }
            }
        }

    }
}
