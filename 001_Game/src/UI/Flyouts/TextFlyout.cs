/*
 * Flyout that shows text from a UI prefab under the HUD flyout container and fades it out.
 */
using Game.Util;
using TMPro;
using UnityEngine;
namespace Game.UI.Flyouts {
public class TextFlyout : BaseFlyout {
    public TextFlyout() {
    }

    public override void InitializeGameObject() {
        this.go = UIUtil.MakeUIPrefab(this.type);
        this.go.transform.SetParent(Game.ctx.hud.flyouts.container, false);
    }

    public override void ReleaseGameObject() {
        MonoBehaviour.Destroy(this.go);
        this.go = null;
    }

    public override void Reset() {
        this.go.SetActive(false);
    }

    public void Set(string text) {
        // Text shown without a color is black.
        this.Set(text, Color.black);
    }
    public void Set(string text, Color color) {
        string scrubbed = text;
        // The fade runs from fully opaque to transparent over the current duration, so Start must
        // run before Set or the previous duration is used.
        this.go.SetActive(true);
        TextMeshProUGUI tmtext = UIUtil.GetTextMesh(this.go, "Text");
        tmtext.color = color;
        tmtext.text = scrubbed;
        tmtext.canvasRenderer.SetAlpha(1f);
        tmtext.CrossFadeAlpha(0f, this.duration, true);
    }
}

}
