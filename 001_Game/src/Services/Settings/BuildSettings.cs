/*
 * Build-menu layout: the main ribbon is a list of element groups, and each sub-ribbon category
 * holds tabs of elements. Each element carries a type, labels, a width, an action with string
 * arguments, visibility and use requirements, and a click sound.
 */
using System;
using System.Collections.Generic;
using Game.Systems.Requirements;
using Game.Systems.Values;
using Game.Session.Entities.Data;
using Game.Entities.Config;
using Game.Session.Board;
using Game.Session.Sim;
using MideTra.Math;
using Logger = Game.Logger;
using Game.Session.Entities;

namespace Game.Services.Settings
{
    public class UISettings
    {
        public List<UIBuildGroup> mainribbon;
        public List<UIBuildCategory> subribbons;
    }
    
    public class UIBuildCategory
    {
        public string id;
        public List<UIBuildCategoryTab> tabs;
    }
    
    public class UIBuildCategoryTab
    {
        public string id;
        public string tabname;
        public string tabmouseover;
        public string tabheader;
        public string tabcallback;
        public List<UIBuildElementDef> elements;
        public GameStateRequirements      visreqs = new GameStateRequirements();
    }
    
    public class UIBuildGroup
    {
        public List<UIBuildElementDef> group;
    }

    [System.Serializable]
    public class UIBuildElementDef
    {
        public UIBuildElementType   type;
        public string               locname;
        public String               mouseover;
        public int                  width;
        public UIBuildElementAction action;
        /// <summary>
        /// Both requirement objects start empty, never null, unless the loaded data replaces them.
        /// </summary>
        public GameStateRequirements      visreqs = new GameStateRequirements();
        public GameStateRequirements      reqs    = new GameStateRequirements();
        public Assets.Code.Music.UIEffectType sfx = Assets.Code.Music.UIEffectType.ButtonClick;

        /// <summary>
        /// Starts empty rather than null, so GetActionArg can check Count without a null test.
        /// </summary>
        public List<String>         values  = new List<string>();
        
        public string GetActionArg(int pos) {

            // Positions past the end give null instead of throwing: with values ["a"], pos 0
            // returns "a" and pos 1 returns null.
            return (values.Count <= pos) ? null : values[pos];
        }
        
        /// <summary>
        /// Both the plain button type and the preview button type count as buttons.
        /// </summary>
        public bool IsButton { get { return type==UIBuildElementType.Button || type==UIBuildElementType.ButtonPreview; } }
    }
}
