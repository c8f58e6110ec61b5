// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit), which no registry here serves: only the
// members Tresi calls. A document holds its text; folding does nothing.
namespace ICSharpCode.AvalonEdit.Document
{
    public class TextDocument
    {
        public string Text { get; set; } = "";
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
