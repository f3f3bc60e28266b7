using System.Collections;

namespace LatticeFrameworkStudio
{
    /// <summary>
    /// Config values
    /// </summary>
    internal class ConfigValues
    {
        internal string first;
        internal string second;
        internal string third;
        internal string fourth;
        internal string fifth;
    }

    /// <summary>
    /// Collection with events
    /// </summary>
    internal class EventfulCollection : CollectionBase
    {
        /// <summary>
        /// Handler without arguments
        /// </summary>
        public delegate void SimpleEventHandler();

        /// <summary>
        /// Handler with index and value
        /// </summary>
        public delegate void IndexedEventHandler(int index, object value);

        /// <summary>
        /// Clearing Event
        /// </summary>
        public event SimpleEventHandler Clearing;

        /// <summary>
        /// Cleared Event
        /// </summary>
        public event SimpleEventHandler Cleared;

        /// <summary>
        /// Inserting Event
        /// </summary>
        public event IndexedEventHandler ItemInserting;

        /// <summary>
        /// Inserted Event
        /// </summary>
        public event IndexedEventHandler ItemInserted;

        /// <summary>
        /// Removing Event
        /// </summary>
        public event IndexedEventHandler ItemRemoving;

        /// <summary>
        /// Removed Event
        /// </summary>
        public event IndexedEventHandler ItemRemoved;
        /// <summary>
        /// Each raiser checks for subscribers first, because invoking an event with none throws
        /// NullReferenceException. They are virtual, so a subclass can add work around the
        /// notification.
        /// </summary>
        protected virtual void OnClearing() { if (Clearing != null) Clearing(); }
        protected virtual void OnCleared() { if (Cleared != null) Cleared(); }
        /// <summary>
        /// The index and value go to the handlers unchanged; the -ing and -ed events share one
        /// signature.
        /// </summary>
        protected virtual void OnItemInserting(int index, object value) { if (ItemInserting != null) ItemInserting(index, value); }
        protected virtual void OnItemInserted(int index, object value) { if (ItemInserted != null) ItemInserted(index, value); }
        protected virtual void OnItemRemoving(int index, object value) { if (ItemRemoving != null) ItemRemoving(index, value); }
        protected virtual void OnItemRemoved(int index, object value) { if (ItemRemoved != null) ItemRemoved(index, value); }
    }
}
