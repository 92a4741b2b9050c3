/*
 * Keeps a tree as a flat observable list of visible nodes: when a node added through Add changes
 * IsExpanded, its children are inserted right after it or its descendant rows are removed. During
 * each change, per-item collection notifications are suppressed and one Reset is raised at the
 * end, so bound views rebuild once.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace OTLoV
{
    public abstract class mvRepresentationBase : ObservableCollection<mvNodeBase>
    {
        private bool _delayOnCollectionChangedNotification { get; set; }

        protected virtual void PopulateData(mvNodeBase Parent, bool ReArm = true)
        {
            if (Parent.CanExpand)
            {
                _delayOnCollectionChangedNotification = true;
                int i = IndexOf(Parent) + 1;
                int j = 0;
                // Children are inserted in order after the parent; expanded children then fill in
                // their own rows recursively with ReArm false, so only the outermost call raises
                // the Reset.
                foreach (mvNodeBase DmvNode in Parent.Children) Insert(i + j++, DmvNode);
                foreach (mvNodeBase DmvNode in Parent.Children) if (DmvNode.IsExpanded) PopulateData(DmvNode, false);
                if (ReArm) ResetNotificationAndFireChangedEvent();
            }
        }

        protected void ClearData(mvNodeBase Parent)
        {
            if (Parent.CanExpand)
            {
                //index of parent in the self representation
                int ParentIndex = IndexOf(Parent);
                if (ParentIndex == Count) return;
                _delayOnCollectionChangedNotification = true;
                // occurrence of next node that is of the same level or upper level as the Parent node
                int Border = -1;
                // Border becomes the last index of the parent's descendant rows: e.g. a parent at
                // Level 0 at index 2, rows 3 and 4 at Level 1 and row 5 at Level 0 give Border 4.
                for (int i = ParentIndex + 1; i < Count; i++) if (Parent.Level >= this[i].Level) { Border = i - 1; break; }
                // if no node below parent is on the same level or upper level as the Parent, but theres still the rest of the collection, we need to close everything to the Count, set border to Count-1 in that case
                if (Border == -1 && ParentIndex + 1 < Count && (this[ParentIndex + 1].Level > Parent.Level)) Border = Count - 1;
                int Difference = Border - ParentIndex;
                // When more than half the list would go, e.g. removing 7 of 10 rows, the kept rows
                // are copied, the list is cleared and refilled, instead of removing rows one at a
                // time.
                if (Difference * 2 > Count)
                {
                    List<mvNodeBase> Restore = new List<mvNodeBase>();
                    for (int i = 0; i <= ParentIndex; i++) Restore.Add(this[i]);
                    for (int i = Border + 1; i < Count; i++) Restore.Add(this[i]);
                    Clear();
                    // base.Add adds without subscribing again; the kept nodes still hold the
                    // handlers attached when they were first added.
                    foreach (mvNodeBase DmvNodeBase in Restore) base.Add(DmvNodeBase);

                }
                else while (ParentIndex + 1 < Count && Parent.Level < this[ParentIndex + 1].Level) RemoveAt(ParentIndex + 1);
                ResetNotificationAndFireChangedEvent();
            }
        }

        public new void Add(mvNodeBase item)
        {
            item.PropertyChanged += NodePropertyChanged;
            base.Add(item);
        }

        protected void NodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsExpanded")
            {
                mvNodeBase PropertyOwner = (mvNodeBase)sender;
                if (PropertyOwner.IsExpanded) PopulateData(PropertyOwner, true);
                else ClearData(PropertyOwner);
            }
        }


        public List<mvNodeBase> GetSelectedItems()
        {
            return this.Where(i => i.IsSelected).ToList();
        }

        protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (_delayOnCollectionChangedNotification) return;
            else base.OnCollectionChanged(e);
        }

        private void ResetNotificationAndFireChangedEvent()
        {
            _delayOnCollectionChangedNotification = false;
            OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }
    }
}
