// Stand-in for the commercial Aspose.Pdf library: text search with PdfPig (a regular expression over each page's
// letters, the matched letters giving the position) and text changes made in the page's content stream with PDFsharp.
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using Aspose.StandIn;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;

namespace Aspose.Pdf.Text
{
    public class TextFragmentAbsorber
    {
        private readonly string _phrase;
        private bool _regex;

        public TextFragmentAbsorber(string phrase) => _phrase = phrase;

        public TextSearchOptions TextSearchOptions { set => _regex = value.IsRegex; }

        public TextFragmentCollection TextFragments { get; private set; } = new(new());

        /// <summary>Finds the phrase (a regular expression, or plain text) in the letters of every page.</summary>
        internal void Search(Document document)
        {
            var found = new List<TextFragment>();
            var bytes = document.Bytes;
            if (bytes != null)
            {
                var regex = new Regex(_regex ? _phrase : Regex.Escape(_phrase));
                using var pdf = UglyToad.PdfPig.PdfDocument.Open(bytes);
                foreach (var page in pdf.GetPages())
                {
                    var letters = page.Letters;
                    var text = new StringBuilder();
                    var owner = new List<int>();
                    for (var i = 0; i < letters.Count; i++)
                    {
                        text.Append(letters[i].Value);
                        owner.AddRange(Enumerable.Repeat(i, letters[i].Value.Length));
                    }
                    foreach (Match match in regex.Matches(text.ToString()))
                    {
                        if (match.Length == 0)
                            continue;
                        var first = owner[match.Index];
                        var matched = letters.Skip(first).Take(owner[match.Index + match.Length - 1] - first + 1).ToList();
                        found.Add(new TextFragment(document, page.Number, first, letters.Count, matched, match.Value));
                    }
                }
            }
            TextFragments = new TextFragmentCollection(found);
        }
    }

    public class TextSearchOptions
    {
        internal bool IsRegex { get; }

        public TextSearchOptions(bool isRegularExpressionUsed) => IsRegex = isRegularExpressionUsed;
    }

    public class TextFragmentCollection : IEnumerable<TextFragment>
    {
        private readonly List<TextFragment> _fragments;

        internal TextFragmentCollection(List<TextFragment> fragments) => _fragments = fragments;

        public IEnumerator<TextFragment> GetEnumerator() => _fragments.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Matched text on a page. Setting Text or TextState.Invisible changes the page when the document is next saved or
    /// used: the matched glyphs are dropped (the new text, unless blank, drawn in their place) or painted invisibly.
    /// </summary>
    public class TextFragment
    {
        private string _text;
        internal readonly Document Document;
        internal readonly int Revision, Start, PageLetters;
        /// <summary>Each matched letter's advance in thousandths of its font size.</summary>
        internal readonly double[] Advances;
        internal readonly double Baseline, Size;
        internal bool Hidden, Changed;

        internal TextFragment(Document document, int page, int start, int pageLetters, List<UglyToad.PdfPig.Content.Letter> letters, string text)
        {
            Document = document;
            Revision = document.Revision;
            Start = start;
            PageLetters = pageLetters;
            Advances = letters.Select(l => l.PointSize == 0 ? 0 : 1000 * l.Width / Math.Abs(l.PointSize)).ToArray();
            Baseline = letters[0].StartBaseLine.Y;
            Size = Math.Abs(letters[0].PointSize);
            _text = text;
            Page = new Page(page);
            Position = new Position(letters.Min(l => l.StartBaseLine.X));
            Rectangle = new Rectangle(letters.Max(l => l.BoundingBox.Top));
            TextState = new TextFragmentState(this);
        }

        internal int Count => Advances.Length;

        public string Text
        {
            get => _text;
            set
            {
                _text = value ?? "";
                Changed = true;
                Document.AddEdit(this);
            }
        }

        public TextFragmentState TextState { get; }
        public Aspose.Pdf.Page Page { get; }
        public Position Position { get; }
        public Aspose.Pdf.Rectangle Rectangle { get; }
    }

    public class TextFragmentState
    {
        private readonly TextFragment _fragment;

        internal TextFragmentState(TextFragment fragment) => _fragment = fragment;

        /// <summary>True: the text stays on the page (a search still finds it) but is not painted (render mode 3).</summary>
        public bool Invisible
        {
            set
            {
                _fragment.Hidden = value;
                _fragment.Document.AddEdit(_fragment);
            }
        }
    }

    public class Position
    {
        internal Position(double x) => XIndent = x;

        public double XIndent { get; }
    }

    /// <summary>
    /// Applies fragment changes to the page content: the text-showing operators are walked in order, each character code
    /// standing for the PdfPig letter of the same index; an operator holding changed letters is split into TJ operators
    /// (hidden ones wrapped in render mode 3, dropped ones replaced by the same advance, so what follows keeps its place).
    /// </summary>
    internal static class TextEdit
    {
        public static void Apply(PdfDocument pdf, List<TextFragment> edits)
        {
            foreach (var group in edits.GroupBy(e => e.Page.Number))
            {
                var page = pdf.Pages[group.Key - 1];
                var actions = new Dictionary<int, double?>();
                foreach (var edit in group)
                {
                    for (var i = 0; i < edit.Count; i++)
                    {
                        if (edit.Changed)
                            actions[edit.Start + i] = edit.Advances[i];
                        else if (edit.Hidden)
                            actions.TryAdd(edit.Start + i, null);
                    }
                }
                var content = Rewrite(page, actions, out var letters);
                // A page whose text is shown otherwise (e.g. inside form XObjects) cannot be mapped: it is left as it is.
                if (letters != group.First().PageLetters)
                    continue;
                page.Contents.ReplaceContent(content);
                foreach (var edit in group.Where(e => e.Changed && !e.Hidden && e.Text.Trim().Length > 0))
                {
                    using var gfx = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append);
                    gfx.DrawString(edit.Text, PlainPdf.Font(new TextRun { Size = edit.Size }), XBrushes.Black,
                        edit.Position.XIndent, page.Height.Point - edit.Baseline, XStringFormats.BaseLineLeft);
                }
            }
        }

        /// <summary>The page's content with the actions applied (letter index to null: hide; to an advance: drop).</summary>
        private static CSequence Rewrite(PdfPage page, Dictionary<int, double?> actions, out int letter)
        {
            var fonts = page.Resources.Elements.GetDictionary("/Font");
            var result = new CSequence();
            var saved = new Stack<(int, CObject)>();
            var width = 1;
            CObject mode = new CInteger { Value = 0 };
            letter = 0;
            foreach (var item in ContentReader.ReadContent(page))
            {
                var op = (COperator)item;
                switch (op.Name)
                {
                    case "q":
                        saved.Push((width, mode));
                        break;
                    case "Q" when saved.Count > 0:
                        (width, mode) = saved.Pop();
                        break;
                    case "Tf":
                        width = fonts?.Elements.GetDictionary(((CName)op.Operands[0]).Name)?.Elements.GetName("/Subtype") == "/Type0" ? 2 : 1;
                        break;
                    case "Tr":
                        mode = op.Operands[0];
                        break;
                    case "Tj" or "TJ" or "'" or "\"":
                        var parts = op.Name == "TJ" ? ((CArray)op.Operands[0]).ToList() : new List<CObject> { op.Operands[op.Operands.Count - 1] };
                        var codes = parts.OfType<CString>().Sum(s => s.Value.Length / width);
                        if (!Enumerable.Range(letter, codes).Any(actions.ContainsKey))
                        {
                            letter += codes;
                            break;
                        }
                        if (op.Name == "\"")
                        {
                            result.Add(Op("Tw", op.Operands[0]));
                            result.Add(Op("Tc", op.Operands[1]));
                        }
                        if (op.Name is "'" or "\"")
                            result.Add(Op("T*"));
                        Split(parts, width, actions, ref letter, mode, result);
                        continue;
                }
                result.Add(op);
            }
            return result;
        }

        private static void Split(List<CObject> parts, int width, Dictionary<int, double?> actions, ref int letter, CObject mode, CSequence result)
        {
            var kind = -1; // 0 shown as before, 1 hidden, 2 dropped
            CArray array = null;
            void Emit()
            {
                if (array == null)
                    return;
                if (kind == 1)
                    result.Add(Op("Tr", new CInteger { Value = 3 }));
                result.Add(Op("TJ", array));
                if (kind == 1)
                    result.Add(Op("Tr", mode));
            }
            foreach (var part in parts)
            {
                if (part is not CString text)
                {
                    if (array == null)
                        (kind, array) = (0, new CArray());
                    array.Add(part);
                    continue;
                }
                for (var i = 0; i + width <= text.Value.Length; i += width, letter++)
                {
                    var action = actions.TryGetValue(letter, out var a) ? a : -1;
                    var k = action == -1 ? 0 : action == null ? 1 : 2;
                    if (k != kind)
                    {
                        Emit();
                        (kind, array) = (k, new CArray());
                    }
                    var code = text.Value.Substring(i, width);
                    if (k == 2)
                        array.Add(new CReal { Value = -action.Value });
                    else if (array.Count > 0 && array[array.Count - 1] is CString last)
                        last.Value += code;
                    else
                        array.Add(new CString { Value = code, CStringType = text.CStringType });
                }
            }
            Emit();
        }

        private static COperator Op(string name, params CObject[] operands)
        {
            var op = OpCodes.OperatorFromName(name);
            foreach (var operand in operands)
                op.Operands.Add(operand);
            return op;
        }
    }
}
