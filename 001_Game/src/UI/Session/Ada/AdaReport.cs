/*
 * Runs the assistant's report popup. Each selector button maps a report type through HANDLERS to a
 * generator that returns a ReportDataModel. ShowModel may pre-sort that model by its first column,
 * and RefreshView renders it into title, header and body text. The header text carries link tags
 * holding column numbers, and a helper component on it turns clicks into SortCurrentReport calls
 * and hovers into tooltip text from GetMouseOver. _model is the state shared by rendering, sorting
 * and tooltips, and it is dropped on release. Every shown type goes into a static set so that
 * seeing all of them fires an achievement.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Music;
using Game;
using Game.Services;
using Game.Session.Sim;
using Game.UI;
using Game.UI.Popups;
using Game.UI.Session;
using Game.UI.Session.Ada;
using Game.Util;
using Logger = Game.Logger;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Input = UnityEngine.Input;

namespace Game.UI.Session.Ada
{
    public class AdaReport : BasePopup
    {
        /// <summary>
        /// The members before TOTAL are the real reports and TOTAL counts them, so it must stay
        /// last; RegisterSeen compares the seen-set size against it, and TOTAL itself has no
        /// handler.
        /// </summary>
        public enum Type
        {
            BudgetOverview,
            BudgetDetails,
            TenantOverview,
            TenantListing,
            Utilities,
            Services,
            Infrastructure,
            Population,
            Visitors,
            PeepFeedback,
            Art,
            Prestige,
            TOTAL,
        }

        /// <summary>
        /// Tracks which report types have been shown; once all of them have been seen, the achievement is triggered.
        /// This is session-only. Restarting the game resets it.
        /// </summary>
        private static HashSet<Type> _seenThisSession = new HashSet<Type>();

        // UI stuff
        private TextMeshProUGUI _title;
        private TextMeshProUGUI _header;
        private TextMeshProUGUI _body;

        // The currently-shown item. Needed for re-sorting and re-formating.
        // For memory reasons it's a data model, which generates strings only when they're needed.
        // Relevant memory pitfalls are doc'd in memory.md.
        private ReportDataModel _model;

        /// <summary>
        /// Maps each report type to the generator that builds its model on demand; a type missing
        /// here makes ShowModel log a warning and leave the current view as it is.
        /// </summary>
        private static readonly Dictionary<AdaReport.Type, Func<ReportDataModel>> HANDLERS = new Dictionary<Type, Func<ReportDataModel>>(new AdaReportTypeEqualityComparer())
        {
            {Type.BudgetOverview, AdaReportGenerator.GetBudgetOverview},
            {Type.BudgetDetails, AdaReportGenerator.GetBudgetDetails},
            {Type.TenantOverview, AdaReportGenerator.GetTenantOverview},
            {Type.TenantListing, AdaReportGenerator.GetTenantListing},
            {Type.Utilities, AdaReportGenerator.GetUtilities},
            {Type.Services, AdaReportGenerator.GetServices},
            {Type.Infrastructure, AdaReportGenerator.GetInfrastructure},
            {Type.Population, AdaReportGenerator.GetPopulation},
            {Type.Visitors, AdaReportGenerator.GetVisitors},
            {Type.PeepFeedback, AdaReportGenerator.GetPeepFeedback},
            {Type.Art, AdaReportGenerator.GetArt},
            {Type.Prestige, AdaReportGenerator.GetPrestige},
        };

        /// <summary>
        /// Compares and hashes report types by their underlying integer value, so HANDLERS lookups
        /// need nothing from the default enum comparer.
        /// </summary>
        private class AdaReportTypeEqualityComparer : IEqualityComparer<AdaReport.Type>
        {
            public bool Equals(AdaReport.Type x, AdaReport.Type y)
            {
                return x == y;
            }

            public int GetHashCode(AdaReport.Type obj)
            {
                return (int)obj;
            }
        }

        // Please call this instead of constructing. It does a little bit of setup to call the real Constructor,
        // and then initializes a few parameters.
        public static new void Show(Type type)
        {
            // ShowModel writes into the text meshes that InitializeGameObject looks up, so the
            // popup is added to the dialog stack before the first report is shown.
            AdaReport a = new AdaReport();
            Game.serv.dialogs.AddPopup(a);
            a.ShowModel(type); 
        }

        // We use this to check if Report UI is currently active
        public static bool IsShowing => Game.serv.dialogs.TopPopupUnsafe is AdaReport;

        protected override GameObject CreateAndAttachGameObject()
        {
            return UIUtil.MakeUIPrefab(UIPrefab.AdaReport, UIUtil.FindCanvas());
        }

        protected override void InitializeGameObject()
        {
            Button closeButton = UIUtil.GetButton(_go, "Panel/Selections/Close Button");
            closeButton.onClick.AddListener(Hide);
            UIUtil.SetScrollRectElasticity(_go, "Panel/Printout/ScrollView");

            _title = UIUtil.GetTextMesh(_go, "Panel/Printout/Title");
            _body = UIUtil.GetTextMesh(_go, "Panel/Printout/ScrollView/Content/Text");
            _header = UIUtil.GetTextMesh(_go, "Panel/Printout/Header Text");

            // Until a report button is clicked, the printout shows the intro text with no column
            // header, and _model stays null.
            _title.text = Loc.Get("ada.intro.title");
            _body.text = Loc.Get("ada.intro");
            _header.gameObject.SetActive(false);

            // We use a custom scrollbar so that it doesn't jerk every time the text updates.
            UIUtil.GetChild(_go, "Panel/Printout/Scrollbar").SetActive(false);

            GameObject reportButtons = UIUtil.GetChild(_go, "Panel/Selections/Reports");

            // Wish there were an easier way to do this, but it doesn't seem static data can be easily modified.
            AddButton(reportButtons, Type.BudgetOverview, "adarep.button.cashover");
            AddButton(reportButtons, Type.BudgetDetails, "adarep.button.cashflow");
            AddButton(reportButtons, Type.TenantOverview, "adarep.button.tenantsover");
            AddButton(reportButtons, Type.TenantListing, "adarep.button.tenants");
            AddButton(reportButtons, Type.Infrastructure, "adarep.button.infra");
            AddButton(reportButtons, Type.Services, "adarep.button.services");
            AddButton(reportButtons, Type.Utilities, "adarep.button.utils");
            AddButton(reportButtons, Type.Population, "adarep.button.peeps");
            AddButton(reportButtons, Type.Visitors, "adarep.button.visitors");
            AddButton(reportButtons, Type.Art, "adarep.button.art");
            AddButton(reportButtons, Type.Prestige, "adarep.button.prestige");
            AddButton(reportButtons, Type.PeepFeedback, "adarep.button.feedback");

            // The helper sits on the header text because that is where ReportHeaderCell puts its
            // link tags; it needs the back reference to sort and to fetch tooltips.
            LinkClickHelper help = _header.gameObject.AddComponent<LinkClickHelper>();
            help.report = this;

            // The tooltip type is registered on open and unregistered in ReleaseGameObject;
            // LinkClickHelper only acts while this type is the one showing.
            Game.serv.mouseovers.Register(MouseOvers.MouseOverType.AdaMouseover, new AdaMouseover());
            Game.serv.audio.PlayUISFX(UIEffectType.AdaOpen);
        }

        private void AddButton(GameObject container, Type type, string lockey)
        {
            GameObject go = UIUtil.MakeUIPrefab(UIPrefab.AdaButton, container);
            AdaReportButton ctx = go.GetComponent<AdaReportButton>();
            // The lambda captures ctx, so OnReportClick reads the type stored on the button
            // itself.
            ctx.Initialize(lockey, type, () => OnReportClick(ctx));
        }

        protected override void ReleaseGameObject()
        {
            Game.serv.mouseovers.Unregister(MouseOvers.MouseOverType.AdaMouseover);

            // Remove listeners
            GameObject parent = UIUtil.GetChild(_go, "Panel/Selections/Reports");
            // Each child of the Reports container is one AdaReportButton prefab, whose clickable
            // element sits under the same Button path that its Initialize wired up.
            UIUtil.WalkChildren(parent, (tr) => UIUtil.GetButton(tr.gameObject, "Button").onClick.RemoveAllListeners(), false);

            // Holding references might be a memory leak
            _model = null;
            _body = null;
            _header = null;
            _title = null;
        }

        public void Hide()
        {
            Game.serv.dialogs.RemovePopup(this);
        }

        private void RefreshView()
        {
            _title.text = _model.title;
            // The body string is rebuilt from the model in its current order, so a sort only shows
            // after this refresh.
            _body.text = _model.Build();
            _header.text = _model.header.line;
            // With one column or fewer there is nothing to sort by, so the header is hidden.
            _header.gameObject.SetActive(_model.columns > 1);

            // Always scroll to the top
            UIUtil.GetChild(_go, "Panel/Printout/ScrollView").GetComponent<ScrollRect>().verticalNormalizedPosition = 1;

            // Show or hide custom scrollbar when refreshed
            UIUtil.ShowOrHideScrollbar(_body.transform.parent.gameObject, UIUtil.GetChild(_go, "Panel/Printout/Scrollbar"));

            // Clean up models/strings/etc
            Game.instance.ReclaimMemoryAsync(true);
        }

        /// <summary>
        /// Called with the column number parsed from a clicked header link; a column at or past the
        /// model's column count is ignored rather than sorted.
        /// </summary>
        public void SortCurrentReport(int column)
        {
            if (column >= _model.columns)
            {
                // No hidden columns, copy ACE's behavior
                return;
            }

            _model.Sort(column);
            RefreshView();
        }

        private void OnReportClick(AdaReportButton ctx)
        {
            ShowModel(ctx.type);
        }

        private void ShowModel(AdaReport.Type type)
        {
            Func<ReportDataModel> getter = HANDLERS.FindOrNull(type);
            if(getter == null)
            {
                Logger.Warning("Unknown report type: " + type);
                return;
            }

            // Each call builds a fresh model from the current simulation state and replaces the
            // previous one.
            _model = getter();
            // If both initial-sort options are set, the descending sort runs last and decides the
            // order.
            if(_model.IsOptionSet(ReportDataModel.Options.InitialSortAscending))
            {
                _model.Sort(0, true);
            }
            if(_model.IsOptionSet(ReportDataModel.Options.InitialSortDescending))
            {
                _model.Sort(0, false);
            }

            RefreshView();
            // Only a type that actually produced a model counts toward the achievement, since
            // unknown types return earlier.
            RegisterSeen(type);
        }

        /// <summary>
        /// Lives on the header text object. Clicks sort by the column under the cursor, and each
        /// frame while the assistant tooltip is showing, the hovered column's tip is pushed to it.
        /// lastIndexMO remembers the last hovered column so the tooltip text is rebuilt only when
        /// the column changes.
        /// </summary>
        private class LinkClickHelper : MonoBehaviour, IPointerClickHandler
        {
            public AdaReport report;
            public int lastIndexMO = -1;

            private int FindIndexUnderCursor()
            {
                var t = gameObject.GetComponent<TextMeshProUGUI>();
                // Returns -1 when the cursor is over no link or the link ID is not an integer;
                // otherwise the ID is the column index written by ReportHeaderCell, so <link="2">
                // yields 2.
                int linkIndex = TMP_TextUtilities.FindIntersectingLink(t, Input.mousePosition, null);
                if(linkIndex == -1)
                {
                    return -1;
                }

                var linkInfo = t.textInfo.linkInfo[linkIndex];
                string id = linkInfo.GetLinkID();
                int index = -1;

                if (!int.TryParse(id, out index))
                {
                    return -1;
                }

                return index;
            }

            public void OnPointerClick(PointerEventData eventData)
            {
                if(report == null)
                {
                    return;
                }

                int index = FindIndexUnderCursor();
                if (index != -1)
                {
                    report.SortCurrentReport(index);
                }
            }

            private void UpdateMouseOver(int column)
            {
                if (Game.serv.mouseovers.showingType != MouseOvers.MouseOverType.AdaMouseover)
                {
                    return;
                }
                // Moving off the header records -1 without touching the text, so coming back to
                // the same column afterwards still refreshes the tip.
                if (column == this.lastIndexMO)
                {
                    return;
                }

                this.lastIndexMO = column;
                if (Game.serv.mouseovers.GetMouseOverUnsafe(MouseOvers.MouseOverType.AdaMouseover) is AdaMouseover mo && column != -1)
                {
                    var text = report.GetMouseOver(column);
                    mo.SetText(text);
                }
            }

            private void OnDestroy()
            {
                // With the reference cleared, OnPointerClick and Update do nothing from here on.
                report = null;
            }

            private void Update()
            {
                if(Game.serv.mouseovers.showingType == MouseOvers.MouseOverType.AdaMouseover && report != null)
                {
                    int column = FindIndexUnderCursor();
                    UpdateMouseOver(column);
                }
            }
        }

        /// <summary>
        /// Returns an empty string with no model, as during the intro or after release. It returns
        /// the report title for -1 or a column past the header, and otherwise the header cell's tip
        /// text inserted into the localized template.
        /// </summary>
        public string GetMouseOver(int column)
        {
            if(_model == null)
            {
                return string.Empty;
            }

            if(column == -1 || column >= _model.columns)
            {
                return _model.title;
            }

            // Header cells are cast to ReportHeaderCell to read their tooltip text.
            string mo = ((ReportHeaderCell)_model.header.cells[column]).mo;
            return Loc.Get("adarep.mo.template", "text", mo);
        }


        /// <summary>
        /// Records a shown type. When the set holds as many entries as TOTAL, one for each real
        /// type, the achievement hook fires and the set is emptied, so another full round in the
        /// same session fires it again.
        /// </summary>
        private static void RegisterSeen(AdaReport.Type type)
        {
            _seenThisSession.Add(type);

            if(_seenThisSession.Count == (int)AdaReport.Type.TOTAL)
            {
                Game.serv.achievements.OnAfterAdaSeenAll();
                _seenThisSession.Clear();
            }
        }

    }
}
