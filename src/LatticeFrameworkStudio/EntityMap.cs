using System.ComponentModel;

namespace LatticeFrameworkStudio
{
    /// <summary>
    /// One entry of a language map: a column type (From) and the property type it becomes (To).
    /// Parent names the language map, which ConfigManager saves when an entry changes.
    /// </summary>
    internal class EntityMap : INotifyPropertyChanged
    {
        private string from;
        private string to;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public string From
        {
            get { return from; }
            set
            {
                if (value != from)
                {
                    from = value;
                    OnPropertyChanged("From");
                }
            }
        }

        public string To
        {
            get { return to; }
            set
            {
                if (value != to)
                {
                    to = value;
                    OnPropertyChanged("To");
                }
            }
        }

        public string Parent { get; set; }
    }
}
