using System;
using System.Collections.ObjectModel;
using System.Windows;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilationServices;
using Microsoft.FSharp.Linq;
using Microsoft.FSharp.Linq.RuntimeHelpers;
using Microsoft.FSharp.Quotations;

namespace BraviNo.Tresi
{
    /// <summary>
    /// Base node of the project tree. Most properties here only have setters, each storing the
    /// value and raising a change notice for bindings.
    /// </summary>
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
        /// None marks a node with no parent. Callers that read parent.Value assume the node is not
        /// the root.
        /// </summary>
        internal FSharpOption<TreeItemViewModel> parent;

        internal Visibility editBoxVisibility;

        internal Visibility textBlockVisibility;

        internal string image;

        internal ObservableCollection<TreeItemViewModel> children;

        public string Image
        {
            set
            {
                RaiseAndSetIfChanged<string>(ref image, value, "Image");
            }
        }

        public Visibility TextBlockVisibility
        {
            set
            {
                // The text block and edit box are always set together, so this setter leaves one
                // visible and the other collapsed. Hidden is treated like Collapsed, and any other
                // value throws.
                switch (value)
                {
                    case Visibility.Visible:
                        RaiseAndSetIfChanged<Visibility>(ref textBlockVisibility, Visibility.Visible, "TextBoxVisibility");
                        RaiseAndSetIfChanged<Visibility>(ref editBoxVisibility, Visibility.Collapsed, "EditBoxVisibility");
                        return;
                    case Visibility.Hidden:
                    case Visibility.Collapsed:
                        RaiseAndSetIfChanged<Visibility>(ref textBlockVisibility, Visibility.Collapsed, "TextBoxVisibility");
                        RaiseAndSetIfChanged<Visibility>(ref editBoxVisibility, Visibility.Visible, "EditBoxVisibility");
                        return;
                    default:
                        throw new Exception("Unknown visibility");
                }
            }
        }

        public string Name
        {
            set
            {
                RaiseAndSetIfChanged<string>(ref name, value, "Name");
            }
        }

        public string DisplayName
        {
            set
            {
                RaiseAndSetIfChanged<string>(ref displayName, value, "DisplayName");
            }
        }

        public bool IsExpanded
        {
            set
            {
                RaiseAndSetIfChanged<bool>(ref isExpanded, value, "IsExpanded");
                // Raised on every set, even when the value is unchanged, so anything bound to
                // IsCollapsed reads it again each time.
                OnPropertyChanged("IsCollapsed");
            }
        }

        public bool IsSelected
        {
            set
            {
                RaiseAndSetIfChanged<bool>(ref isSelected, value, "IsSelected");
            }
        }

        public bool IsVisible
        {
            set
            {
                RaiseAndSetIfChanged<bool>(ref isVisible, value, "IsVisible");
            }
        }
    }
}
