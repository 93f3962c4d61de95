/*
 * Marker components: one holds a template string, the other links a ribbon GameObject to its build
 * definition.
 */
using Game.Session.Entities;
using Game.Util;
using Game.Services.Settings;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.Session.HUD
{
    //simple ID component
    public class BuildRibbonButton : MonoBehaviour
    {
        public string Template;

    }

    public class BuildButtonContext : MonoBehaviour
    {
        public UIBuildElementDef def;
    }
}
