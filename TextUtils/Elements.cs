using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace TextUtils
{
    /// <summary>
    /// One piece of data: a template applied to a source, a file, a section or a line.
    /// </summary>
    public abstract class dElement
    {
        public string Name { get; set; }
        /// <summary>
        /// The raw lines of the element.
        /// </summary>
        public string[] Source { get; set; }
        /// <summary>
        /// Null for a line.
        /// </summary>
        public List<dElement> Children { get; set; }
        public List<iElement> Rules { get; protected set; } = new List<iElement>();
        public dHighlights Highlights { get; } = new dHighlights();
        public List<dValue> Values { get; } = new List<dValue>();

        /// <summary>
        /// This element and every descendant, in document order.
        /// </summary>
        internal IEnumerable<dElement> Descendants()
        {
            yield return this;
            if (Children != null)
                foreach (dElement child in Children)
                    foreach (dElement el in child.Descendants())
                        yield return el;
        }

        public dHighlights GetAllHighlights()
        {
            var all = new dHighlights();
            foreach (dElement el in Descendants()) all.AddRange(el.Highlights);
            return all;
        }

        public IEnumerable<dValue> GetAllValues() => Descendants().SelectMany(el => el.Values);

        /// <summary>
        /// The rows that stand for this element in the data tree.
        /// </summary>
        public virtual IEnumerable<dElement> GetVisibleData() => new[] { this };

        /// <summary>
        /// One column per value name and one row per element with values of its own; a name given
        /// twice in one element keeps its first value.
        /// </summary>
        public DataTable ValuesToDatatable()
        {
            var table = new DataTable();
            foreach (dElement el in Descendants().Where(el => el.Values.Count > 0))
            {
                foreach (dValue value in el.Values)
                    if (!table.Columns.Contains(value.Name)) table.Columns.Add(value.Name, typeof(dValue));
                DataRow row = table.NewRow();
                foreach (dValue value in el.Values)
                    if (row[value.Name] == DBNull.Value) row[value.Name] = value;
                table.Rows.Add(row);
            }
            return table;
        }
    }

    /// <summary>
    /// One template applied to one source the user chose.
    /// </summary>
    public class dTemplate : dElement
    {
        /// <summary>
        /// The chosen file or folder as a full path, without a trailing separator.
        /// </summary>
        public string Target { get; }
        /// <summary>
        /// The children, which are all files.
        /// </summary>
        public List<dFile> Files => Children.Cast<dFile>().ToList();
        public Template Template { get; }

        public dTemplate(Template Template, string Target)
        {
            this.Template = Template;
            Name = Template.Name;
            this.Target = Target;
            Rules = Template.Rules;
            Children = new List<dElement>();
        }
    }

    public class dFile : dElement
    {
        public dFile(string Name, List<iElement> Rules)
        {
            this.Name = Name;
            this.Rules = Rules;
        }
    }

    /// <summary>
    /// Lines that a section rule cut out; its name is its first line.
    /// </summary>
    public class dSection : dElement
    {
        public dSection(iSection Rule, string[] Source)
        {
            Name = Source[0];
            this.Source = Source;
            Rules.Add(Rule);
        }

        /// <summary>
        /// A section whose rule is not visible stands aside for the visible data of its children.
        /// </summary>
        public override IEnumerable<dElement> GetVisibleData() =>
            ((iSection)Rules[0]).Visible ? base.GetVisibleData() : Children.SelectMany(child => child.GetVisibleData());
    }

    public class dLine : dElement
    {
        public dLine(string Text)
        {
            Name = Text;
            Source = new[] { Text };
        }
    }

    public class dHighlights : List<iHighlight> { }

    public class dValue
    {
        public string Name { get; }
        public string Value { get; }

        public dValue(string Name, string Value)
        {
            this.Name = Name;
            this.Value = Value;
        }

        public override string ToString() => Value;
    }

    public class dValues : List<dValue>
    {
        private readonly StringComparison _Comparison;

        public dValues(IEnumerable<dValue> Values, bool IgnoreCase) : base(Values)
        {
            _Comparison = IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
        }

        /// <summary>
        /// The first value of that name, or null.
        /// </summary>
        public dValue this[string Name] => this.FirstOrDefault(v => string.Equals(v.Name, Name, _Comparison));
    }
}
