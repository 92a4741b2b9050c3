/*
 * View-model row for one element of a text data tree, exposing level, display text, highlights and
 * expansion state for binding. Expandability, text, highlights and child rows are computed on
 * first read and cached, so they reflect the linked element as it was at that moment. FromData
 * picks the single-line subclass for line elements. Children builds child rows one level deeper
 * and hands them this node's PropertyChanged handlers, so a listener on the parent also hears the
 * children's expand events.
 */
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace OTLoV
{
    public class MV_DataTree_Node : INotifyPropertyChanged
    {
        /// <summary>
        /// Null means not yet computed; the single-line subclass sets it to false in its
        /// constructor.
        /// </summary>
        protected bool? _IsExpandable = null;
        private bool _IsExpanded;
        private bool _IsSelected;
        private string _Text;
        private Gui_Highlights _Highlights;
        private List<MV_DataTree_Node> _Children;

        #region Properties
        public TextUtils.dElement Link { get; private set; }
        public int Level { get; private set; }
        public bool IsExpanded
        {
            get => _IsExpanded;
            set
            {
                // Non-expandable nodes ignore the set and raise no notification, so a listener
                // never hears IsExpanded from a leaf.
                if (IsExpandable)
                {
                    _IsExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }
            }
        }
        public bool IsSelected
        {
            get => _IsSelected;
            set
            {
                _IsSelected = value;
                OnPropertyChanged("IsSelected");

            }
        }
        /// <summary>
        /// Cached on first read: a dTemplate shows its Target, and any other element shows its
        /// Name.
        /// </summary>
        public string Text { get => _Text ?? (_Text = Link is TextUtils.dTemplate ? (Link as TextUtils.dTemplate).Target : Link.Name); }
        /// <summary>
        /// A flag indicating if this node should show expadable object...
        /// </summary>
        public bool IsExpandable
        {
            get
            {
                // A null Link or null Children makes the comparison null > 0, which is false, so
                // such nodes count as leaves.
                if (_IsExpandable == null)
                    _IsExpandable = Link?.Children?.Count > 0;

                return _IsExpandable.Value;
            }
        }

        public Gui_Highlights Highlights
        {
            get
            {
                return _Highlights ?? (_Highlights = new Gui_Highlights(Link.GetAllHighlights()));
            }
        }
        #endregion




        public MV_DataTree_Node(TextUtils.dElement Link, int Level)
        {
            this.Link = Link;
            this.Level = Level;
        }

        /// <summary>
        /// Creates the node type that fits the given element.
        /// </summary>
        /// <param name="Link"></param>
        /// <returns></returns>
        public static MV_DataTree_Node FromData(TextUtils.dElement Link, int Level, bool CollapseSingleLineSections)
        {
            // With CollapseSingleLineSections, a section whose only child has the section's own
            // name is shown as that child, as a single row at this node's level.
            if (Link is TextUtils.dLine)
                return new MV_DataTree_Node_Single(Link, Level);
            else if (CollapseSingleLineSections && Link is TextUtils.dSection && Link.Children != null && Link.Children.Count == 1 && Link.Children[0].Name == Link.Name)
                return new MV_DataTree_Node_Single(Link.Children[0], Level);

            /// We finaly create object...
            return new MV_DataTree_Node(Link, Level);
        }

        /// <summary>
        /// True when the target is a section holding exactly one line of its own name, or when
        /// every child is a section holding exactly one line named like that section; false when
        /// there are no children.
        /// </summary>
        public static bool CheckIfShouldCollapse(TextUtils.dElement target)
        {
            if (target.Children == null || target.Children.Count == 0)
                return false;


            else if (target is TextUtils.dSection && target.Children.Count == 1 && target.Children[0] is TextUtils.dLine && target.Name == target.Children[0].Name)
                return true;
            else
            {
                bool collapse = true;
                foreach (TextUtils.dElement child in target.Children)
                    if (child is TextUtils.dSection && child.Children != null && child.Children.Count == 1 && child.Children[0] is TextUtils.dLine && child.Children[0].Name == child.Name) { }
                    else { collapse = false; break; }

                return collapse;

            }
        }

        public List<MV_DataTree_Node> Children
        {
            get
            {
                // Built once, on the first read of an expandable node; leaves return null here.
                if (IsExpandable && _Children == null)
                {
                    _Children = new List<MV_DataTree_Node>();
                    bool collapse = CheckIfShouldCollapse(Link);
                    // Each direct child's GetVisibleData supplies the rows, so one child can
                    // contribute zero or many nodes, all at Level + 1.
                    foreach (TextUtils.dElement section in Link.Children)
                        foreach (TextUtils.dElement el in section.GetVisibleData())
                        {
                            MV_DataTree_Node node;
                            node = MV_DataTree_Node.FromData(el, Level + 1, false);
                            // Children get the parent's handlers as they stand at build time;
                            // handlers attached to the parent afterwards do not reach children
                            // that were already built.
                            if (PropertyChanged != null) node.PropertyChanged = PropertyChanged;
                            _Children.Add(node);
                        }
                }
                return _Children;
            }
        }

        #region INotifyPropertyChanged implementation

        /// <summary>
        /// Fired when value of one of the properties from this class changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies all the binding objects, that value of property has changed
        /// and that they should update the value.
        /// </summary>
        /// <param name="propertyName">Property name</param>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

    }
}
