/*
 * Draws a compact strip of colored bars for a highlight list. Whenever the bound Gui_Highlights
 * changes, the property callback builds a frozen drawing with one bar per highlight and replaces
 * the border's child with a rectangle filled by it. A null new value returns early, so the
 * previous strip stays.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace OTLoV
{
    public class Border_AggregatedHighlights : Border
    {
        public Gui_Highlights BoundHighlights
        {
            get => (Gui_Highlights)GetValue(BoundHighlightsProperty);
            set => SetValue(BoundHighlightsProperty, value);
        }

        public static readonly DependencyProperty BoundHighlightsProperty = DependencyProperty.Register
        (
            "BoundHighlights",
            typeof(Gui_Highlights),
            typeof(Border_AggregatedHighlights),
            new UIPropertyMetadata((d, e) =>
            {
                if (d == null || e.NewValue == null) return;
                double BlockSpacing = 5;
                double BlockWidth = 4;
                Border BiH = d as Border_AggregatedHighlights;
                Gui_Highlights gH = e.NewValue as Gui_Highlights;
                DrawingGroup D = new DrawingGroup();
                // 20 / BlockSpacing is 4, so at most four bars are drawn, each 4 units wide and 18
                // tall, at x = 0, 5, 10 and 15, in that highlight's cached single brush.
                for (int i = 0; i < Math.Min(gH.Count, 20 / BlockSpacing); i++) D.Children.Add(new GeometryDrawing(gH[i].SingleBrush, null, new RectangleGeometry(new Rect(i * BlockSpacing, 0, BlockWidth, 18))));
                DrawingBrush Brush = new DrawingBrush(D)
                {
                    Stretch = Stretch.None,
                    
                    AlignmentX = AlignmentX.Left,
                    
                    Opacity = 1.0
                };
                // Freezing makes the drawing and brush read-only so they can be used without
                // change tracking.
                D.Freeze();
                Brush.Freeze();
                BiH.Child = new Rectangle()
                {
                    Fill = Brush,
                    Width = BiH.Width,
                    Height = BiH.Height,
                    SnapsToDevicePixels = true
                };
            }
        ));
    }
}
