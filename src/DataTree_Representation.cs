using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TextUtils;


namespace OTLoV
{
    /// <summary>
    /// A class reperesentation data tree in form of treeview.
    /// </summary>
    public class DataTree_Representation : ObservableCollection<MV_DataTree_Node>
    {
        #region Properties

        public List<dElement> Data { get; }

        /// <summary>
        /// While true, CollectionChanged is held back, so a batch ends with one Reset instead of
        /// one event per row.
        /// </summary>
        private bool _delayOnCollectionChangedNotification { get; set; } = false;

        #endregion


        /// <summary>
        /// Create new representation of tree with... at first only with top most items.
        /// </summary>
        /// <param name="Data">List of all top most items in a tree.</param>
        public DataTree_Representation(List<dElement> Data)
        {
            this.Data = Data;
            foreach (dElement el in Data)
            {
                foreach (dElement o in el.GetVisibleData())
                {
                    MV_DataTree_Node node;
                    node = MV_DataTree_Node.FromData(o, 0, false);
                    // Only top rows are subscribed here. Deeper rows get the handler copied in
                    // MV_DataTree_Node.Children.
                    node.PropertyChanged += Node_PropertyChanged;
                    this.Add(node);
                }
            }
        }

        #region ItemsIntegration

        /// <summary>
        /// Called in indented feel mode to prepare for collabsing all actions with current collection of data items.
        /// </summary>
        protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (_delayOnCollectionChangedNotification)
            {
                // Do not notify - delay it.
            }
            else
                base.OnCollectionChanged(e);
        }

        /// <summary>
        /// Inserts the node's rows right after it, then refills children that were already
        /// expanded. Nested calls pass ReArm false so only the outermost call fires Reset.
        /// </summary>
        public void PopulateData(MV_DataTree_Node Node, bool ReArm = true)
        {
            if (Node.IsExpandable)
            {
                _delayOnCollectionChangedNotification = true;

                int pos = this.IndexOf(Node);

                // Insert actual data
                if (Node.Children != null)
                {
                    int x = 0;
                    foreach (MV_DataTree_Node child in Node.Children)
                        this.Insert(pos + x++ + 1, child);


                    // Preserve data...
                    foreach (MV_DataTree_Node child in Node.Children)
                        if (child.IsExpanded)
                            PopulateData(child, false);
                }

                if (ReArm)
                    ResetNotificationAndFireChangedEvent();
            }
        }

        public void ClearData(MV_DataTree_Node Parent)
        {
            if (Parent.IsExpandable)
            {
                _delayOnCollectionChangedNotification = true;

                // The subtree is every following row with a greater Level than the parent. end
                // stays -1 when the subtree runs to the end of the list.
                int start = this.IndexOf(Parent), end = -1;



                // Detect when the element with less or equal value then the start one is found...
                for (int i = start + 1; i < this.Count; i++)
                    if (!(this[start].Level < this[i].Level))
                    {
                        end = i - 1; // Store one less...
                        break;
                    }

                if (end == -1) end = this.Count - 1; // to fix range

                // take care if are we removing close to 90% of data...
                int count = end - start;
                // count is the number of child rows. Above 90% of the list, for example 950 of
                // 1000 rows, the list is rebuilt instead of removing rows one by one.
                if ((count * 100d / this.Count) > 90)
                {
                    List<MV_DataTree_Node> neededfortheend = new List<MV_DataTree_Node>();
                    for (int i = 0; i <= start; i++) neededfortheend.Add(this[i]);
                    for (int i = end + 1; i < this.Count; i++) neededfortheend.Add(this[i]);
                    this.Clear();
                    foreach (MV_DataTree_Node needed in neededfortheend)
                        this.Add(needed);
                }
                else
                {
                    // Remove all child rows.
                    while (start + 1 < this.Count && this[start].Level < this[start + 1].Level)
                        this.RemoveAt(start + 1);
                }

                ResetNotificationAndFireChangedEvent();
            }

        }

        /// <summary>
        /// Called in a delayed mode after processing all data to fire the CollectionChanged event.
        /// </summary>
        private void ResetNotificationAndFireChangedEvent()
        {
            _delayOnCollectionChangedNotification = false;
            // Reset makes bound views re-read the whole list.
            OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }

        #endregion



        /// <summary>
        /// Inserts or removes the child rows of a node when its expanded state changes.
        /// </summary>
        private void Node_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Expanding inserts the row's subtree, and collapsing removes it.
            if (e.PropertyName == nameof(MV_DataTree_Node.IsExpanded))
            {
                MV_DataTree_Node node = (MV_DataTree_Node)sender;
                if (node.IsExpanded) PopulateData(node);
                else ClearData(node);
            }
        }

    }
}
