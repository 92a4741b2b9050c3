using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Media;
using System.Windows.Documents;
using TextUtils;

namespace OTLoV
{
    /// <summary>
    /// Creates an immutable object that stores a single piece of text using the highlights provided.
    /// </summary>
    public class Gui_Text_with_Highlight
    {
        public string Text { get; protected set; }
        public string Comment { get; protected set; }
        public Brush Foreground { get; protected set; }
        public Brush Background { get; protected set; }

        public Gui_Text_with_Highlight(string Text, string Comment, Brush Foreground, Brush Background)
        {
            this.Text = Text;
            this.Comment = Comment;
            this.Foreground = Foreground;
            this.Background = Background;
        }
    }

    /// <summary>
    /// Special collection to store an array of highlights applying to various subparts of a single string.
    /// </summary>
    public class Gui_Text_with_Highlights : List<Gui_Text_with_Highlight>
    {
        /// <summary>
        /// At any point any highlight has a foreground and background color; no depth considered.
        /// Uses MainWindow color defaults for colors to comply with MainWindow's settings.
        /// </summary>
        public Gui_Text_with_Highlights(string Line, dHighlights Highlights)
        {
            // With no highlights the whole line becomes one segment in the default colours, even
            // when the line is empty.
            if (Highlights == null || Highlights.Count == 0) Add(new Gui_Text_with_Highlight(Line, null, MainWindow.Setting_DefaultForeground, MainWindow.Setting_DefaultBackground));
            else
            {
                // One slot per character holds the highest-priority highlight covering it; null
                // means default colours.
                iHighlight[] Map = new iHighlight[Line.Length];
                foreach (iHighlight H in Highlights)
                {
                    // Only highlights that can produce matches take part; others are skipped
                    // without error.
                    if (!(H is IReturnsMatches H1)) continue;
                    List<Match> Matches = H1.GetMatches(Line);
                    foreach (Match Match in Matches) ModifyMap(Map, Match.Index, Match.Length, H);
                }
                PopulateFromMap(Map, Line);
            }
        }

        public Gui_Text_with_Highlights(string Line, Brush HForeground, Brush HBackground, IEnumerable<Match> Matches)
        {
            iHighlight[] Map = new iHighlight[Line.Length];
            iHighlight pseudoDummy = new iHighlightDummy(HForeground, HBackground, 0);
            foreach (Match Match in Matches) ModifyMap(Map, Match.Index, Match.Length, pseudoDummy);
            PopulateFromMap(Map, Line);
        }

        private void ModifyMap(iHighlight[] Map, int start, int length, iHighlight iH)
        {
            // Strictly greater priority is required, so on equal priority the highlight applied
            // first keeps the character.
            for (int i = start; i < start + length; i++) if (Map[i] == null || Map[i].Priority < iH.Priority) Map[i] = iH;
        }

        private void PopulateFromMap(iHighlight[] Map, string Line)
        {
            // An empty line adds no segment here, so the list stays empty.
            if (string.IsNullOrEmpty(Line)) return;
            iHighlight previous = Map[0];
            int start = 0;
            for (int i = 1; i < Line.Length; i++)
            {
                // Reference comparison: a new segment starts wherever the owning highlight
                // changes, e.g. map [A,A,null,B] gives "AA", "" default, "B".
                if (Map[i] != previous)
                {
                    Add(new Gui_Text_with_Highlight(Line.Substring(start, i - start), previous?.Comment, previous?.ForegroundBrush ?? MainWindow.Setting_DefaultForeground, previous?.BackgroundBrush ?? MainWindow.Setting_DefaultBackground));
                    start = i;
                    previous = Map[i];
                }
            }
            // The last run is flushed after the loop, since the loop only emits a segment when a
            // change is seen.
            Add(new Gui_Text_with_Highlight(Line.Substring(start, Line.Length - start), previous?.Comment, previous?.ForegroundBrush ?? MainWindow.Setting_DefaultForeground, previous?.BackgroundBrush ?? MainWindow.Setting_DefaultBackground));
        }
    }

    /// <summary>
    /// Immutable object that caches brushes to simplify and optimize highlight rendering.
    /// </summary>
    public class Gui_Highlight
    {
        public Gui_Highlight(iHighlight Rule)
        {
            this.Rule = Rule;
        }

        public iHighlight Rule { get; protected set; }

        private Brush _singleBrush;
        /// <summary>
        /// Each brush is resolved once on first read and cached; the single swatch prefers the
        /// background, then the foreground, then the default background.
        /// </summary>
        public Brush SingleBrush => _singleBrush ?? (_singleBrush = Rule.BackgroundBrush ?? Rule.ForegroundBrush ?? MainWindow.Setting_DefaultBackground);
        private Brush _fgBrush;
        public Brush ForegroundBrush => _fgBrush ?? (_fgBrush = Rule.ForegroundBrush ?? MainWindow.Setting_DefaultForeground);
        private Brush _bgBrush;
        public Brush BackgroundBrush => _bgBrush ?? (_bgBrush = Rule.BackgroundBrush ?? MainWindow.Setting_DefaultBackground);
    }

    /// <summary>
    /// Special collection to store the highlights only. Not tied to any specific text by any data structure.
    /// The constructor is used on its own and returns just a fully formed list of highlights.
    /// </summary>
    public class Gui_Highlights : List<Gui_Highlight>
    {
        /// <summary>
        /// Priority 0 and below is dropped, and a non-null key keeps only its top-priority item
        /// while a null key keeps all. Only one item per priority value survives, highest first,
        /// capped at Settings.TopHighlightsToPick.
        /// </summary>
        public Gui_Highlights(IEnumerable<iHighlight> items) : base(
            items.Where(ih => ih.Priority > 0)
                .GroupBy(ih => ih.Key, (key, gr) => gr.OrderByDescending(ih => ih.Priority).TakeWhile((ih, i) => key == null || i < 1))
                .SelectMany(iH => iH)
                .OrderByDescending(ih => ih.Priority)
                .GroupBy(ih => ih.Priority, (key, gr) => gr.Take(1))
                .SelectMany(iH => iH)
                .Take(Settings.TopHighlightsToPick)
                .Select(ih => new Gui_Highlight(ih))
            )
        { }
    }
}
