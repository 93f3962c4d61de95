/*
 * Names tooltip sources; RenovateButton is pinned at 10, so 9 is unused and later entries run from
 * 11 to 18.
 */
namespace Game.UI.MouseOvers
{
	public enum MouseOverType
	{
		None,
		QuestEntry,
		MoveInsAdEntry,
		MoveInsTenantsEntry,
		MoveInsServiceEntry,
		ConsultantPopupEntry,
		BuildRibbonButton,
		MainHudRibbonButton,
		HUDPlacementMouseover,
		RenovateButton = 10,
		OptionsMenu,
		GoldenAgeButton,
		LoansCard,
		TextMouseover,
		AdaMouseover,
		MedalsMouseover,
		PlaceModMouseover,
		EmployeesResidentsMouseover
	}
}
