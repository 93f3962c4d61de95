using Game.Session.Assets;

namespace Game.Components
{
	/// <summary>
	/// The set of layout states switched on for a sprite. The top is the active state with the
	/// highest LayoutType value, so Movein shows over Broken, Broken over Construction, and so on
	/// down to Open; None when nothing is active.
	/// </summary>
	public class LayoutStack
	{
		private readonly bool[] _active = new bool[System.Enum.GetValues(typeof(LayoutType)).Length];

		public LayoutType top {
			get {
				for (int i = _active.Length - 1; i > 0; i--) {
					if (_active[i]) {
						return (LayoutType)i;
					}
				}
				return LayoutType.None;
			}
		}

		/// <summary>
		/// True when this switched the state on.
		/// </summary>
		public bool Activate(LayoutType layout)
		{
			return Set(layout, true);
		}

		/// <summary>
		/// True when this switched the state off.
		/// </summary>
		public bool Deactivate(LayoutType layout)
		{
			return Set(layout, false);
		}

		/// <summary>
		/// True when any state was on.
		/// </summary>
		public bool DeactivateAll()
		{
			bool changed = false;
			for (int i = 0; i < _active.Length; i++) {
				changed |= _active[i];
				_active[i] = false;
			}
			return changed;
		}

		private bool Set(LayoutType layout, bool on)
		{
			if (layout == LayoutType.None || _active[(int)layout] == on) {
				return false;
			}
			_active[(int)layout] = on;
			return true;
		}
	}
}
