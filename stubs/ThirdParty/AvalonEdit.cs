// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit), which no registry here serves: only the
// members Tresi and its XAML use. A document holds its text and tells of its changes; the editor
// is a text box over it that colours nothing; folding does nothing.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]

namespace ICSharpCode.AvalonEdit.Document
{
    public class TextDocument
    {
        string text = "";

        public string Text
        {
            get { return text; }
            set
            {
                // A null text becomes empty in this stub, unlike AvalonEdit, which throws
                // ArgumentNullException.
                text = value ?? "";
                TextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler TextChanged;
    }
}

namespace ICSharpCode.AvalonEdit.Editing
{
    public class TextArea
    {
    }
}

namespace ICSharpCode.AvalonEdit.Folding
{
    using ICSharpCode.AvalonEdit.Editing;

    public class FoldingManager
    {
        public TextArea TextArea { get; private set; }

        public static FoldingManager Install(TextArea textArea)
        {
            return new FoldingManager { TextArea = textArea };
        }

        public static void Uninstall(FoldingManager manager)
        {
            manager.TextArea = null;
        }
    }
}

namespace ICSharpCode.AvalonEdit
{
    /// <summary>
    /// Shows its Document's text and follows its changes on the UI thread; what the user types
    /// goes back to the document.
    /// </summary>
    public class TextEditor : TextBox
    {
        public static readonly DependencyProperty DocumentProperty = DependencyProperty.Register("Document", typeof(TextDocument), typeof(TextEditor),
            new FrameworkPropertyMetadata(null, (d, e) => ((TextEditor)d).attach((TextDocument)e.OldValue, (TextDocument)e.NewValue)));

        public static readonly DependencyProperty SyntaxHighlightingProperty = DependencyProperty.Register("SyntaxHighlighting", typeof(object), typeof(TextEditor));

        bool showing;

        public TextEditor()
        {
            AcceptsReturn = true;
            AcceptsTab = true;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        public TextDocument Document
        {
            get { return (TextDocument)GetValue(DocumentProperty); }
            set { SetValue(DocumentProperty, value); }
        }

        public object SyntaxHighlighting
        {
            get { return GetValue(SyntaxHighlightingProperty); }
            set { SetValue(SyntaxHighlightingProperty, value); }
        }

        public TextArea TextArea { get; } = new TextArea();

        void attach(TextDocument old, TextDocument document)
        {
            if (old != null) old.TextChanged -= documentChanged;
            if (document != null) document.TextChanged += documentChanged;
            show();
        }

        void documentChanged(object sender, EventArgs e)
        {
            if (Dispatcher.CheckAccess()) show();
            else Dispatcher.BeginInvoke(new Action(show));
        }

        void show()
        {
            var text = Document?.Text ?? "";
            if (Text == text) return;
            showing = true;
            Text = text;
            showing = false;
        }

        /// <summary>
        /// Each keystroke replaces the document's whole Text, so a listener learns only that the
        /// text changed, not the offset and length of the edit as AvalonEdit's document reports
        /// them.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (!showing && Document != null) Document.Text = Text;
        }
    }
}
