/*
 * Maps each UIPrefab key to the resource path of its UI prefab, which UIUtil.MakeUIPrefab passes
 * to Resources.Load before instantiating the result. The table is one static dictionary, built
 * when the class is first used and afterwards only read through Get. When Get yields null,
 * MakeUIPrefab returns null without logging anything more itself.
 */
using System.Collections.Generic;
using System.Linq;
 
namespace Game.Util
{
    /// <summary>
    /// Values are paths relative to a Resources folder, with '/' separators and no file extension,
    /// as Resources.Load expects. Entries without a folder, such as the hint panel and the simple
    /// flyout, sit at the top of that folder. Adding a new UI element needs both a UIPrefab member
    /// and an entry in this table.
    /// </summary>
    class UIPrefabNames
    {
        // Lookup table of all the UI prefabs we want to use.
        // This list maps from the prefab keys we use in code to the full path name of the prefab.
        static private readonly Dictionary<UIPrefab, string> names = new Dictionary<UIPrefab, string>()
        {
            // Main menu
            { UIPrefab.MenuMain, "Main Menu/Main Menu" },
            { UIPrefab.MenuShowFloor, "Main Menu/Show Floor Menu" },
            { UIPrefab.ShowFloorScenarioPopup, "Main Menu/Show Floor Scenario Popup" },

            // HUD
            { UIPrefab.HUDLayers, "HUD/Layers" },
            { UIPrefab.HUDClock, "HUD/Clock" },
            { UIPrefab.HUDInfoPlacement, "HUD/Info Placement" },
            { UIPrefab.HUDWarningInfo, "HUD/Warning Info" },
            { UIPrefab.HUDPlacementMouseover, "HUD/Placement Mouseover" },
            { UIPrefab.TextMouseover, "HUD/Text Mouseover" },

            // Build ribbon
            { UIPrefab.BuildRibbon, "HUD/Build/Ribbon" },
            { UIPrefab.BuildRibbonButton, "HUD/Build/Ribbon Button" },
            { UIPrefab.BuildRibbonButtonPreview, "HUD/Build/Ribbon Button Preview" },
            { UIPrefab.BuildRibbonSeparator, "HUD/Build/Ribbon Panel" },
            { UIPrefab.BuildRibbonButtonGroup, "HUD/Build/Ribbon Button Group" },
            { UIPrefab.BuildRibbonText, "HUD/Build/Ribbon Text" },
            { UIPrefab.BuildRibbonTabButton, "HUD/Build/Tab Button" },
            { UIPrefab.BuildRibbonMouseOver, "HUD/Build/Ribbon Mouseover" },

            // Unit info dialog
            { UIPrefab.InfoUnit, "Unit Info/UnitInfoDialog" },
            { UIPrefab.InfoPeeps, "Unit Info/PeepInfo" },
            { UIPrefab.InfoMouseOver, "Unit Info/Info MouseOver" },

            // Ad dialog
            { UIPrefab.MoveInsAdDialog, "MoveIns/Ad Dialog" },
            { UIPrefab.MoveInsAdEntry, "MoveIns/Ad Entry" },
            { UIPrefab.MoveInsAdMouseOver, "MoveIns/Ad Entry Mouseover" },

            // Tenant dialog
            { UIPrefab.MoveInsTenantsDialog, "MoveIns/Move In Dialog" },
            { UIPrefab.MoveInsTenantsDialogResidential, "MoveIns/Move In Dialog Residential" },
            { UIPrefab.MoveInsTenantEntry, "MoveIns/Move In Entry" },
            { UIPrefab.MoveInsTenantEntryResidential, "MoveIns/Move In Entry Residential" },
            { UIPrefab.MoveInsTenantMouseOver, "MoveIns/Move In Entry Mouseover" },

            // Services dialog
            { UIPrefab.MoveInsServicesDialog, "MoveIns/Services Dialog" },
            { UIPrefab.MoveInsServicesDialogEntry, "MoveIns/Services Dialog Entry" },
            { UIPrefab.MoveInsServicesMouseOver, "MoveIns/Services Mouseover" },

            // Quest dialog
            { UIPrefab.QuestDialog, "Quests/Quest Dialog" },
            { UIPrefab.QuestEntryDescription, "Quests/Entry Text" },
            { UIPrefab.QuestEntryQuest, "Quests/Entry Quest" },
            { UIPrefab.MouseOverQuestEntry, "Quests/MouseOver Quest Entry" },

            // Golden Age
            { UIPrefab.GoldenAgePopup, "Golden Age/Popup" },
            { UIPrefab.GoldenAgeRow, "Golden Age/Row" },
            { UIPrefab.GoldenAgeButton, "Golden Age/Button" },
            { UIPrefab.GoldenAgeButtonSeparator, "Golden Age/Separator" },
            { UIPrefab.GoldenAgeMouseOver, "Golden Age/Mouseover" },

            // Popup
            { UIPrefab.OKPopup, "Popups/Ok Popup" },
            { UIPrefab.OKCancelPopup, "Popups/Ok Cancel Popup" },
            { UIPrefab.LoadingPopup, "Popups/Loading Popup" },
            { UIPrefab.NewGamePopup, "Popups/New Game Popup" },

            // Consultant
            { UIPrefab.ConsultantPopup, "Consultants/Consultant Popup" },
            { UIPrefab.ConsultantColumn, "Consultants/Consultant Column" },
            { UIPrefab.ConsultantMouseOver, "Consultants/Consultant Mouseover" },

            // Economy
            { UIPrefab.BudgetPopup, "Economy/Budget Dialog" },
            { UIPrefab.CashflowTodayPopup, "Economy/Cashflow Today" },
            { UIPrefab.RentPopup, "Economy/Rent Dialog" },
            { UIPrefab.LoansPopup, "Economy/Loans Dialog" },
            { UIPrefab.LoanCard, "Economy/Loan Card" },
            { UIPrefab.LoanMouseOver, "Economy/Loan Mouseover" },

            // Misc text
            { UIPrefab.OneTimeHintPanel, "One Time Hint Panel" },
            { UIPrefab.TickerPanel, "Tickers/Ticker Panel" },
            { UIPrefab.TickerEntryText, "Tickers/Ticker Entry Text" },
            { UIPrefab.TickerEntryQuest, "Tickers/Ticker Entry Quest" },

            // Flyout
            { UIPrefab.FlyoutSimple, "Flyout - Simple" },

            // Tutorials
            { UIPrefab.TutorialsPopup, "Popups/Tutorials Popup" },

            // Options
            { UIPrefab.Options, "Popups/Options Popup" },

            // Loading and saving
            { UIPrefab.LoadSave, "Saving/Load Save Popup" },
            { UIPrefab.SaveSlot, "Saving/Save File Panel" },
            { UIPrefab.NewSaveSlot, "Saving/New Save Panel" },

            // Scenarios
            { UIPrefab.ScenarioPopup, "Scenarios/Scenario Popup" },
            { UIPrefab.ScenarioEntry, "Scenarios/Scenario Entry" },
            { UIPrefab.MedalsPopup, "Scenarios/Medals Popup" },
            { UIPrefab.MedalsColumn, "Scenarios/Medals Column" },
            { UIPrefab.MedalsMouseOver, "Scenarios/Medals Mouseover" },

            // Ada
            { UIPrefab.AdaReport, "Ada/Report Dialog" },
            { UIPrefab.AdaButton, "Ada/Button Entry" },
            { UIPrefab.AdaMouseOver, "Ada/Mouseover" },

            // Lot stuff
            { UIPrefab.LotInfoDialogMinimized, "Lot Display/Lot Info Minimized" },
            { UIPrefab.LotInfoDialog, "Lot Display/Lot Info" },
            { UIPrefab.LotHLine, "Lot Display/HLine" },
            { UIPrefab.LotVLine, "Lot Display/VLine" },
            { UIPrefab.LotHLineBorder, "Lot Display/HLine Border" },
            { UIPrefab.LotVLineBorder, "Lot Display/VLine Border" },
            { UIPrefab.LotFloorNumber, "Lot Display/Floor Number" },

            // Tutorials
            { UIPrefab.TutorialTopRightInfo, "Tutorial/Top Right Info" },
            { UIPrefab.TutorialTopCenterInfo, "Tutorial/Top Center Info" },
            { UIPrefab.TutorialMiddleCenterInfo, "Tutorial/Middle Center Info" },
            { UIPrefab.TutorialArrowRight, "Tutorial/Arrow Right" },
            { UIPrefab.TutorialArrowLeft, "Tutorial/Arrow Left" },
            { UIPrefab.TutorialArrowDown, "Tutorial/Arrow Down" },
            { UIPrefab.TutorialArrowUp, "Tutorial/Arrow Up" },
            { UIPrefab.TutorialHighlight, "Tutorial/Highlight" },

            // Mods
            { UIPrefab.ModsPopup, "Mods/Mods Popup" },
            { UIPrefab.ModsPopupEntry, "Mods/Mods Popup Entry" },
            { UIPrefab.ModsPopupExplain, "Mods/Mods Popup Explain" },
            { UIPrefab.ModsOptions, "Mods/Mods Options Popup" },
            { UIPrefab.PlaceModPopup, "Mods/Place Mod Popup" },
            { UIPrefab.PlaceModPopupEntry, "Mods/Place Mod Popup Entry" },
            { UIPrefab.PlaceModMouseover, "Mods/Place Mod Mouseover" },
        };
 
        /// <summary>
        /// Each key may appear only once, because the collection initializer above calls
        /// Dictionary.Add, which throws on a duplicate key. An exception in a static field
        /// initializer surfaces as a TypeInitializationException on first use of the class, which
        /// would break every lookup. A key is looked up through DictionaryUtil.FindOrWarn with
        /// "Missing prefab" as the message for keys that have no entry.
        /// </summary>
        public static string Get(UIPrefab prefab)
        {
            // A path that is present but wrong is not caught here. It only shows up when
            // MakeUIPrefab's Resources.Load returns null and logs "Can't find prefab named".
            return DictionaryUtil.FindOrWarn(names, prefab, "Missing prefab");
        }
    }
}
