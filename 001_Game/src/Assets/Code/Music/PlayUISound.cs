/*
 * Put on a button: plays its effect category (a click unless set otherwise) whenever the button is
 * clicked.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Music
{
    public class PlayUISound : MonoBehaviour
    {
        public UIEffectType EffectCategory = UIEffectType.ButtonClick;

        void Start()
        {
            Button button = GetComponent<Button>();
            if (button != null) {
                button.onClick.AddListener(Play);
            }
        }

        private void Play()
        {
            if (Game.Game.serv != null) {
                Game.Game.serv.audio.PlayUISFX(EffectCategory);
            }
        }
    }
}
