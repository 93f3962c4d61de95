/*
 * Builds fixed-width text cells and rows for the assistant's reports. Each data cell keeps its raw
 * value for sorting next to text trimmed or padded to its column width. Header cells also wrap
 * their text in a link tag carrying the column index, which AdaReport reads back to sort and to
 * show tooltips. Row classes join their cells' text once into a cached line, and each builder
 * class reuses one static StringBuilder that it resets after every use.
 */
using System.Linq;
using System.Text;
using Logger = Game.Logger;
using Game.Services;
using Game.Session.Sim;
using Game.Util;

namespace Game.UI.Session.Ada
{
    internal class ReportCell : IReportCell
    {
        // Please see memory.md
        public readonly object value;
        /// <summary>
        /// Holds the raw string, int, or Money converted to int, kept beside the formatted text so
        /// rows can be ordered by value.
        /// </summary>
        public readonly string text;

        public enum Alignment
        {
            Left,
            Right
        }

        /// <summary>
        /// Text cells default to left alignment, while the int and Money constructors always
        /// right-align.
        /// </summary>
        public ReportCell(int width, string text, Alignment align = Alignment.Left)
        {
            this.value = text;
            this.text = TrimOrPad(text, width, align);
        }

        public ReportCell(int width, int value)
        {
            this.value = value;
            this.text = TrimOrPad(value.ToString(), width, Alignment.Right);
        }

        public ReportCell(int width, Money cash)
        {
            // Cash values are formatted EXTREMELY rarely, so the cost of allocating a bunch of cash values here is minimal.
            // We do need to save the raw value in order to sort, of course.
            this.value = (int)cash;
            this.text = TrimOrPad(Loc.MoneyAda(cash), width, Alignment.Right);
        }

        public string GetText()
        {
            return this.text;
        }

        /// <summary>
        /// Text that fits exactly is returned unchanged. Longer text is cut to width, ending in the
        /// suffix if one is given, so "Revenue" at width 5 with "." gives "Reve.". Shorter text is
        /// padded with spaces on the side opposite the alignment, so "42" right-aligned at width 5
        /// gives "   42".
        /// </summary>
        internal static string TrimOrPad(string text, int width, Alignment align, string suffix = null)
        {
            if(text.Length == width)
            {
                return text;
            }

            if (text.Length > width)
            {
                return suffix == null ? text.Substring(0, width) : text.Substring(0, width - suffix.Length) + suffix;
            }

            switch (align)
            {
                case Alignment.Left:
                    return text.PadRight(width);
                case Alignment.Right:
                    return text.PadLeft(width);
                default:
                    Logger.Warning("Unknown alignment: " + align);
                    return text;
            }
        }
    }

    internal class ReportHeaderCell : IReportCell
    {
        public readonly int index;
        public readonly string rawtext;
        public readonly string text;
        public readonly string mo;
        /// <summary>
        /// Shared by all header cells; ToStringAndReset leaves it empty for the next constructor.
        /// </summary>
        private static StringBuilder _sb = new StringBuilder(128);

        /// <summary>
        /// Header cells default to right alignment and mark trimmed titles with "."; for index 2
        /// the cached text is the padded title inside &lt;link="2"&gt; and &lt;/link&gt;.
        /// </summary>
        public ReportHeaderCell(int index, int width, string text, string mo, ReportCell.Alignment align = ReportCell.Alignment.Right)
        {
            this.index = index;
            this.rawtext = text;
            this.mo = mo;
            string trimmed = ReportCell.TrimOrPad(text, width, align, ".");
            _sb.Append("<link=\"");
            _sb.Append(index);
            _sb.Append("\">");
            _sb.Append(trimmed);
            _sb.Append("</link>");

            // Allocated cache
            this.text = _sb.ToStringAndReset();
        }

        public string GetText()
        {
            return this.text;
        }
    }

    internal class ReportCellList<T> where T : IReportCell
    {
        // Caches the whole row for convenience
        public readonly string line;
        public readonly IReportCell[] cells;

        private static StringBuilder _sb = new StringBuilder(128);

        /// <summary>
        /// Keeps the array it is given rather than a copy, and joins every cell's text in order
        /// into line.
        /// </summary>
        public ReportCellList(IReportCell[] cells)
        {
            this.cells = cells;
            int len = this.cells.Length;
            for (int i = 0; i < len; i++)
            {
                _sb.Append(this.cells[i].GetText());
            }

            // Allocated cache (Needed for Sort() and other reasons)
            this.line = _sb.ToStringAndReset();
        }

    }

    // We could use one class for both, but doing it this way gives us type safety.
    internal class ReportLine : ReportCellList<ReportCell>
    {
        public ReportLine(ReportCell[] cells) : base(cells)
        {

        }
    }

    internal class ReportHeaderLine : ReportCellList<ReportHeaderCell>
    {
        public ReportHeaderLine(ReportHeaderCell[] cells) : base(cells)
        {

        }
    }
}
