// Stand-in for MahApps.Metro's controls, which no registry here serves: the attached properties
// that the hub editor sets hold their values; the tab control is a plain TabControl.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MahApps.Metro.Controls
{
    public static class ControlsHelper
    {
        public static readonly DependencyProperty HeaderFontWeightProperty =
            DependencyProperty.RegisterAttached("HeaderFontWeight", typeof(FontWeight), typeof(ControlsHelper), new PropertyMetadata(FontWeights.Normal));

        public static readonly DependencyProperty GroupBoxHeaderForegroundProperty =
            DependencyProperty.RegisterAttached("GroupBoxHeaderForeground", typeof(Brush), typeof(ControlsHelper), new PropertyMetadata(null));

        public static readonly DependencyProperty HeaderFontSizeProperty =
            DependencyProperty.RegisterAttached("HeaderFontSize", typeof(double), typeof(ControlsHelper), new PropertyMetadata(SystemFonts.MessageFontSize));

        public static FontWeight GetHeaderFontWeight(UIElement element) => (FontWeight)element.GetValue(HeaderFontWeightProperty);

        public static void SetHeaderFontWeight(UIElement element, FontWeight value) => element.SetValue(HeaderFontWeightProperty, value);

        public static Brush GetGroupBoxHeaderForeground(UIElement element) => (Brush)element.GetValue(GroupBoxHeaderForegroundProperty);

        public static void SetGroupBoxHeaderForeground(UIElement element, Brush value) => element.SetValue(GroupBoxHeaderForegroundProperty, value);

        public static double GetHeaderFontSize(UIElement element) => (double)element.GetValue(HeaderFontSizeProperty);

        public static void SetHeaderFontSize(UIElement element, double value) => element.SetValue(HeaderFontSizeProperty, value);
    }

    /// <summary>
    /// An empty subclass in this stub, so tabs switch without MahApps' content animation and wrap
    /// onto rows as a plain TabControl's do, where MahApps keeps them in one row.
    /// </summary>
    public class MetroAnimatedSingleRowTabControl : TabControl
    {
    }
}
