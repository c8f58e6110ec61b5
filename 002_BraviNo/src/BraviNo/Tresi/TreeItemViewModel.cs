/*
 * Base node for a bindable tree: it holds a name, display name, image, selection, visibility and
 * expansion flags, an optional parent and an observable child list. Setters route through
 * RaiseAndSetIfChanged with the property name. A text block and an edit box share one spot, and
 * the TextBlockVisibility setter keeps exactly one of them visible.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Linq;
using Microsoft.FSharp.Linq.RuntimeHelpers;
using Microsoft.FSharp.Quotations;

namespace BraviNo.Tresi
{
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class TreeItemViewModel : ViewModelBase
    {
        internal string name;

        internal string displayName;

        internal bool isSelected;

        internal bool isVisible;

        internal bool isExpanded;

        /// <summary>
        /// F# option; null stands for no parent, and the Parent property converts to and from a
        /// plain reference.
        /// </summary>
        internal FSharpOption<TreeItemViewModel> parent;

        internal Visibility editBoxVisibility;

        internal Visibility textBlockVisibility;

        internal string image;

        internal ObservableCollection<TreeItemViewModel> children;

        public TreeItemViewModel()
        {
            // The child list is created once here and exposed without a setter, so bindings keep
            // the same collection.
            children = new ObservableCollection<TreeItemViewModel>();
            // Start in display mode: text shown, edit box collapsed.
            textBlockVisibility = Visibility.Visible;
            editBoxVisibility = Visibility.Collapsed;
        }

        public ObservableCollection<TreeItemViewModel> Children
        {
            get { return children; }
        }

        public TreeItemViewModel Parent
        {
            get { return parent == null ? null : parent.Value; }
            set { parent = value == null ? null : FSharpOption<TreeItemViewModel>.Some(value); }
        }

        public string Image
        {
            get { return image; }
            set
            {
                RaiseAndSetIfChanged<string>(ref image, value, "Image");
            }
        }

        public Visibility TextBlockVisibility
        {
            get { return textBlockVisibility; }
            set
            {
                // Visible shows the text and collapses the edit box; Hidden is treated like
                // Collapsed, swapping to the edit box. Each call sets both fields and passes both
                // property names.
                switch (value)
                {
                    case Visibility.Visible:
                        RaiseAndSetIfChanged<Visibility>(ref textBlockVisibility, Visibility.Visible, "TextBlockVisibility");
                        RaiseAndSetIfChanged<Visibility>(ref editBoxVisibility, Visibility.Collapsed, "EditBoxVisibility");
                        return;
                    case Visibility.Hidden:
                    case Visibility.Collapsed:
                        RaiseAndSetIfChanged<Visibility>(ref textBlockVisibility, Visibility.Collapsed, "TextBlockVisibility");
                        RaiseAndSetIfChanged<Visibility>(ref editBoxVisibility, Visibility.Visible, "EditBoxVisibility");
                        return;
                    default:
                        // Only reachable with a value outside the three Visibility members, such
                        // as a cast integer.
                        throw new Exception("Unknown visibility");
                }
            }
        }

        public string Name
        {
            get { return name; }
            set
            {
                RaiseAndSetIfChanged<string>(ref name, value, "Name");
            }
        }

        public string DisplayName
        {
            get { return displayName; }
            set
            {
                RaiseAndSetIfChanged<string>(ref displayName, value, "DisplayName");
            }
        }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                RaiseAndSetIfChanged<bool>(ref isExpanded, value, "IsExpanded");
                // Called after every set, whatever RaiseAndSetIfChanged did, so the IsCollapsed
                // name is announced alongside IsExpanded.
                OnPropertyChanged("IsCollapsed");
            }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                RaiseAndSetIfChanged<bool>(ref isSelected, value, "IsSelected");
            }
        }

        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                RaiseAndSetIfChanged<bool>(ref isVisible, value, "IsVisible");
            }
        }
    }
}
