/*
 * The table behind one assistant report: a title, a header line and the data lines. Lines keep
 * their cells, so the table can be sorted by any column's raw value; the body text is only
 * joined when Build is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Game.Util;

namespace Game.UI.Session.Ada
{
    internal class ReportDataModel
    {
        [Flags]
        public enum Options
        {
            InitialSortNone = 0,
            InitialSortAscending = 1,
            InitialSortDescending = 2,
        }

        public readonly string title;
        public readonly ReportHeaderLine header;
        private readonly Options _options;
        private readonly List<ReportLine> _lines = new List<ReportLine>();

        private int _sortColumn = -1;
        private bool _sortAscending;

        private static StringBuilder _sb = new StringBuilder(1024);

        public ReportDataModel(string title, Options options, ReportHeaderCell[] header)
        {
            this.title = title;
            this._options = options;
            this.header = new ReportHeaderLine(header);
        }

        public int columns { get { return header.cells.Length; } }

        public bool IsOptionSet(Options option)
        {
            return (_options & option) == option && option != Options.InitialSortNone;
        }

        /// <summary>A null line (a row the generator has nothing for) adds nothing.</summary>
        public void AddCells(params ReportCell[] cells)
        {
            if (cells != null) {
                _lines.Add(new ReportLine(cells));
            }
        }

        /// <summary>
        /// Sorts by the column's raw values. Without a direction, sorting the same column again
        /// flips the order and a new column starts ascending. Equal values keep their order.
        /// </summary>
        public void Sort(int column, bool? ascending = null)
        {
            _sortAscending = ascending ?? (column == _sortColumn ? !_sortAscending : true);
            _sortColumn = column;
            var sorted = _lines.OrderBy(l => l, new LineComparer(column, _sortAscending)).ToList();
            _lines.Clear();
            _lines.AddRange(sorted);
        }

        public string Build()
        {
            for (int i = 0, c = _lines.Count; i < c; i++)
            {
                _sb.AppendLine(_lines[i].line);
            }
            return _sb.ToStringAndReset();
        }

        private class LineComparer : IComparer<ReportLine>
        {
            private readonly int _column;
            private readonly int _sign;

            public LineComparer(int column, bool ascending)
            {
                _column = column;
                _sign = ascending ? 1 : -1;
            }

            public int Compare(ReportLine a, ReportLine b)
            {
                object va = ValueOf(a), vb = ValueOf(b);
                int result;
                if (va is int && vb is int)
                {
                    result = ((int)va).CompareTo((int)vb);
                }
                else
                {
                    result = string.Compare(Convert.ToString(va), Convert.ToString(vb), StringComparison.OrdinalIgnoreCase);
                }
                return _sign * result;
            }

            private object ValueOf(ReportLine line)
            {
                return _column < line.cells.Length ? ((ReportCell)line.cells[_column]).value : null;
            }
        }
    }
}
