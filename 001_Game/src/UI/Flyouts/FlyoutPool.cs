/*
 * Keeps the flyouts of one prefab type for reuse. Allocate hands out a free flyout, or makes a new
 * one with its game object; Free resets it and keeps it for the next Allocate; Release destroys the
 * game objects of every flyout it still holds.
 */
using System.Collections.Generic;
using Game.Util;

namespace Game.UI.Flyouts {
public class FlyoutPool {
	private readonly UIPrefab _type;
	private Stack<BaseFlyout> _free;

	public FlyoutPool(UIPrefab type)
	{
		_type = type;
	}

	public void Initialize()
	{
		_free = new Stack<BaseFlyout>();
	}

	public void Release()
	{
		foreach (var flyout in _free) {
			flyout.ReleaseGameObject();
		}
		_free.Clear();
	}

	public BaseFlyout Allocate()
	{
		if (_free.Count > 0) {
			return _free.Pop();
		}

		// Every flyout prefab so far is a text flyout.
		BaseFlyout flyout = new TextFlyout();
		flyout.type = _type;
		flyout.InitializeGameObject();
		return flyout;
	}

	public void Free(BaseFlyout flyout)
	{
		flyout.Reset();
		_free.Push(flyout);
	}
}
}
