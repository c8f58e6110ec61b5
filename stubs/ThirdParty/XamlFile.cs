// Stand-in for FSharpx's XAML type provider (FSharpx.TypeProviders.XamlProvider), which no registry
// here serves: parses a XAML string and finds its named elements.
using System.Windows;
using System.Windows.Markup;

namespace FSharpx.TypeProviders.XamlProvider
{
    public class XamlFile
    {
        public FrameworkElement Root { get; }

        public XamlFile(string xaml)
        {
            Root = (FrameworkElement)XamlReader.Parse(xaml);
        }

        /// <summary>
        /// The element whose x:Name is name, or null.
        /// </summary>
        public FrameworkElement GetChild(string name)
        {
            return (FrameworkElement)(Root.FindName(name) ?? LogicalTreeHelper.FindLogicalNode(Root, name));
        }
    }
}
