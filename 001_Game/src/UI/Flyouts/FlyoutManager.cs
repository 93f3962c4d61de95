/*
 * Shows short floating text labels, such as money or token changes, at board, entity or world
 * positions. Every public call ends in the WorldPos overload, which takes a pooled TextFlyout for
 * its prefab type, stages it in the active list and primes it with a zero-time update. Update,
 * called once per frame, advances every active flyout and hands expired ones back to their pool.
 * Initialize must run before any other call, since it creates the container under the canvas and
 * both collections; Release undoes all of it.
 */
using System.Collections.Generic;
using Game.Services;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Sim;
using Game.Util;
using UnityEngine;

namespace Game.UI.Flyouts {
public class FlyoutManager {
	public static readonly Color FLYOUT_NEGATIVE_COLOR = new Color(1.0f, 0.0f, 0.0f);

	public void Initialize()
	{
		_container = new GameObject();
		_container.name = "Flyout Container";
		_container.transform.SetParent(UIUtil.FindCanvas().transform);
		// Being the first canvas child, the container is drawn beneath the rest of the UI.
		_container.transform.SetAsFirstSibling();

		_pools = new Dictionary<UIPrefab, FlyoutPool>();
		_actives = new List<BaseFlyout>();
	}

	/// <summary>
	/// Active flyouts release their game objects directly instead of returning to a pool, then
	/// every pool releases what it holds. The container is unparented before Destroy because
	/// Destroy only takes effect at the end of the frame.
	/// </summary>
	public void Release()
	{
		foreach (var active in _actives) {
			active.ReleaseGameObject();
		}
		_actives.Clear();

		foreach (var pool in _pools.Values) {
			pool.Release();
		}
		_pools.Clear();

		_container.transform.SetParent(null);
		UnityEngine.Object.Destroy(_container);
		_container = null;
	}

	public Transform container {
		get {
			return _container.transform;
		}
	}

	#region APIs

	// game logic - money

	public void MakeMoneyFlyout(GridPosF pos, Money amount)
	{
		// Shifts the start by half a unit on both axes, e.g. (3, 4) becomes (3.5, 4.5).
		GridPosF pos2 = pos.Add(0.5f, 0.5f);
		var str = Loc.Money(amount);
		// Negative amounts are red; zero and positive amounts are white.
		var color = (amount < 0) ? FLYOUT_NEGATIVE_COLOR : Color.white;
		MakeSimpleTextFlyout(pos2, str, color);
	}

	public void MakeMoneyFlyout(Entity e, Money amount)
	{
		var str = Loc.Money(amount);
		var color = (amount < 0) ? FLYOUT_NEGATIVE_COLOR : Color.white;
		MakeSimpleTextFlyout(e, str, color);
	}

	public void MakeMoneyFlyout(GameObject go, Money amount)
	{
		// Only x and y of the object's world position are used; z is dropped.
		Vector3 pos3 = go.transform.position;
		var str = Loc.Money(amount);
		var color = (amount < 0) ? FLYOUT_NEGATIVE_COLOR : Color.white;
		MakeSimpleTextFlyout(new WorldPos(pos3.x, pos3.y), str, color);
	}

	// game logic - tokens

	public void MakeTokenFlyout(Entity e, TokenType type, int amount)
	{
		var str = TokenUtil.GetTokenNumLoc(type, amount, true);
		var color = amount < 0 ? FLYOUT_NEGATIVE_COLOR : Color.white;
		MakeSimpleTextFlyout(e, str, color);
	}

	// generic - simple text

	public void MakeSimpleTextFlyout(Entity e, string text, Color color, float seconds = 1.0f, float dy = 30f)
	{
		// Starts from the centre of the entity's footprint, then goes through the grid-to-world
		// conversion.
		e.components.placement.GetFootprintCenter(out var pos, false);
		MakeSimpleTextFlyout(pos, text, color, seconds, dy);
	}

	public void MakeSimpleTextFlyout(GridPosF pos, string text, Color color, float seconds = 1.0f, float dy = 30f)
	{
		WorldPos wp = Game.ctx.board.grid.GridPosFToWorldPos(pos);
		MakeSimpleTextFlyout(wp, text, color, seconds, dy);
	}

	public void MakeSimpleTextFlyout(WorldPos pos, string text, Color color, float seconds = 1.0f, float dy = 30f)
	{
		// The cast assumes the FlyoutSimple pool yields TextFlyout instances.
		TextFlyout flyout = GetAndActivateFlyout(UIPrefab.FlyoutSimple) as TextFlyout;
		// As the last sibling, the new flyout draws on top of older ones.
		flyout.go.transform.SetAsLastSibling();
		flyout.Start(pos, seconds, dy);
		flyout.Set(text, color);
		// The zero-time update applies the start state in this frame instead of waiting for the
		// manager's next Update.
		flyout.Update(0.0f);
	}

	#endregion

	#region Pool management

	private BaseFlyout GetAndActivateFlyout(UIPrefab type)
	{
		FlyoutPool pool = GetOrAddPool(type);
		BaseFlyout flyout = pool.Allocate();
		_actives.Add(flyout);
		return flyout;
	}

	private void FreeExpiredFlyout(BaseFlyout flyout)
	{
		FlyoutPool pool = GetOrAddPool(flyout.type);
		pool.Free(flyout);
	}

	/// <summary>
	/// Pools are created lazily, one per prefab type, the first time that type is allocated or
	/// freed.
	/// </summary>
	private FlyoutPool GetOrAddPool(UIPrefab type)
	{
		if (_pools.TryGetValue(type, out FlyoutPool result)) {
			return result;
		}

		// doesn't exist yet
		result = new FlyoutPool(type);
		result.Initialize();
		_pools.Add(type, result);

		return result;
	}

	#endregion

	#region Updating

	public void Update()
	{
		float dt = UnityEngine.Time.deltaTime;
		// Iterating backwards means RemoveAt never shifts entries that have not been visited yet.
		for (int index = _actives.Count - 1; index >= 0; index--) {
			BaseFlyout flyout = _actives[index];
			flyout.Update(dt);
			if (flyout.IsExpired) {
				_actives.RemoveAt(index);
				FreeExpiredFlyout(flyout);
			}
		}
	}

	#endregion

	#region Fields

	// pool container - pooler will hold onto all gameobjects
	private Dictionary<UIPrefab, FlyoutPool> _pools;

	// actively staged
	private List<BaseFlyout> _actives;

	// top-level container
	private GameObject _container;

	#endregion
}
}
