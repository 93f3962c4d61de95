/*
 * Drives the floating peep info panel. It shows the peep's name, where it works or lives, its last
 * thought and a happiness sprite. A PeepInfoMoveTrigger attached to the panel's own GameObject
 * keeps it above the peep's animation every frame. While the panel is open it is registered as a
 * keyboard handler, so typing in the name field is captured, and the new name is written back when
 * editing ends. The location button moves the camera to the workplace or home. With the debuganims
 * cheat on, extra buttons cycle animations, flip gender and play the chosen animation through a
 * script.
 */
using System;
using System.Linq;
using System.Text;
using Game.Services;
using Game.Services.Input;
using Game.Util;
using UnityEngine;
using UnityEngine.UI;
using Game.Session.Entities;
using Game.Session.Entities.Components;
using Game.Session.Entities.Config;
using Game.AI;
using Game.AI.Actions;
using Game.Session.Board;
using Game.Session.Entities.Data;

namespace Game.UI.Session.InfoDialogs
{
/// <summary>
/// Repositions the dialog on Start and on every Update, so the panel follows the peep as it moves
/// or the camera pans. peepinfo is assigned right after AddComponent, and Unity calls Start later
/// than that, so it is set by then.
/// </summary>
public class PeepInfoMoveTrigger : MonoBehaviour
{
	public PeepInfoDialog peepinfo;

	public void Start() {
		peepinfo.UpdateScreenPos ();
	}

	public void Update ()
	{
		peepinfo.UpdateScreenPos ();
	}
}

public class PeepInfoDialog : EntityInfoDialog, IKeyboardHandler
{
	/// <summary>
	/// Created in InitializeGameObject with a predicate on the name field's focus, so keys are
	/// captured only while the name is being edited.
	/// </summary>
	private CapturingKeyboardHandler _keyhandler;
	private InputField _inputField;

	public PeepInfoDialog () : base(true, false)
	{
	}

	public KeyboardHandler GetKeyHandler() {
		return _keyhandler;
	}

	protected override GameObject CreateGameObject ()
	{
		return UIUtil.MakeUIPrefab (UIPrefab.InfoPeeps, UIUtil.FindCanvas());
	}

	protected override void InitializeGameObject ()
	{
		UIUtil.GetTextMesh(_go, "Panel/Satisfaction").text = Loc.Get ("ui.unitinfo.sat");

		_inputField = UIUtil.GetUIComp <InputField> (_go, "Name/Text");
		_inputField.onEndEdit.AddListener (OnEndEdit);
		_inputField.text = "...";
		_keyhandler = new CapturingKeyboardHandler (() => _inputField.isFocused);

		// controls
		UIUtil.GetButton(_go, "Close Button").onClick.AddListener(Hide);
		UIUtil.GetButton(_go, "Name/Button").onClick.AddListener(OnNameButtonClick);
		UIUtil.GetButton(_go, "Location/Button").onClick.AddListener(OnLocationClick);

		if (Game.serv.globals.settings.cheats.debuganims) {
			// debug
			UIUtil.GetButton(_go, "Debug/Animation").onClick.AddListener (OnAnimClick);
			UIUtil.GetButton(_go, "Debug/Play").onClick.AddListener (OnPlayClick);
			UIUtil.GetButton(_go, "Debug/Gender").onClick.AddListener (OnGenderClick);
			// GetEntity is used here and below, so the entity must already be set when the
			// GameObject is created.
			UIUtil.GetTextMesh (_go, "Debug/Gender/Text").text = GetEntity ().data.peep.gender.ToString ();
			UIUtil.GetChild (_go, "Debug").SetActive (true);
		} else {
			UIUtil.GetChild (_go, "Debug").SetActive (false);
		}

		var comp = _go.AddComponent <PeepInfoMoveTrigger>();
		comp.peepinfo = this;

		var entity = GetEntity ();
		_inputField.text = entity.data.peep.name;

		// Pushed last, once the field and key handler exist; ReleaseContents removes it again.
		Game.serv.keyboard.PushHandler (this);
	}

	protected override void ReleaseGameObject ()
	{
		// The handler is removed from the keyboard service before _keyhandler and _inputField are
		// dropped, so the service doesn't keep routing keys to a released dialog.
		ReleaseContents ();
		_keyhandler.Reset ();
		_keyhandler = null;
		_inputField = null;
		UIUtil.GetButton(_go, "Close Button").onClick.RemoveAllListeners();
		UIUtil.GetButton(_go, "Name/Button").onClick.RemoveAllListeners();
		UIUtil.GetButton(_go, "Location/Button").onClick.RemoveAllListeners();
	}

	protected void ReleaseContents() {
		Game.serv.keyboard.RemoveHandler (this);
	}

	public override void OnShow ()
	{
		base.OnShow ();

		// play sound
		var entity = GetEntity ();
		var hapcomp = entity.data.peep.happiness;
		// Happiness at or above HappinessBad picks the talking variant of the character sound;
		// lower values pick the other.
		var istalk = hapcomp.current >= PeepConstants.HappinessBad;
		Game.serv.audio.PlayCharacterSFX (entity, istalk);
	}

	private void OnLocationClick ()
	{
		var entity = GetEntity ();
		// NOTE: if peep lives and works in building - which to focus on...?
		if (entity.data.peep.workid != 0 && entity.data.peep.homeid != 0) {
			Logger.Warning ("Peep works and lives in the building, this is not yet supported by the peep info dialog");
		}
		Entity place;
		// A workid of 0 means no workplace, so work wins whenever it is set. Peeps with neither id
		// have this button hidden by RefreshContents, and if the lookup finds nothing the click
		// does nothing.
		if (entity.data.peep.workid != 0) {
			place = Game.ctx.entityman.Find (entity.data.peep.workid);
		} else {
			place = Game.ctx.entityman.Find (entity.data.peep.homeid);
		}
		if (place == null) return;

		// move to center first (nonfractional pos)
		GridPosF center;
		place.components.placement.GetFootprintCenter (out center, false);
		Vector2 pos = (Vector2)center.ToWorldPos ();
		// now pixel perfect
		pos = new Vector2 ((float)(int)pos.x, (float)(int)pos.y);
		// move
		Game.serv.camera.SetPosition (pos, true, 1f);
	}

	protected override void RefreshContents ()
	{
		var entity = GetEntity ();
		if (entity == null) return;

		// NOTE: if peep lives and works in building - which to focus on...?
		if (entity.data.peep.workid != 0 && entity.data.peep.homeid != 0) {
			Logger.Warning ("Peep works and lives in the building, this is not yet supported by the peep info dialog");
		}
		// Re-enabled on every refresh because the visitor branch may have hidden it on an earlier
		// refresh.
		UIUtil.GetButton(_go, "Location/Button").gameObject.SetActive(true);
		// Both ids zero marks a visitor. Otherwise work takes priority over home, the same order
		// OnLocationClick uses.
		if (entity.data.peep.workid == 0 && entity.data.peep.homeid == 0) {
			UIUtil.GetTextMesh (_go, "Location/Contents").text = Loc.Get ("ui.peep.visitor");
			UIUtil.GetButton(_go, "Location/Button").gameObject.SetActive(false);
		} else if (entity.data.peep.workid != 0) {
			UIUtil.GetTextMesh (_go, "Location/Contents").text = Loc.Get ("ui.peep.workplace", "place", GetHomeOrWorkName (entity.data.peep.workid));
		} else {
			UIUtil.GetTextMesh (_go, "Location/Contents").text = Loc.Get ("ui.peep.liveplace", "place", GetHomeOrWorkName (entity.data.peep.homeid));
		}

		// satisfaction
		UIUtil.GetTextMesh (_go, "Panel/Thought").text = "\"" + PeepData.GetLastThought (entity)+"\"";

		var hapcomp = entity.data.peep.happiness;

		// mood indicator
		_sb.Append (Loc.Get ("ui.peep.happiness"));
		_sb.Append (" ");
		_sb.Append (Loc.Get (UnitInfoDialog.HappinessToSpriteKey (hapcomp.current)));
		// ToStringAndReset both produces the label and empties the builder, so the next refresh
		// starts from nothing.
		UIUtil.GetTextMesh (_go, "Panel/Satisfaction").text = _sb.ToStringAndReset ();
	}

	public void UpdateScreenPos ()
	{
		var entity = GetEntity();
		// center top of animation
		var pos = (Vector2)entity.components.sprite.GetAnimationTopPosition ();
		// add 10px
		pos += Vector2.up * 10;
		// going to world screen pos, we need to convert coords..
		var scpoint = Camera.main.WorldToScreenPoint(pos);
		// The screen point is cut to whole pixels before it is set as the panel's anchored
		// position.
		_go.GetComponent <RectTransform> ().anchoredPosition = new Vector2 ((int)scpoint.x, (int)scpoint.y);
	}


	protected string GetHomeOrWorkName(int id) {
		// Ids of zero or below count as no place and skip the lookup. A place that is found gives
		// its instance name, then its config's localized name, then "?".
		var place = id <= 0 ? null : Game.ctx.entityman.Find (id);
		if (place == null) {
			return Loc.Get ("ui.peep.offsite");
		}
		if (place.data.unit != null && place.data.unit.instance != null) {
			return place.data.unit.instance.name;
		} else if (place.config.unit != null && place.config.unit.locname != null) {
			return Loc.Get (place.config.unit.locname);
		}
		return "?";
	}

	protected string GetFavs(Entity peep) {
		var friendsptrs = peep.data.peep.faves.ids.Values;
		// Zero ids are empty favourite slots and are skipped. The names are joined one per line,
		// or the localized none text is returned when no slot is filled.
		var strings = friendsptrs.Where (id => id != 0).Select (id => {
			var friend = Game.ctx.entityman.Find (id);
			return friend.data.unit.instance.name;
		}).ToArray ();
		if (strings.Length > 0) {
			return String.Join ("\n", strings);
		} else {
			return Loc.Get ("ui.peep.none");
		}
	}

	private void OnNameButtonClick ()
	{
		_inputField.ActivateInputField ();
	}

	private void OnEndEdit(string name) {
		// _inputField is nulled in ReleaseGameObject, so an end-edit that arrives after release
		// does nothing.
		if (_inputField == null) return;
		var str = _inputField.text;
		// An empty name is ignored and an unchanged name is not rewritten, but the contents
		// refresh either way.
		if (str != string.Empty) {
			var entity = GetEntity ();
			if (entity != null && entity.data.peep.name != str) {
				entity.data.peep.SetNameEscaped (str);
			}
		}
		RefreshContents ();
	}

	// DEBUGGING

	int _animindex = -1;
	StringBuilder _sb = new StringBuilder ();

	private void OnGenderClick() {
		var entity = GetEntity ();
		var gender = entity.data.peep.gender;
		entity.data.peep.gender = gender == Gender.M ? Gender.F : Gender.M;
		UIUtil.GetTextMesh (_go, "Debug/Gender/Text").text = entity.data.peep.gender.ToString ();
		// Before an animation is chosen only the label changes. Afterwards the animation name is
		// looked up again for the new gender and replayed.
		if (_animindex < 0) return;
		// update anim
		var anim = (PeepAnim)_animindex;
		var animstr = PeepComponent.FindAnimation (entity.data.peep.gender, anim);
		UIUtil.GetTextMesh (_go, "Debug/Animation/Text").text = animstr;
		OnPlayClick ();
	}
	private void OnAnimClick() {
		var entity = GetEntity ();

		var enumlen = Enum.GetNames (typeof(PeepAnim)).Length;
		_animindex = (_animindex + 1) % enumlen;
		var anim = (PeepAnim)_animindex;
		var animstr = PeepComponent.FindAnimation (entity.data.peep.gender, anim);
		UIUtil.GetTextMesh (_go, "Debug/Animation/Text").text = animstr;
	}

	private void OnPlayClick ()
	{
		var entity = GetEntity ();
		var anim = (PeepAnim)_animindex;

		GameScript script;
		var acts = new System.Collections.Generic.List<MideTra.AI.Action> {
			new ActionSetAnimation { name = anim, forcerestart = true },
			new ActionPause { simseconds = 10 },
		};
		script = new GameScript (acts);
		// The current script is aborted before the new one is added. The trailing pause holds the
		// peep in the chosen animation for 10 simulated seconds.
		entity.components.script.Abort (false);
		entity.components.script.AddScript (script);
	}

}
}
