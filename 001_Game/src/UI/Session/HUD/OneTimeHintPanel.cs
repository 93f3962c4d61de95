/*
 * Shows one dismissible hint at a time and remembers which hint ids have already appeared. Two
 * records are checked. The first is a per-session dictionary, saved and loaded through
 * ISaveLoadProvider. The second is the player's persistent onetimehints progress, which is written
 * only if the player ticks the don't-show toggle before closing. A hint may carry a target (an
 * entity id, a grid position or a callback) that the Goto button pans the camera to or invokes. A
 * non-null _ctx.hintid marks the panel as open and blocks other hints until OnCancel resets it.
 */
using Game.Services;
using Game.Util;
using Game.Services.Filesystem;
using UnityEngine;
using UnityEngine.UI;
using Game.Services.Settings;
using System.Collections.Generic;
using Game.Session.Board;
using System.Collections;

namespace Game.UI.Session.HUD
{

public class OneTimeHintPanel : BaseDialog, ISaveLoadProvider, ICancelableHudDialog
{
    public struct Context 
    {
        public string hintid;
        public int eid;
        public GridPosF? pos;
        public System.Action callback;
        public Context(string hintid, int eid, GridPosF? pos, System.Action callback=null) 
        { 
            this.hintid = hintid;
            this.eid = eid;
            this.pos = pos;
            this.callback = callback;
        }

        public bool HasTarget() 
        {
            // An eid of 0 means no entity, so a context with only a hint id hides the Goto button.
            return eid != 0 || pos != null || callback != null;
        }
    }

    private Context _ctx;
    private Dictionary<string,bool> _hintHistory = new Dictionary<string, bool>();

    public OneTimeHintPanel() : base(true) {}

    public void ClearHistory()
    {
        _hintHistory.Clear();
    }

    protected override GameObject CreateGameObject()
    {
        return UIUtil.MakeUIPrefab(UIPrefab.OneTimeHintPanel, UIUtil.FindCanvas(), 0, 0);
    }

    protected override void InitializeGameObject()
    {
        UIUtil.GetTextMesh(_go, "Text").text = "...";
        UIUtil.GetTextMesh(_go, "Toggle/Label").text = Loc.Get("hud.dontshow");
        UIUtil.GetTextMesh(_go, "Close Button/Text").text = Loc.Get("button.close");
        UIUtil.GetTextMesh(_go, "Goto Button/Text").text = Loc.Get("button.examine");
        UIUtil.GetChild(_go, "Toggle").GetComponent<Toggle>().isOn = false;
        UIUtil.GetButton(_go, "Close Button").onClick.AddListener(OnCancel);        
        UIUtil.GetButton(_go, "Goto Button").onClick.AddListener(OnGoto);        
    }

    protected override void ReleaseGameObject()
    {
        UIUtil.GetButton(_go, "Goto Button").onClick.RemoveAllListeners();
        UIUtil.GetButton(_go, "Close Button").onClick.RemoveAllListeners();
    }

    /// <summary>
    /// Touches only the session record; a hint saved through the toggle still counts as shown after
    /// being unmarked here.
    /// </summary>
    public void SetHintShownForSession(string hintid, bool shown)
    {
        if(shown)
        {
            _hintHistory[hintid] = true;
        }
        else if(_hintHistory.ContainsKey(hintid))
        {
            _hintHistory.Remove(hintid);
        }
    }

    public bool WasHintShownAlready(string hintid)
    {
        if(_hintHistory.ContainsKey(hintid))
        {
            return true;
        }
        var prefs = Game.serv.saveload.player.progress.onetimehints;
        return prefs.ContainsKey(hintid);
    }

    public bool MaybeShowHintLoc(string lockey, int eid=0, GridPosF? pos=null, System.Action callback=null)
    {
        // The localization key also serves as the hint id, and checking first skips the Loc.Get
        // lookup for hints already shown.
        if(WasHintShownAlready(lockey)) { return false; }
        return MaybeShowHint(lockey, Loc.Get(lockey), eid, pos, callback);
    }

    public bool MaybeShowHint(string hintid, string message, int eid=0, GridPosF? pos=null, System.Action callback=null)
    {
        if(WasHintShownAlready(hintid))
        {
            return false;
        }
        // A hint refused here, or while a tutorial runs, is not recorded, so it can still appear
        // later.
        if(_ctx.hintid != null) // is already open
        {
            return false;   
        }
        if(Game.serv.tutorial.IsAnyRunning)   
        {
            return false;   
        }
        _ctx = new Context(hintid, eid, pos, callback);
        // Recorded when shown, so closing without the toggle still prevents a repeat in this
        // session.
        _hintHistory[hintid] = true;
        Show();
        UIUtil.GetTextMesh(_go, "Text").text = message;
        UIUtil.GetChild(_go, "Goto Button").SetActive(_ctx.HasTarget());
        return true;
    }

    public void OnGoto()
    {
        // Targets are tried in a fixed order: position, then callback, then entity. A context
        // holding both a position and an entity pans to the position. A removed entity makes the
        // button do nothing.
        if(_ctx.pos != null)
        {
            PanTo((GridPosF)_ctx.pos);
        }
        else if(_ctx.callback != null)
        {
            _ctx.callback();
        }
        else
        {
            var entity = Game.ctx.entityman.Find(_ctx.eid);
            if(entity == null) { return; }
            GridPosF pos;
            entity.components.placement.GetFootprintCenter(out pos, false);
            PanTo(pos);
        }
    }

    private void PanTo(GridPosF pos)
    {
        Game.serv.camera.SetPosition(pos.ToWorldPos(), smooth:true, zoom:1);
    }

    public bool CanCancel() { return true; }
    public void OnCancel()
    {
        // The hint is stored persistently only if the toggle is on, and it is saved at once
        // through SaveProgress.
        if(UIUtil.GetChild(_go, "Toggle").GetComponent<Toggle>().isOn && _ctx.hintid != null)
        {
            var savings = Game.serv.saveload.player;
            savings.progress.onetimehints[_ctx.hintid] = true;
            savings.SaveProgress();
        }
        // Resetting the context clears hintid, which lets the next MaybeShowHint open the panel.
        _ctx = default(Context);
        Hide();
    }

    public Hashtable Save()
    {
        var data = new Hashtable();
        data["hintHistory"] = Game.serv.serializer.Serialize(_hintHistory, false);
        return data;
    }
    
    public void Load(Hashtable data)
    {
        // Replaces the whole session record with the saved one rather than merging into it.
        _hintHistory = Game.serv.serializer.Deserialize<Dictionary<string,bool>>(data["hintHistory"]);
    }

}
}
