namespace Game.Systems.Values
{
	/// <summary>
	/// Joins two modifier interfaces and adds IsPositive, a yes-or-no sign check.
	/// </summary>
	public interface IMoveInExplanationProvider : ISmartValueModifier, ISatisfactionModifier
	{
		bool IsPositive();
	}
}
