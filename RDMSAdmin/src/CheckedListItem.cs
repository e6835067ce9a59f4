/*
 * Holds one selectable list entry with an id, name, arbitrary payload and checked state, and
 * raises PropertyIsChanged whenever IsChecked is set, even to the same value.
 */
using System.ComponentModel;
using System.Windows;

namespace RDMSAdmin
{
    public class CheckedListItem : INotifyPropertyChanged
    {
        bool _IsChecked;

        public int Id { get; set; }
        public string Name { get; set; }

        public bool IsChecked
        {
            get
            {
                return _IsChecked;
            }
            set
            {
                _IsChecked = value;
                NotifyIfAnythingChanged("IsChecked");
            }
        }
        public bool IsDefault { get; set; }

        /// <summary>
        /// Derived from IsDefault on each read: true gives bold, false gives normal; no event is
        /// raised when IsDefault changes.
        /// </summary>
        public FontWeight Weigth
        {
            get
            {
                return IsDefault ? FontWeights.Bold : FontWeights.Normal;
            }     
        }
        public object Value { get; set; }

        public CheckedListItem(object value)
        {
            this.Value = value;
        }

        /// <summary>
        /// Raises PropertyIsChanged with empty arguments, so handlers learn only the sender, not
        /// which property was set; nothing happens when no handler is attached.
        /// </summary>
        private void NotifyIfAnythingChanged(string propName)
        {
            if (PropertyIsChanged != null)
            {
                PropertyIsChanged(this, System.EventArgs.Empty);
            }
        }

        public event System.EventHandler PropertyIsChanged;

        [System.Obsolete]
        private void NotifyIfChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
            }
        }

        [System.Obsolete]
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
