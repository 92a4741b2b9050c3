/*
 * Base tree node for the flattened list: it stores a name, a depth Level and flags for expansion,
 * selection and enabling, raises PropertyChanged for each flag, and fires BeforeExpand and
 * AfterCollapse around expansion changes. Subclasses supply Children, which the owning
 * representation reads when the node expands.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;

namespace OTLoV
{
    public abstract class mvNodeBase : INotifyPropertyChanged
    {
        #region storage for public properties with default values
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool _IsExpanded = false;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool _IsSelected = false;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool _IsEnabled = false;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool _CanExpand = false;
        #endregion

        #region Data Compiling Dummy, Load, Get, Set
        /// <summary>
        /// Use this to prefill dependent nodes with some dummy objects if applicable so that the node can expand
        /// </summary>
        public abstract mvNodeBase[] Children { get; }
        #endregion
        #region Instance Properties
        public bool CanExpand { get => _CanExpand; set { if (value == _CanExpand) return; _CanExpand = value; OnPropertyChanged("CanExpand"); } }
        public int Level { get; protected set; }
        public string Name { get; protected set; }
        public virtual bool IsExpanded
        {
            get => _IsExpanded;
            set
            {
                // A node whose CanExpand is false never becomes expanded; setting true on it is
                // ignored without notification.
                bool e = CanExpand & value;
                if (e != _IsExpanded)
                {
                    // BeforeExpand runs before the flag flips and before PropertyChanged, so its
                    // handlers can fill Children before mvRepresentationBase reacts to IsExpanded
                    // by inserting them; AfterCollapse runs only after the IsExpanded
                    // notification.
                    if (e) OnBeforeExpand();
                    _IsExpanded = e;
                    OnPropertyChanged("IsExpanded");
                    if (!e) OnAfterCollapse();
                }
            }
        }
        /// <summary>
        /// Unlike CanExpand, these raise PropertyChanged on every set, even when the value is
        /// unchanged.
        /// </summary>
        public bool IsSelected { get { return _IsSelected; } set { _IsSelected = value; OnPropertyChanged("IsSelected"); } }
        public bool IsEnabled { get { return _IsEnabled; } set { _IsEnabled = value; OnPropertyChanged("IsEnabled"); } }
        #endregion

        #region Instance Custom Methods
        /// <summary>
        /// Collects this node and, recursively, its selected descendants; an unselected node
        /// returns an empty list without looking at its children, so a selected child under an
        /// unselected parent is not included.
        /// </summary>
        public List<mvNodeBase> GetSelected()
        {
            List<mvNodeBase> Res = new List<mvNodeBase>();
            if (IsSelected)
            {
                Res.Add(this);
                if (CanExpand) foreach (mvNodeBase DmvNodeBase in Children) Res.AddRange(DmvNodeBase.GetSelected());
            }
            return Res;
        }
        protected mvNodeBase(string Name, int Level)
        {
            this.Name = Name;
            this.Level = Level;
        }
        protected void UpdateEventsFromTarget(mvNodeBase Target)
        {
            // Replaces, rather than merges, this node's subscriber list with the target's current
            // subscribers.
            if (Target != null) PropertyChanged = Target.PropertyChanged;
        }
        #endregion
        #region Events and Event Functions
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public event EventHandler BeforeExpand;
        public event EventHandler AfterCollapse;

        protected void OnBeforeExpand()
        {
            if (BeforeExpand != null) BeforeExpand(this, EventArgs.Empty);
        }

        protected void OnAfterCollapse()
        {
            if (AfterCollapse != null) AfterCollapse(this, EventArgs.Empty);
        }
        #endregion
    }
}
