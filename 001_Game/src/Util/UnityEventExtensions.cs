/*
 * Extension methods that replace the listeners on a UnityEvent with a single callback by clearing
 * it first and then adding the callback. This way, rebinding a reused UI element on each call does
 * not stack handlers.
 */
using System;
using UnityEngine.Events;
using UnityEngine.UI;
 
namespace Game.Util
{
    public static class UnityEventExtensions
    {
        public static void SetListener(this UnityEvent evt, UnityAction call)
        {
            // RemoveAllListeners removes only listeners added from code; persistent listeners set
            // in the inspector still fire.
            evt.RemoveAllListeners();
            evt.AddListener(call);
        }

        public static void SetListener<T>(this UnityEvent<T> evt, UnityAction<T> call)
        {
            evt.RemoveAllListeners();
            evt.AddListener(call);
        }

        public static void SetListener(this InputField.SubmitEvent evt, UnityAction<String> call)
        {
            evt.RemoveAllListeners();
            ((UnityEvent<String>)evt).AddListener(call);
        }

        public static void SetListener(this Slider.SliderEvent evt, UnityAction<Single> call)
        {
            evt.RemoveAllListeners();
            ((UnityEvent<Single>)evt).AddListener(call);
        }
    }
}
