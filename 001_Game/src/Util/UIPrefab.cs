/*
 * Names every interface prefab, grouped by screen: menus, HUD parts, the build ribbon, unit info,
 * move-in dialogs, quests, golden age, generic popups, consultants, budget and loans, the ticker,
 * tutorials, options and save slots, scenarios, medals, reports, lot info, tutorial markers and
 * mods.
 */
namespace Game.Util {
    
    public enum UIPrefab
    {
        /// <summary>
        /// No member has an explicit value, so each prefab's number is its place in this list, with
        /// MenuMain at 0; adding an entry in the middle renumbers all later ones.
        /// </summary>
        MenuMain, MenuShowFloor, ShowFloorScenarioPopup,

        HUDLayers, HUDClock, HUDInfoPlacement, HUDWarningInfo, HUDPlacementMouseover, TextMouseover,

        BuildRibbon, BuildRibbonButton, BuildRibbonButtonPreview, BuildRibbonSeparator, BuildRibbonText,
        BuildRibbonButtonGroup, BuildRibbonTabButton, BuildRibbonMouseOver,

        InfoUnit, InfoMouseOver, InfoPeeps,

        MoveInsAdDialog, MoveInsAdEntry, MoveInsAdMouseOver,
        MoveInsTenantsDialog, MoveInsTenantsDialogResidential, MoveInsTenantEntry, MoveInsTenantEntryResidential,
        MoveInsTenantMouseOver,
        MoveInsServicesDialog, MoveInsServicesDialogEntry, MoveInsServicesMouseOver,

        QuestDialog, QuestEntryDescription, QuestEntryQuest, MouseOverQuestEntry,

        GoldenAgePopup,
        GoldenAgeRow, GoldenAgeButton, GoldenAgeButtonSeparator, GoldenAgeMouseOver, 

        OKPopup, OKCancelPopup,
        LoadingPopup, NewGamePopup,

        ConsultantPopup, ConsultantColumn, ConsultantMouseOver,
        BudgetPopup, CashflowTodayPopup, RentPopup,
        LoansPopup, LoanCard, LoanMouseOver,
        OneTimeHintPanel,
        TickerPanel, TickerEntryText, TickerEntryQuest,
        FlyoutSimple,

        TutorialsPopup,

        Options,
        LoadSave, SaveSlot,
        NewSaveSlot,
        
        ScenarioPopup, ScenarioEntry,

        MedalsPopup, MedalsColumn, MedalsMouseOver,

        AdaReport, AdaButton, AdaMouseOver,

        LotInfoDialogMinimized, LotInfoDialog,
        /// <summary>
        /// Grid lines, their border variants and floor numbers for the lot info display.
        /// </summary>
        LotVLine, LotHLine, LotVLineBorder, LotHLineBorder, LotFloorNumber,

        TutorialTopRightInfo, TutorialTopCenterInfo, TutorialMiddleCenterInfo,
        TutorialArrowRight, TutorialArrowLeft, TutorialArrowDown, TutorialArrowUp, TutorialHighlight,

        ModsPopup, ModsPopupEntry, ModsPopupExplain, ModsOptions,
        PlaceModPopup, PlaceModPopupEntry, PlaceModMouseover
    }
}
