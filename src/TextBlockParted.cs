/*
 * Shows a line split into differently colored segments: setting BoundHighlights rebuilds the text
 * block's inlines, one Run per segment carrying its colors and its comment as a tooltip.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace OTLoV
{
    public class TextBlockParted : TextBlock
    {
        public Gui_Text_with_Highlights BoundHighlights
        {
            get => (Gui_Text_with_Highlights)GetValue(BoundHighlightsProperty);
            set => SetValue(BoundHighlightsProperty, value);
        }

        public static readonly DependencyProperty BoundHighlightsProperty = DependencyProperty.Register
        (
            "BoundHighlights",
            typeof(Gui_Text_with_Highlights),
            typeof(TextBlockParted),
            new UIPropertyMetadata((d, e) =>
            {
                if (d == null || e.NewValue == null) return;
                TextBlockParted TBP = (TextBlockParted)d;
                Gui_Text_with_Highlights N = e.NewValue as Gui_Text_with_Highlights;
                // Old runs are cleared first so each new value replaces rather than appends to the
                // shown text; a null new value returns before this and keeps the old runs.
                TBP.Inlines.Clear();
                foreach (Gui_Text_with_Highlight L in N)
                {
                    Run run = new Run()
                    {
                        Text = L.Text,
                        Background = L.Background,
                        Foreground = L.Foreground,
                        ToolTip = L.Comment,
                    };
                    // The tooltip appears immediately and stays up to 60 seconds.
                    ToolTipService.SetInitialShowDelay(run, 0);
                    ToolTipService.SetShowDuration(run, 60000);
                    TBP.Inlines.Add(run);
                }
            }            
            ));
    }
}
