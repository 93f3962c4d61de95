/*
 * Short hint shown next to the pointer while placing things (e.g. why a spot is invalid); the
 * input modes show it once per stroke and hide it when the pointer moves away.
 */
using Game.Util;
using UnityEngine;

namespace Game.UI.Session
{
  public class HUDPlacementMouseover : BaseDialog
  {
    public HUDPlacementMouseover()
      : base(true)
    {
    }

    protected override GameObject CreateGameObject()
    {
      return UIUtil.MakeUIPrefab(UIPrefab.HUDPlacementMouseover, UIUtil.FindCanvas());
    }
    protected override void InitializeGameObject()
    {
      UIUtil.GetTextMesh(_go, "Text").text = string.Empty;
    }
    protected override void ReleaseGameObject()
    {
    }

    /// <summary>
    /// Shows the message at the given screen position, in canvas pixels.
    /// </summary>
    public void ShowMessage(string message, Vector2 screenpos)
    {
      Show();
      UIUtil.GetTextMesh(_go, "Text").text = message;
      _go.GetComponent<RectTransform>().anchoredPosition = screenpos;
    }
  }
}
