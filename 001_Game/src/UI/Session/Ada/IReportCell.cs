/*
 * A report cell that supplies its display text.
 */
using UnityEngine;

namespace Game.UI.Session.Ada {
    internal interface IReportCell
    {
        string GetText();
    }
}
