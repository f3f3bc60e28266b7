using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

namespace LatticeFrameworkStudio
{
    /// <summary>
    /// Represents a template
    /// </summary>
    public class TemplateInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Template's name
        /// </summary>
        private string name;
        /// <summary>
        /// Template's path
        /// </summary>
        private string path;
        /// <summary>
        /// Generated file's extension name
        /// </summary>
        private string extension;
        /// <summary>
        /// Represents whether generate the output file
        /// </summary>
        private bool isInclude;
        /// <summary>
        /// Output file name
        /// </summary>
        private string outPutFileName;
        /// <summary>
        /// Output file directory
        /// </summary>
        private string targetDirectory;
        /// <summary>
        /// Represents whether append to the existing file
        /// </summary>
        private bool isAppend = false;
        /// <summary>
        /// Template grouping tag
        /// </summary>
        private string tag;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The name passed here must match the property name exactly, or bound views will not
        /// refresh the right field.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            // Copy the handler to a local first, so a subscriber removed on another thread between
            // the null check and the call cannot cause a NullReferenceException.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Get or set template name
        /// </summary>
        [DisplayName("Name"), Description("The template's name")]
        [ReadOnly(true)]
        [Category("Template")]
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                 // Name and Path raise no PropertyChanged, so bound views see a new value only
                 // when they read the property again.
                 name = value;
            }
        }

        /// <summary>
        /// Get or set template path
        /// </summary>
        [Description("The directory the template located.")]
        [Category("Template")]
        [ReadOnly(true)]
        [DisplayName("Path")]
        public string Path
        {
            get
            {
                return path;
            }
            set
            {
                path = value;
            }
        }

        /// <summary>
        /// Template's tag, this property is used to classify the templates.
        /// </summary>
        [Description("The template's tag"), Browsable(true), DisplayName("Tag"), Category("Template")]
        [ReadOnly(true)]
        public string Tag
        {
            get { return tag; }
            set
            {
                // Raise PropertyChanged only on a real change. Strings compare by value, so null
                // and an empty string count as different and switching between them still
                // notifies.
                if (value != this.Tag)
                {
                    this.tag = value;
                    this.OnPropertyChanged("Tag");
                }
            }
        }

        /// <summary>
        /// Get or set generated file's extension name
        /// </summary>
        [DisplayName("Extension Name"), Description("Please enter the extension name for the generated code file."), Category("OutPut")]
        public string Extension
        {
            get
            {
                return this.extension;
            }
            set
            {
                if (value != this.Extension)
                {
                    this.extension = value;
                    this.OnPropertyChanged("Extension");
                }
            }
        }
        /// <summary>
        /// Get or set whether append to the existing file
        /// </summary>
        [DisplayName("Append?"), Description("False: Overwrite the existing file \r\n True: Append to the existing file"), Category("OutPut")]
        public bool IsAppend
        {
            get { return this.isAppend; }
            set
            {
                // The default false means the generated file overwrites an existing one; true
                // appends to it.
                if (this.IsAppend != value)
                {
                    this.isAppend = value;
                    this.OnPropertyChanged("IsAppend");
                }
            }
        }

        /// <summary>
        /// Get or set generate output file or not
        /// </summary>
        [Category("Template"), DisplayName("Include?"), Browsable(false), ReadOnly(true)]
        public bool IsInclude
        {
            get
            {
                return isInclude;
            }
            set
            {
                // IsInclude raises no PropertyChanged, and Browsable(false) keeps it out of the
                // property grid, so only code can change it.
                if (value != this.IsInclude)
                {
                    isInclude = value;
                }
            }
        }

        /// <summary>
        /// Please specify the output file directory
        /// </summary>
        [Editor(typeof(LatticeFolderNameEditor), typeof(UITypeEditor))]
        [Category("OutPut"), DisplayName("Output Path"), Description("Please enter or select the directory the generated code will be saved.")]
        public string TargetDirectory
        {
            get { return this.targetDirectory; }
            set
            {
                if (value != this.TargetDirectory)
                {
                    // Any string is accepted here, whether typed in or picked with the folder
                    // editor; it is not checked to be an existing directory.
                    this.targetDirectory = value;
                    this.OnPropertyChanged("TargetDirectory");
                }
            }
        }

        /// <summary>
        /// Please specify the output file name
        /// </summary>
        [Description("Output file name, the format is: Prefix - %entity% - Suffix"), DisplayName("File Name"), Category("OutPut")]
        public string OutPutFileName
        {
            get { return this.outPutFileName; }
            set
            {
                if (value != this.OutPutFileName)
                {
                    // The pattern is stored as entered, with any %entity% placeholder kept as
                    // plain text.
                    this.outPutFileName = value;
                    this.OnPropertyChanged("OutPutFileName");
                }
            }
        }
    }
}
