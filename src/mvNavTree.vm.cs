/*
 * Builds the navigation tree view model from parsed templates, files and sections. A template
 * becomes a top node: with one file, that file's sections hang directly beneath it, and with
 * several files each file gets its own node. BuildSectionsTree turns each section's tree-link
 * rules into named nodes, splitting a key on a double backslash into a chain of nested nodes, and
 * then recurses into child sections under every node it created. Children live in a name-sorted
 * dictionary whose Add merges a same-named node into the existing one, so sections that resolve to
 * one name share a node.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;

namespace OTLoV
{
    /// <summary>
    /// View Model class for NavTree.
    /// </summary>
    public class mvNavTree : INotifyPropertyChanged
    {
        #region Constructor

        private bool _IsExpanded, _IsSelected;
        private Gui_Highlights _Highlights;



        public mvNavTree()
        {
            Children = new mvNavTreeCollection();
        }

        #endregion

        #region Properties

        public bool IsExpanded
        {
            get => _IsExpanded;
            set
            {
                // Expanding is accepted only when there are children, while collapsing always is;
                // the notification fires either way, even when an expand was refused.
                if (value)
                {
                    if (Children.Count > 0) _IsExpanded = value;
                }
                else _IsExpanded = value;
                OnPropertyChanged("IsExpanded");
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

        public bool IsCategory { get; set; }

        public string Name { get; set; }

        public Gui_Highlights Highlights
        {
            get
            {
                // Highlights are gathered from every linked element and cached on first read, so
                // Links merged in afterwards are not reflected.
                if (_Highlights == null)
                {
                    TextUtils.dHighlights allhighlights = new TextUtils.dHighlights();

                    if (Children != null)
                    {
                        foreach (TextUtils.dElement el in Links)
                            allhighlights.AddRange(el.GetAllHighlights());
                    }

                    _Highlights = new Gui_Highlights(allhighlights);
                }

                return _Highlights;
            }
        }

        public mvNavTreeCollection Children { get; set; }

        /// <summary>
        /// List of associated data links.
        /// </summary>
        public List<TextUtils.dElement> Links { get; protected set; }
        #endregion

        #region Methods

        /// <summary>
        /// The argument type picks the node kind: a template gives a top node, and a file gives a
        /// file node with an optional display name.
        /// </summary>
        public static mvNavTree Create(TextUtils.dTemplate Template) => new mvNavTree_Top(Template);
        public static mvNavTree Create(TextUtils.dFile File, string Name = null) => new mvNavTree_dFile(File, Name);


        /// <summary>
        /// Cursor is the node that new nodes go under; every node produced for Section is collected
        /// in created for the recursion below.
        /// </summary>
        protected static void BuildSectionsTree(mvNavTree Cursor, TextUtils.dSection Section)
        {
            List<mvNavTree> created = new List<mvNavTree>();

            // Ckeck if there are chart rules
            if (Section.Rules != null)
            {
                foreach (TextUtils.iSection rule in Section.Rules.OfType<TextUtils.iSection>())
                {
                    // i is passed by ref to CompositeString.Parse and shared across all links of
                    // one rule.
                    int i = 0;/// Use for compisitestring
                    if (rule.Tree != null)
                    {
                        foreach (TextUtils.iTreeLink link in rule.Tree.Links)
                        {
                            // Check if we have composite definition
                            string key;
                            // Without a composite pattern the node takes the section's name;
                            // otherwise the name is parsed from the pattern using all of the
                            // section's values.
                            if (string.IsNullOrEmpty(link.Composite)) key = Section.Name;
                            else key = TextUtils.CompositeString.Parse(link.Composite, new TextUtils.dValues(Section.GetAllValues(), true), ref i);

                            // An empty key is shown as N/A.
                            if (key.Length == 0) key = "N/A";


                            // Example: the key A\\B splits into A and B; A is added (or merged)
                            // under Cursor, B under A, and both go into created.
                            string[] names = key.Split(new string[] { "\\\\" }, StringSplitOptions.None);

                            if (names.Length == 1)
                            {
                                mvNavTree new_item = Cursor.Children.Add(new mvNavTree_dSection(Section, key));
                                created.Add(new_item);
                            }
                            else
                            {
                                // We need to create some leafs
                                mvNavTree cr = Cursor;
                                for (int j = 0; j < names.Length; j++)
                                {
                                    mvNavTree_dSection d = new mvNavTree_dSection(Section, names[j].Length == 0 ? "N/A" : names[j]);
                                    // Add returns the node actually stored, which may be an
                                    // existing same-named node, so the chain continues under the
                                    // merged node.
                                    mvNavTree new_item = cr.Children.Add(d);
                                    cr = new_item;
                                    created.Add(new_item);
                                }
                            }
                        }
                    }
                }
            }

            // We should never have sections and chapter in the same level...
            if (Section.Children != null)
            {
                // Child sections nest under each distinct node this section produced; if no rule
                // produced a node, they nest under Cursor itself.
                foreach (TextUtils.dSection period in Section.Children.OfType<TextUtils.dSection>())
                {
                    if(created.Count > 0)
                    {
                        // Distinct is needed because merging can return the same stored node for
                        // several links, and without it a child section would be built twice under
                        // one node.
                        foreach (mvNavTree link in created.Distinct()) BuildSectionsTree(link, period);
                    }
                    else BuildSectionsTree(Cursor, period);
                }
            }
        }

        #endregion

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

    /// <summary>
    /// Children keyed by node name and kept sorted with the default string comparer, so a name can
    /// appear only once per level.
    /// </summary>
    public class mvNavTreeCollection : SortedDictionary<string, mvNavTree>
    {
        public mvNavTree Get(mvNavTree Item)
        {
            // Lookup is by Name alone; it returns null when no node has that name.
            if (ContainsKey(Item.Name))
                return this[Item.Name];

            return null;
        }

        /// <summary>
        /// On a name clash the incoming node is not stored: its Links are appended to the existing
        /// node and its children are merged recursively through this same Add. The stored node is
        /// returned in either case.
        /// </summary>
        public mvNavTree Add(mvNavTree Item)
        {
            mvNavTree ex = Get(Item);
            if (ex == null) this.Add(Item.Name, Item);
            else
            {
                ex.Links.AddRange(Item.Links);
                foreach (KeyValuePair<string, mvNavTree> obj in Item.Children)
                    ex.Children.Add(obj.Value);
            }
            return this[Item.Name];
        }

        public mvNavTreeCollection() { }
        /// <summary>
        /// ToDictionary throws on duplicate names, so this constructor does not merge the way Add
        /// does.
        /// </summary>
        public mvNavTreeCollection(IEnumerable<mvNavTree> items)
            : base(items.ToDictionary(i => i.Name, i => i))
        { }
    }

    /// <summary>
    /// Represents one file node.
    /// </summary>
    public class mvNavTree_dFile : mvNavTree
    {
        public mvNavTree_dFile(TextUtils.dFile File, string Name = null)
        {
            // The display name defaults to the file's own name; each direct section child is then
            // laid out under this node.
            this.Name = Name ?? File.Name;
            Links = new List<TextUtils.dElement> { File };

            if (File.Children != null)
            {
                // Each section can normaly have several rules. (Usually only one)
                foreach (TextUtils.dSection group in File.Children.OfType<TextUtils.dSection>())
                    mvNavTree.BuildSectionsTree(this, group);
            }
        }
    }

    /// <summary>
    /// Represents one section node.
    /// </summary>
    public class mvNavTree_dSection : mvNavTree
    {
        public mvNavTree_dSection(TextUtils.dSection Section, string Name = null)
        {
            // A plain section node; BuildSectionsTree passes the resolved rule key as Name, so
            // several sections can share it.
            this.Name = Name ?? Section.Name;
            Links = new List<TextUtils.dElement> { Section };
        }
    }

    /// <summary>
    /// Represents the top most data.
    /// </summary>
    public class mvNavTree_Top : mvNavTree
    {
        #region Properties

        public System.Windows.Media.ImageSource Icon { get; }
        public string FullPath { get; }

        #endregion

        #region Constructor

        /// <summary>
        /// Creates new instance of mvNavTree_Top object.
        /// </summary>
        /// <param name="Data">Data objects represents full path data.</param>
        public mvNavTree_Top(TextUtils.dTemplate Data)
        {
            this.Name = Data.Name;
            this.FullPath = Data.Target;
            // Links holds the template's direct children, which feed Highlights.
            this.Links = new List<TextUtils.dElement>(Data.Children);

            // The layout depends on the file count; with zero files the node gets neither an icon
            // nor children.
            switch (Data.Files.Count)
            {
                case 0:
                    System.Diagnostics.Debug.Print("Zero... How come?");
                    break;
                case 1:
                    // Only one file, we catually set this one as root...
                    Icon = lIcons.FileIcon;

                    // With one file, the template's first child is taken as that file, and its
                    // sections go directly under the top node with no file level in between.
                    if (Data.Children[0].Children != null)
                        foreach (TextUtils.dSection group in Data.Children[0].Children.OfType<TextUtils.dSection>())
                            BuildSectionsTree(this, group);

                    break;
                default:
                    Icon = lIcons.FolderIcon;


                    // Files are ordered by name. A file whose name equals Target is shown by its
                    // file-name part, and others by the path after Target with one separator
                    // dropped, so Target root and file root\x\y.txt give x\y.txt.
                    foreach (TextUtils.dFile file in Data.Files.OrderBy(f => f.Name))
                        this.Children.Add(mvNavTree.Create(file, (Data.Target == file.Name ? System.IO.Path.GetFileName(file.Name) : file.Name.Substring(Data.Target.Length + 1))));

                    break;
            }
        }
        #endregion

    }
}
