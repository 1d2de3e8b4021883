/*
 * Declares two attached properties, StatusIdTarget (int) and MatchBackgroundBrush (Brush), which
 * XAML can set on any element through the standard Get/Set accessor pair. They are registered
 * without metadata, so unset values read as 0 and null. This class itself attaches no behaviour to
 * them.
 */
using System.Windows;
using System.Windows.Media;

namespace ToolControlGUI.Tools.StatusTypes
{
    public class ToolStatusButton
    {
        public static readonly DependencyProperty StatusIdTargetProperty = DependencyProperty.RegisterAttached("StatusIdTarget", typeof(int), typeof(ToolStatusButton));
        public static int GetStatusIdTarget(DependencyObject obj)
        {
            return (int)obj.GetValue(StatusIdTargetProperty);
        }
        public static void SetStatusIdTarget(DependencyObject obj, int value)
        {
            obj.SetValue(StatusIdTargetProperty, value);
        }

        public static readonly DependencyProperty MatchBackgroundBrushProperty = DependencyProperty.RegisterAttached("MatchBackgroundBrush", typeof(Brush), typeof(ToolStatusButton));
        public static Brush GetMatchBackgroundBrush(DependencyObject obj)
        {
            return (Brush)obj.GetValue(MatchBackgroundBrushProperty);
        }
        public static void SetMatchBackgroundBrush(DependencyObject obj, Brush value)
        {
            obj.SetValue(MatchBackgroundBrushProperty, value);
        }
    }
}
