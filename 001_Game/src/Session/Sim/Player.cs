using System.Collections;
using System.Collections.Generic;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Services;
using Game.Services.Settings;
using Game.Util;
using MideTra.Math;
using MideTra.Util;
using UnityEngine;
using Logger = Game.Logger;

namespace Game.Session.Sim {
	public class CameraPosition {
		public float x = 0;
		public float y = 0;
		public float zoom = 0;
	}

	public class PlayerData {
		public StartupSettings startup;
		public Money money = new Money(0);
		public List<int> tokens = new List<int>();
		public Dictionary<string, Xorshift> rngs = new Dictionary<string, Xorshift>();
		public CameraPosition camera;
	}

	public class Player : ISaveLoadProvider, ISaveLoadObserver, SubManager<SimManager> {
		private SimManager _manager;
		private PlayerData _data;
		public BudgetHistory history = new BudgetHistory();
		public Listeners<Money, Money> OnCashChange;
		public Listeners<TokenType, int, int> OnTokenChange;
		public Listeners OnHistoryChange;

		public Player() {
		}

		public void Initialize(SimManager manager) {
			_data = new PlayerData();
			_manager = manager;
			_manager.biz.BeforeDailyRevUpdate.Add(this.BeforeBusinessUpdates);
			OnCashChange = new Listeners<Money, Money>();
			OnTokenChange = new Listeners<TokenType, int, int>();
			OnHistoryChange = new Listeners();
			InitializeMoneyAtStartup(Game.ctx.scenario.startup.startingMoney);
			// well, i guess this could be done in serializer
			history.ResetAllHistory(_data.money);
		}

		public void InitializeMoneyAtStartup(Money amt) {
			_data.money = amt;
		}

		public void Release() {
			history = null;
			OnHistoryChange.Clear();
			OnTokenChange.Clear();
			OnCashChange.Clear();
			_manager.biz.BeforeDailyRevUpdate.Remove(this.BeforeBusinessUpdates);
			_manager = null;
		}

		// ready-only properties used for filtering
		public Money cash { get { return _data.money; } }

		public bool CanSpend(Money cost) {
			return cost == 0 || (cost < 0 && -cost <= cash);
		}

		public void DoAdd(Money income, Reason reason, GridPosF flyouttarget) {
			DoAdd(income, reason);
			Game.ctx.hud.flyouts.MakeMoneyFlyout(flyouttarget, income);
		}
		public void DoAdd(Money income, Reason reason, Entity flyouttarget) {
			DoAdd(income, reason);
			Game.ctx.hud.flyouts.MakeMoneyFlyout(flyouttarget, income);
		}
		public void DoAdd(Money income, Reason reason) {			
			Money oldv = this.cash;
			_data.money += income;
			history.RecordChange(income, reason, 0);
			OnCashChange.Invoke(oldv, this.cash);
		}

		public void DoAddBatch(Money income, Reason reason, int eid) {
			_data.money += income;
			history.RecordChange(income, reason, eid);
		}

		public void BeforeBusinessUpdates() {
			history.SwitchToNextDay();
			OnHistoryChange.Invoke();
		}

		public int GetTokens(TokenType type) {
			return ListUtil.GetWithAutofill(_data.tokens, (int)type, 0);
		}

		public bool CanSpendTokens(TokenType type, int cost) {
			return (cost <= 0) && !(-cost > GetTokens(type));
		}

		public void SetTokens(TokenType type, int value) {
			int oldValue = ListUtil.GetWithAutofill(_data.tokens, (int)type, 0);
			_data.tokens[(int)type] = value;
			OnTokenChange.Invoke(type, oldValue, value);
		}

		public void IncrementTokens(TokenType type, int delta, Entity target=null) {
			int oldValue = GetTokens(type);
			SetTokens(type, oldValue + delta);
			if (target != null) {
				Game.ctx.hud.flyouts.MakeTokenFlyout(target, type, delta);
			}
		}

		public IRandom GetRng(string id) {
			Xorshift r;
			if (!_data.rngs.TryGetValue(id, out r)) {
				uint seed = unchecked(Game.ctx.scenario.rngseed ^ (uint)id.GetHashCode());
				r = new Xorshift();
				r.Init(seed);
				_data.rngs[id] = r;
			}
			return r;
		}

		public Hashtable Save() {
			Hashtable d = new Hashtable();
			d.Add("data", Game.serv.serializer.Serialize(_data));
			d.Add("budget", Game.serv.serializer.Serialize(history));
			return d;
		}
		public void Load(Hashtable data) {
			SaveLoadUtils.DeserializeSingleKey<PlayerData>(data, "data", (PlayerData player) => { _data = player; });
			SaveLoadUtils.DeserializeSingleKey<BudgetHistory>(data, "budget", (BudgetHistory budget) => { history = budget; });
		}

		public void OnBeforeSave() {
			Vector2 pos = Game.serv.camera.GetPosition();
			float zoom = Game.serv.camera.GetZoom();
			_data.camera = new CameraPosition {
				x = pos.x,
				y = pos.y,
				zoom = zoom
			};
		}
		
		public void OnAfterLoad() {
			if (_data.camera != null) {
				// the immediacy of teleport to last camera position is pretty cool
				// but is it what you expect? let's see if people hate it
				// means for further camera control refinements we will need to wait for map to load
				// (and any save data camera positions are invalid if the map layout changes)
				// however, having it immediate does seem to prevent blank frames on map load
				Game.serv.camera.SetPosition(new Vector2(_data.camera.x, _data.camera.y), false, 1);
				Game.serv.camera.SetZoom(_data.camera.zoom, false);
			}
		}
	}

	public struct Money {
		public int value;

		public Money(int value) { this.value = value; }

		public Money(float raw) {
			value = (raw > 0) ? (int)(raw + 0.99) : (int)(raw - 0.99);
		}

		public override bool Equals(System.Object o) { return this == (Money)o; }
		public override int GetHashCode() { return value.GetHashCode(); }
		public override string ToString() { return value.ToString(); }

		// raw conversions
		// note these are dangerous since converting from float can lose precision
		// however we can't do much better because there are good reasons to mass-convert between money+floats
		public static explicit operator float(Money money) {
			return (float)money.value;
		}
		public static implicit operator int(Money money) {
			return money.value;
		}
		public static explicit operator Money(float amt) {
			return new Money(amt);
		}
		public static implicit operator Money(int amt) {
			return new Money(amt);
		}
		// comparisons
		public static bool operator ==(Money lhs, Money rhs) {
			return lhs.value == rhs.value;
		}
		public static bool operator !=(Money lhs, Money rhs) {
			return lhs.value != rhs.value;
		}
		public static bool operator <(Money lhs, Money rhs) {
			return lhs.value < rhs.value;
		}
		public static bool operator >(Money lhs, Money rhs) {
			return lhs.value > rhs.value;
		}
		public static bool operator <=(Money lhs, Money rhs) {
			return lhs.value <= rhs.value;
		}
		public static bool operator >=(Money lhs, Money rhs) {
			return lhs.value >= rhs.value;
		}
		// simple math
		public static Money operator -(Money money) {
			return new Money(-money.value);
		}
		public static Money operator +(Money lhs, Money rhs) {
			return new Money(lhs.value + rhs.value);
		}
		public static Money operator -(Money lhs, Money rhs) {
			return new Money(lhs.value - rhs.value);
		}
	}
}

#if true
namespace Game.Session.Sim {
	using MideTra;

	// to ensure compatibility, make sure any other conversions are explicit
	// conversions in other math operations will convert the type unintentionally
	[TestClass]
	class MoneyTest {
		private static void Equals(Money actual, Money expected) {
			if (actual != expected) {
				throw new System.Exception("Expected " + expected + " but got " + actual);
			}
		}

		[TestMethod]
		public void ConverserionTests() {
			Equals(new Money(0.0f), (Money)0);
			Equals(new Money(-0.0f), (Money)0);
			Equals(new Money(0.5f), (Money)1);
			Equals(new Money(-0.5f), -(Money)1);
			Equals(new Money(100.1f), (Money)101);
			Equals(new Money(-200.7f), -(Money)201);
			Equals(new Money(1.001f), (Money)1);
			Equals(new Money(-1.001f), -(Money)1);
			Equals(new Money(1.0000001f), (Money)1);
			Equals(new Money(-1.0000001f), -(Money)1);

			Equals(new Money(20f), (Money)20);
			Equals(new Money(-20f), -(Money)20);
		}
	}
}
#endif
