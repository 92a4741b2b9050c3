/*
 * Holds shared UI helpers and constants as static readonly fields: a generic visual tree search,
 * timing values, default colors with matching brushes, and a four-entry brush palette.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace OTLoV
{
    public static class GU
    {
        #region Misc Constants
        /// <summary>
        /// Searches depth-first: each child is tested before its own subtree is searched, and the
        /// first match in that order is returned, or null when no descendant is a T.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child is T)
                {
                    return (T)child;
                }

                child = FindVisualChild<T>(child);
                if (child != null)
                {
                    return (T)child;
                }
            }

            return null;
        }

        public static readonly int TreeIndentationWidth = 18;
        /// <summary>
        /// The TimeSpan arguments are days, hours, minutes, seconds and milliseconds here, giving
        /// 100 ms, and days, hours, minutes and seconds below, giving 5 seconds.
        /// </summary>
        public static readonly TimeSpan UIUpdateInterval = new TimeSpan(0, 0, 0, 0, 100);
        public static readonly TimeSpan UIHideError = new TimeSpan(0, 0, 0, 5);
        #endregion

        #region Miscellaneous Brushes
        public static readonly Color DefaultBackgroundColor = Colors.Transparent;
        public static readonly Color DefaultForegroundColor = SystemColors.ControlTextColor;
        public static readonly Color DefaultHighlightBGColor = Colors.Purple;
        public static readonly Color DefaultHighlightFGColor = Colors.Yellow;

        public static readonly Brush DefaultBackground = new SolidColorBrush(DefaultBackgroundColor);
        public static readonly Brush DefaultForeground = new SolidColorBrush(DefaultForegroundColor);
        public static readonly Brush DefaultHighlightBG = new SolidColorBrush(DefaultHighlightBGColor);
        public static readonly Brush DefaultHighlightFG = new SolidColorBrush(DefaultHighlightFGColor);
        #endregion

        #region ProgressBar Brushes
        /// <summary>
        /// Index 0 is transparent so it paints nothing; higher indexes give progressively stronger
        /// warm colors.
        /// </summary>
        public static readonly Brush[] ErrorColors = new Brush[]
        {
            Brushes.Transparent,
            Brushes.Wheat,
            Brushes.Orange,
            Brushes.OrangeRed
        };
        #endregion
    }
}
