/*
 * Codes from 10 up are successes and negative codes are failures, grouped by tens; FindBreakfastOK
 * through FindBarOK (10 to 14) mirror their Fail codes at -10 to -14.
 */
namespace Game.Session.Entities.Data
{
	public enum PeepThought
	{
		Noop,
		GoingToWork,
		GoingHome,
		FindBreakfastOK = 10,
		FindCoffeeOK,
		FindLunchOK,
		FindDinnerOK,
		FindBarOK,
		FindBreakfastFail = -10,
		FindCoffeeFail = -11,
		FindLunchFail = -12,
		FindDinnerFail = -13,
		FindBarFail = -14,
		FoodTimeout = -15,
		PathFailToWork = -20,
		PathFailToPoi = -21,
		PathFailToHome = -22,
		PathFailBroken = -23,
		TooManyStairs = -30,
		TooManyEscalators = -31,
		TooMuchGrime = -32
	}
}
