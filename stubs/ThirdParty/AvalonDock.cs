// Stand-in for AvalonDock's layout model (Xceed.Wpf.AvalonDock.Layout), which no registry here
// serves: a document pane is a group of content items, one of them selected.
using System.Collections.ObjectModel;
using System.ComponentModel;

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

    /// <summary>
    /// A content item added is the one selected; the change of selection is told to bindings.
    /// </summary>
    public class LayoutDocumentPane : LayoutGroup<LayoutContent>, INotifyPropertyChanged
    {
        LayoutContent selectedContent;

        public event PropertyChangedEventHandler PropertyChanged;

        public LayoutContent SelectedContent
        {
            get { return selectedContent; }
            set
            {
                selectedContent = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelectedContent"));
            }
        }

        public LayoutDocumentPane()
        {
            Children.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null && e.NewItems.Count > 0) SelectedContent = (LayoutContent)e.NewItems[0];
            };
        }
    }
}
