/*
 * Wraps an element of any type with a selected flag and raises PropertyChanged for IsSelected, so
 * a bound view can track which wrapped elements are checked.
 */
namespace RDMSAdmin
{
    public class SelectionItem<T> : System.ComponentModel.INotifyPropertyChanged
    {
        private bool _isSelected;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public SelectionItem(T element, bool isSelected)
        {
            Element = element;
            IsSelected = isSelected;
        }

        /// <summary>
        /// Wrapped elements start unselected.
        /// </summary>
        public SelectionItem(T element):this(element,false)
        {
           
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            // The event fires on every set, even when the value is unchanged; setting Element
            // raises nothing.
            set
            {
                _isSelected = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IsSelected"));  
            }
        }
        public T Element { get; set; }
    }
}
