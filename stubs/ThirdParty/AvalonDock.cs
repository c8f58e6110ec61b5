// Stand-in for AvalonDock's layout model (Xceed.Wpf.AvalonDock.Layout), which no registry here
// serves: a document pane is a group of content items, one of them selected.
using System.Collections.ObjectModel;

namespace Xceed.Wpf.AvalonDock.Layout
{
    public class LayoutContent
    {
        public string ContentId { get; set; }
        public string Title { get; set; }
        public object Content { get; set; }
    }

    public class LayoutGroup<T>
    {
        public ObservableCollection<T> Children { get; } = new ObservableCollection<T>();
    }

    public class LayoutDocumentPane : LayoutGroup<LayoutContent>
    {
        public LayoutContent SelectedContent { get; set; }

        public LayoutDocumentPane()
        {
            Children.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null && e.NewItems.Count > 0) SelectedContent = (LayoutContent)e.NewItems[0];
            };
        }
    }
}
