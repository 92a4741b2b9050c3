/*
 * A ListBox for a flattened tree of mvNodeBase rows backed by an mvRepresentationBase. It copies
 * selection into each node's IsSelected flag, keeps the horizontal offset when a row is brought
 * into view, maps unmodified Left and Right to collapse, expand and tree navigation, and remembers
 * the last focused container and node. That memory, written by the container GotFocus handler,
 * lets keys and focus work again after a Reset regenerates the containers.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Threading.Tasks;

namespace OTLoV
{
    public class mvListBox : ListBox
    {
        protected ScrollViewer _scroll_viewer;
        /// <summary>
        /// Saved by o_RequestBringIntoView and reapplied once by the next ScrollChanged, so
        /// bringing a row into view keeps the horizontal offset.
        /// </summary>
        protected double _saved_horizontal_position;
        protected bool _update_horizontal_position;
        /// <summary>
        /// Set while this class adds to SelectedItems itself, so the nested OnSelectionChanged
        /// calls skip the resync.
        /// </summary>
        private bool SelectionChangingOverride;
        private bool force_refocus;
        private ListBoxItem _last_focused_item;
        private mvNodeBase _last_focused_data_item;
        private int index_to_focus;

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            foreach (mvNodeBase DmvNodeBase in e.AddedItems) DmvNodeBase.IsSelected = true;
            foreach (mvNodeBase DmvNodeBase in e.RemovedItems) DmvNodeBase.IsSelected = false;

            // Nodes can be selected in the data without being in SelectedItems; when the counts
            // differ, the missing selected nodes are added so the list box matches the data.
            if (!SelectionChangingOverride)
            {
                List<mvNodeBase> Selection = (this.ItemsSource as mvRepresentationBase).GetSelectedItems();
                if (Selection.Count != this.SelectedItems.Count)
                {
                    SelectionChangingOverride = true;
                    foreach (mvNodeBase mvNode in Selection) if (!this.SelectedItems.Contains(mvNode)) this.SelectedItems.Add(mvNode);
                    SelectionChangingOverride = false;
                }
            }
        }

        private void sv_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (_update_horizontal_position)
            {
                _scroll_viewer.ScrollToHorizontalOffset(_saved_horizontal_position);
                _update_horizontal_position = false;
            }
        }

        private void o_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            if (_scroll_viewer == null)
            {
                _scroll_viewer = GU.FindVisualChild<ScrollViewer>(this);
                _scroll_viewer.ScrollChanged += sv_ScrollChanged;
            }
            if (_scroll_viewer != null)
            {
                _saved_horizontal_position = _scroll_viewer.HorizontalOffset;
                _update_horizontal_position = true;
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            ListBoxItem res = new ListBoxItem();
            res.RequestBringIntoView += new RequestBringIntoViewEventHandler(o_RequestBringIntoView);
            res.GotFocus += new RoutedEventHandler(o_GotFocus);
            return res;
        }

        /// <summary>
        /// Items that are already ListBoxItems are used directly, so they get none of the handlers
        /// attached above.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item) => item is ListBoxItem;

        protected override void OnKeyDown(KeyEventArgs e)
        {
            ModifierKeys Modifiers = Keyboard.Modifiers;
            bool IsControlDown = Modifiers.HasFlag(ModifierKeys.Control);
            bool IsShiftDown = Modifiers.HasFlag(ModifierKeys.Shift);
            ListBoxItem hItem = _last_focused_item;
            mvNodeBase hmvNodeBase = hItem?.Content as mvNodeBase;
            int hIndex = Items.IndexOf(hmvNodeBase);
            // Keys are handled here only when the last focused container's node is still in Items;
            // otherwise default ListBox handling runs.
            if (hIndex == -1) { base.OnKeyDown(e); return; }
            index_to_focus = hIndex;
            switch (e.Key)
            {
                #region KeyDown.Right
                // Right: an expanded node moves focus to the next row; a collapsed expandable node
                // is expanded and keeps focus; otherwise focus moves forward to the first row that
                // is shallower or expandable, or stays when there is none.
                case Key.Right:
                    if (!(IsShiftDown | IsControlDown))
                        if (hmvNodeBase.IsExpanded)
                            index_to_focus = hIndex + 1;
                        else
                            if (hmvNodeBase.CanExpand) { hmvNodeBase.IsExpanded = true; force_refocus = true; /* implying index_to_focus = hIndex afterwards*/ }
                        else
                        {
                            int i = hIndex + 1;
                            while (i < Items.Count)
                            {
                                mvNodeBase m = Items[i] as mvNodeBase;
                                if (m != null) if (m.Level < hmvNodeBase.Level || m.CanExpand) { index_to_focus = i; break; }
                                i++;
                            }
                        }
                    e.Handled = true;
                    break;
                #endregion
                #region KeyDown.Left
                // Left: an expanded node is collapsed and keeps focus; otherwise focus moves back
                // to the nearest earlier row with a smaller Level, its parent in the flattened
                // tree, or stays when none exists.
                case Key.Left:
                    if (!(IsShiftDown | IsControlDown))
                        if (hmvNodeBase.IsExpanded) { hmvNodeBase.IsExpanded = false; force_refocus = true; /* implying index_to_focus = hIndex afterwards*/ }
                        else
                        {
                            int i = hIndex - 1;
                            while (i >= 0)
                            {
                                mvNodeBase m = Items[i] as mvNodeBase;
                                if (m != null) if (m.Level < hmvNodeBase.Level) { index_to_focus = i; break; }
                                i--;
                            }
                        }
                    e.Handled = true;
                    break;
                    #endregion
            }
            // E.g. Right on an expanded last row of 6 with no children targets index 6, which is
            // clamped to 5.
            if (!(index_to_focus < Items.Count)) index_to_focus = Items.Count - 1;

            // force_refocus covers expand and collapse, where the index is unchanged but the Reset
            // regenerates containers, so the row must be scrolled into view and focused again.
            if (force_refocus || index_to_focus != hIndex)
            {
                Dispatcher.Invoke(() => ScrollIntoView(Items[index_to_focus]));
                Dispatcher.Invoke(() => (ItemContainerGenerator.ContainerFromItem(Items[index_to_focus]) as ListBoxItem)?.Focus());
                force_refocus = false;
            }

            if (!e.Handled) base.OnKeyDown(e);
        }

        private void o_GotFocus(object sender, RoutedEventArgs e)
        {
            _last_focused_item = sender as ListBoxItem;
            _last_focused_data_item = _last_focused_item.Content as mvNodeBase;
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            // Focus is restored after a 5 ms delay on the UI thread, so the containers regenerated
            // by a Reset exist first.
            Task.Delay(5).ContinueWith((Task r) => TryGetItemToFocus()?.Focus(), TaskScheduler.FromCurrentSynchronizationContext());
        }
        private ListBoxItem TryGetItemToFocus()
        {
            // A container whose item was detached reports the sentinel {DisconnectedItem} as its
            // content; when nothing was focused yet, null is returned and nothing gets focus.
            if (_last_focused_item?.Content?.ToString() != "{DisconnectedItem}")
                return _last_focused_item; // the item is alive
            else
            {
                ScrollIntoView(_last_focused_data_item);
                return ItemContainerGenerator.ContainerFromItem(_last_focused_data_item) as ListBoxItem; // basically force-regenerate a new container, because the old one was abandoned.
            }
        }
    }
}
