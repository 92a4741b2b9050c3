using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows.Media;
using System.Xml.Linq;

namespace TextUtils
{
    /// <summary>
    /// A rule of a template, read from its XML element.
    /// </summary>
    public abstract class iElement
    {
        /// <summary>
        /// The value names this rule and its sub-rules produce, in rule order.
        /// </summary>
        public virtual IEnumerable<string> GetAllValueHeaders() => Enumerable.Empty<string>();

        /// <summary>
        /// The rules under an element: sections, values and highlights.
        /// </summary>
        internal static List<iElement> ReadRules(XElement Parent) =>
            Parent.Elements().Where(e => e.Name != "Tree" || Parent.Name != "Section").Select(ReadRule).ToList();

        private static iElement ReadRule(XElement Element)
        {
            switch (Element.Name.LocalName)
            {
                case "Section": return new iSection(Element);
                case "Value": return new iValue(Element);
                case "Highlight": return new iHighlightRule(Element);
                default: throw new FormatException($"Unknown element <{Element.Name}>.");
            }
        }

        internal static string Required(XElement Element, string Attribute) =>
            (string)Element.Attribute(Attribute) ?? throw new FormatException($"<{Element.Name}> has no {Attribute}.");
    }

    public class iSection : iElement
    {
        public Regex Start { get; }
        /// <summary>
        /// Null when the section runs up to the next section start.
        /// </summary>
        public Regex End { get; }
        public bool Visible { get; }
        /// <summary>
        /// Null when the rule has no tree links.
        /// </summary>
        public iTree Tree { get; }
        public List<iElement> Rules { get; }

        public iSection(XElement Element)
        {
            Start = new Regex(Required(Element, "Start"));
            string end = (string)Element.Attribute("End");
            if (end != null) End = new Regex(end);
            Visible = (bool?)Element.Attribute("Visible") ?? true;
            XElement tree = Element.Element("Tree");
            if (tree != null)
                Tree = new iTree { Links = tree.Elements("Link").Select(l => new iTreeLink { Composite = (string)l.Attribute("Composite") }).ToList() };
            Rules = ReadRules(Element);
        }

        public override IEnumerable<string> GetAllValueHeaders() => Rules.SelectMany(r => r.GetAllValueHeaders());
    }

    public class iTree
    {
        public List<iTreeLink> Links { get; set; }
    }

    public class iTreeLink
    {
        public string Composite { get; set; }
    }

    /// <summary>
    /// Each named group that matches a line gives a value of that name.
    /// </summary>
    public class iValue : iElement
    {
        public Regex Pattern { get; }
        private readonly string[] _Names;

        public iValue(XElement Element)
        {
            Pattern = new Regex(Required(Element, "Pattern"));
            _Names = Pattern.GetGroupNames().Where(n => !char.IsDigit(n[0])).ToArray();
        }

        public override IEnumerable<string> GetAllValueHeaders() => _Names;

        public IEnumerable<dValue> GetValues(string Line)
        {
            Match match = Pattern.Match(Line);
            return _Names.Where(n => match.Groups[n].Success).Select(n => new dValue(n, match.Groups[n].Value));
        }
    }

    public interface iHighlight
    {
        int Priority { get; }
        string Key { get; }
        string Comment { get; }
        Brush ForegroundBrush { get; }
        Brush BackgroundBrush { get; }
    }

    public interface IReturnsMatches
    {
        List<Match> GetMatches(string Line);
    }

    public class iHighlightRule : iElement, iHighlight, IReturnsMatches
    {
        public Regex Pattern { get; }
        public int Priority { get; }
        public string Key { get; }
        public string Comment { get; }
        public Brush ForegroundBrush { get; private set; }
        public Brush BackgroundBrush { get; private set; }

        public iHighlightRule(XElement Element)
        {
            Pattern = new Regex(Required(Element, "Pattern"));
            Priority = (int?)Element.Attribute("Priority") ?? 1;
            Key = (string)Element.Attribute("Key");
            Comment = (string)Element.Attribute("Comment");
            if (Element.Attribute("Foreground") != null || Element.Attribute("Background") != null) ReadBrushes(Element);
        }

        public List<Match> GetMatches(string Line) => Pattern.Matches(Line).Cast<Match>().Where(m => m.Length > 0).ToList();

        /// <summary>
        /// Kept apart, so that the brush types are needed only when a template gives a colour.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReadBrushes(XElement Element)
        {
            ForegroundBrush = MakeBrush((string)Element.Attribute("Foreground"));
            BackgroundBrush = MakeBrush((string)Element.Attribute("Background"));
        }

        /// <summary>
        /// A frozen brush of the colour name or #hex; null when no colour is given.
        /// </summary>
        private static Brush MakeBrush(string Colour)
        {
            if (Colour == null) return null;
            var brush = (Brush)new BrushConverter().ConvertFromInvariantString(Colour);
            brush.Freeze();
            return brush;
        }
    }

    /// <summary>
    /// A highlight with given colours, no key and no comment.
    /// </summary>
    public class iHighlightDummy : iHighlight
    {
        public int Priority { get; }
        public string Key => null;
        public string Comment => null;
        public Brush ForegroundBrush { get; }
        public Brush BackgroundBrush { get; }

        public iHighlightDummy(Brush Foreground, Brush Background, int Priority)
        {
            ForegroundBrush = Foreground;
            BackgroundBrush = Background;
            this.Priority = Priority;
        }
    }

    public static class Settings
    {
        public const int TopHighlightsToPick = 4;
    }

    public static class CompositeString
    {
        /// <summary>
        /// Puts the value of each {Name} (empty when there is none) and the counter for each {#}
        /// in their places; the counter goes up by one for each {#}.
        /// </summary>
        public static string Parse(string Composite, dValues Values, ref int Counter)
        {
            int counter = Counter;
            string result = Regex.Replace(Composite, @"\{([^{}]+)\}",
                m => m.Groups[1].Value == "#" ? (counter++).ToString() : Values[m.Groups[1].Value]?.Value ?? "");
            Counter = counter;
            return result;
        }
    }

    public static class Miscs
    {
        /// <summary>
        /// The named columns that the table has move to the front in the order given.
        /// </summary>
        public static void DT_ReorderColumns(DataTable Table, List<string> Names)
        {
            int position = 0;
            foreach (string name in Names)
                if (Table.Columns.Contains(name)) Table.Columns[name].SetOrdinal(position++);
        }
    }
}
