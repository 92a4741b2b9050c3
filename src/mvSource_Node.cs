using System.ComponentModel;
using TextUtils;

namespace OTLoV
{
    /// <summary>
    /// Represents ot View Model class for one of dSource nodes.
    /// </summary>
    public abstract class mvSource_Node : INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Name of the node.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Current position of this node in source collection.
        /// </summary>
        public int Position { get; set; }

        /// <summary>
        /// Overridden to false by category headers.
        /// </summary>
        public virtual bool Focusable => true;

        protected bool _IsSelected;
        /// <summary>
        /// Notifies on every set, even when the value is unchanged.
        /// </summary>
        public virtual bool IsSelected
        {
            get => _IsSelected;
            set
            {
                _IsSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        #endregion

        #region INotifyPropertyChanged implementation
        /// <summary>
        /// Fired when value of one of properties changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies all bindings that property was changed.
        /// </summary>
        /// <param name="propertyName">Name of property.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion


        /// <summary>
        /// Controls without an item template display this text.
        /// </summary>
        public override string ToString() => Name;
    }

    /// <summary>
    /// Cathegory representation.
    /// </summary>
    public class mvSource_NodeName : mvSource_Node
    {
        public override bool Focusable => false;
        /// <summary>
        /// Category rows can never be selected. The setter forces false but still notifies, so a
        /// control that set true reads false back.
        /// </summary>
        public override bool IsSelected
        {
            get => false;
            set
            {
                _IsSelected = false;
                OnPropertyChanged(nameof(IsSelected));
            }
        }
        public override string ToString()
        {
            return Name;
        }

    }

    /// <summary>
    /// Represents one of line, inside some block.
    /// </summary>
    public class MV_Source_Node_Single : mvSource_Node
    {
        #region Properties

        /// <summary>
        /// Flag indicating wether this node is used as block start.
        /// </summary>
        public bool IsStart { get; set; }

        /// <summary>
        /// Flag indication wether this node is used as block end.
        /// </summary>
        public bool IsEnd { get; set; }
        #endregion


    }
}
