using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using TMPro;
using Assets.Code.Music;
 
namespace Game.Util
{
    /// <summary>
    /// Shared helpers for finding, creating, placing and sizing UI objects and for attaching event
    /// handlers and button sounds.
    /// </summary>
    public static class UIUtil
    {
        #region Misc
        /// <summary>
        /// Asks the current EventSystem, so it throws if the scene has no EventSystem.
        /// </summary>
        public static bool IsInputOverUI
        {
            get
            {
                // With touch input, the mouse position is not relevant. So, we need to use the event system to ask
                // if there's UI at this point

                return Input.touchCount > 0 ? EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId) : EventSystem.current.IsPointerOverGameObject();
            }
        }

        /// <summary>
        /// Shared buffer reused by every raycast to avoid allocating a new list on each call. It is
        /// cleared after each use, so it is not safe for calls that overlap.
        /// </summary>
        static private List<RaycastResult> s_rays = new List<RaycastResult>();

        //
        // Returns a non-null game object that's directly below the mouse cursor.  Null if no UI was found.
        //
        public static GameObject FindUIUnderPointer()
        {
            // The early exit skips the full raycast when the pointer is over no UI.
            if (!IsInputOverUI)
            {
                return null;
            }
            
            PointerEventData ped = new PointerEventData(EventSystem.current);
            ped.position = Input.mousePosition;
            // RaycastAll sorts its hits, so the first entry is the topmost UI object.
            EventSystem.current.RaycastAll(ped, s_rays);
            GameObject result = null;
            if (s_rays.Count > 0)
            {
                result = s_rays[0].gameObject;
            }

            s_rays.Clear();
            return result;
        }

        //
        // Starting with the given UI object, walks up the chain of parents and returns the first one that has the given component.
        //
        public static GameObject FindUIParentWithComponent<T>(GameObject child) where T : Component
        {
            // Walks from the child itself up to the root; the child is checked first, and a null
            // child returns null.
            for (GameObject current = child; current != null; current = current.transform.parent == null ? null : current.transform.parent.gameObject)
            {
                Component c = current.GetComponent<T>();
                if (c != null)
                {
                    return current;
                }
            }
            return null;
        }
        #endregion

        #region UI events
        // Registers a new event handler on the given UI object
        public static void AddEventHandler(GameObject go, EventTriggerType type, UnityAction<BaseEventData> handler)
        {
            // A missing EventTrigger component is logged and the call does nothing.
            EventTrigger.Entry entry = GetEventTriggerEntry(go, type);
            if (entry != null)
            {
                entry.callback.AddListener(handler);
            }
        }

        // Removes an event handler on the given UI object
        public static void RemoveEventHandler(GameObject go, EventTriggerType type, UnityAction<BaseEventData> handler)
        {
            EventTrigger.Entry entry = GetEventTriggerEntry(go, type);
            if (entry != null)
            {
                entry.callback.RemoveListener(handler);
            }
        }

        // Removes all registered event handlers for the given event on the given UI object
        public static void RemoveAllEventHandlers(GameObject go, EventTriggerType type)
        {
            EventTrigger.Entry entry = GetEventTriggerEntry(go, type);
            if (entry != null)
            {
                entry.callback.RemoveAllListeners();
            }
        }

        private static EventTrigger.Entry GetEventTriggerEntry(GameObject go, EventTriggerType type)
        {
            EventTrigger trigger = go.GetComponent<EventTrigger>();
            if (trigger == null)
            {
                Logger.Error("Game object missing EventTrigger component: " + go);
                return null;
            }

            return GetEventTriggerEntry(trigger, type);
        }

        /// <summary>
        /// Returns the existing entry for this event type, or adds a new empty one, so later
        /// handlers for the same type share one entry.
        /// </summary>
        private static EventTrigger.Entry GetEventTriggerEntry(EventTrigger trigger, EventTriggerType type)
        {
            foreach (EventTrigger.Entry entry in trigger.triggers)
            {
                if (entry.eventID == type)
                {
                    return entry;
                }
            }

            // No entry found.  Make a new one
            EventTrigger.Entry newEntry = new EventTrigger.Entry();
            newEntry.eventID = type;
            newEntry.callback = new EventTrigger.TriggerEvent();
            trigger.triggers.Add(newEntry);
            return newEntry;
        }
        #endregion

        #region UI Prefabs
        // cache this object for lookup
        private static GameObject _mainCanvas;
        // Main canvas for UI elements
        public static GameObject FindCanvas()
        {
            // Cached after the first successful lookup. Unity's overloaded null check makes a
            // destroyed canvas look null, which triggers a fresh search; if nothing carries the
            // tag, every call searches again.
            if (_mainCanvas == null)
            {
                _mainCanvas = GameObject.FindGameObjectWithTag("MainCanvas");
            }
            return _mainCanvas;
        }

        // Instantiates the given UI prefab
        public static GameObject MakeUIPrefab(UIPrefab name)
        {
            string path = UIPrefabNames.Get(name);
            if (path == null)
            {
                // Error already logged
                return null;
            }

            // Resources.Load only finds assets inside a Resources folder. A prefab that is missing
            // or not a GameObject gives a null result.
            UnityEngine.Object prefab = Resources.Load(path);
            if (prefab == null)
            {
                Logger.Error("Can't find prefab named: " + path);
                return null;
            }

            GameObject result = GameObject.Instantiate(prefab) as GameObject;
            // Called for each new prefab, but the method body is empty, so nothing happens here.
            ForceRebuildTextLayoutImmediate(result);
            return result;
        }

        // Instantiates the given UI prefab as a child of the given parent.  
        // The new object gets a local position of (0,0), though if a delta x and delta y are specified, then
        // that's added to the local position
        public static GameObject MakeUIPrefab(UIPrefab name, GameObject parent, int dx = 0, int dy = 0)
        {
            // A failed load returns null.
            GameObject go = MakeUIPrefab(name);
            if (go == null)
            {
                return null;
            }
            // worldPositionStays false keeps the prefab's local layout, so it starts at its
            // authored local position. The offset is added to that position, not to zero.
            go.transform.SetParent(parent.transform, false);
            if (dx != 0 || dy != 0)
            {
                go.transform.localPosition += new Vector3(dx, dy, 0);
            }
            return go;
        }

        public static void ForceRebuildTextLayoutImmediate(GameObject go)
        {
        }

        // Forces an immediate layout rebuild of the given UI element
        public static void ForceRebuildLayoutImmediate(GameObject go)
        {
            // Needs a RectTransform on the object; a null one passed to the rebuilder is not
            // handled here.
            LayoutRebuilder.ForceRebuildLayoutImmediate(go.GetComponent<RectTransform>());
        }

        // Attaches and positions the UI element on the canvas
        public static void AttachUIElement(GameObject canvas, GameObject panelgo, HLayout h, VLayout v)
        {
            panelgo.transform.SetParent(canvas.transform, false);
            PositionOnCanvas(canvas, panelgo, h, v);
        }

        // Positions the UI element on the canvas
        public static void PositionOnCanvas(GameObject canvas, GameObject panelgo, HLayout h, VLayout v, float dx = 0, float dy = 0)
        {
            RectTransform rt = canvas.GetComponent<RectTransform>();
            // Half the canvas size, since localPosition is measured from the canvas centre. For
            // example, a 1920x1080 canvas with LEFT and TOP gives (-960, 540) before dx and dy are
            // added.
            Vector2 size = new Vector2(rt.rect.width / 2, rt.rect.height / 2);
            float x = h == HLayout.LEFT ? -size.x : (h == HLayout.RIGHT ? size.x : 0);
            float y = v == VLayout.BOTTOM ? -size.y : (v == VLayout.TOP ? size.y : 0);
            panelgo.transform.localPosition = new Vector3(x + dx, y + dy, 0);
        }
 
        /// <summary>
        /// Destroys all the children of this game object.
        /// </summary>
        public static void DestroyAllChildren(this GameObject go)
        {
            DestroyAllChildren(go.transform);
        }

        /// <summary>
        /// Destroys all the children of this transform.
        /// </summary>
        public static void DestroyAllChildren(this Transform tr)
        {
            // Each child is detached before Destroy because Destroy only takes effect at the end
            // of the frame. Detaching drops childCount at once, so the loop ends and code later in
            // the frame sees no children.
            while (tr.childCount > 0)
            {
                var child = tr.GetChild(tr.childCount - 1);
                child.SetParent(null);
                GameObject.Destroy(child.gameObject);
            }
        }
        #endregion

        #region Global UI element finders
        // Perform action on each child generation
        public static void WalkChildren(this GameObject go, Action<Transform> action, bool recursive = true)
        {
            WalkChildren(go.transform, action, recursive);
        }

        public static void WalkChildren(this Transform tr, Action<Transform> action, bool recursive = true)
        {
            // Runs depth-first in pre-order: the action sees a parent before its children. The
            // root itself is not passed to the action.
            foreach (Transform child in tr)
            {
                action(child);
                if (recursive)
                {
                    WalkChildren(child, action, recursive);
                }
            }
        }

        // Finds a child Transform of the given name, searching recursively for matching children
        public static Transform FindChild(this Transform tr, string name, bool recursive)
        {
            // First search this node
            Transform result = tr.FindChild(name);
            if (result != null)
            {
                return result;
            }

            // If recursive, then walk the descendants now
            if (recursive)
            {
                foreach (Transform child in tr)
                {
                    result = child.FindChild(name, recursive);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            return null;
        }

        // Finds a child Transform for which the given predicate returns true, searching recursively for matching children
        public static Transform FindChild(this Transform tr, Predicate<Transform> predicate, bool recursive)
        {
            // First search this node
            foreach (Transform child in tr)
            {
                if (predicate(child))
                {
                    return child;
                }

                if (recursive)
                {
                    Transform result = FindChild(child, predicate, recursive);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// These lookups search only direct children and throw if the name is not found.
        /// </summary>
        public static GameObject GetChild(GameObject dialog, string name)
        {
            return dialog.transform.FindChild(name).gameObject;
        }

        public static Button GetButton(this GameObject dialog, string name)
        {
            return dialog.transform.FindChild(name).gameObject.GetComponent<Button>();
        }

        public static Text GetText(GameObject dialog, string name)
        {
            return dialog.transform.FindChild(name).gameObject.GetComponent<Text>();
        }

        public static TextMeshProUGUI GetTextMesh(this GameObject dialog, string name)
        {
            return dialog.transform.FindChild(name).gameObject.GetComponent<TextMeshProUGUI>();
        }

        /// <summary>
        /// Looks for a TextMeshProUGUI anywhere under the button, including on the button itself.
        /// The method that follows does the same lookup.
        /// </summary>
        public static TextMeshProUGUI GetButtonText(Button dialog)
        {
            return dialog.GetComponentInChildren<TextMeshProUGUI>();
        }

        public static TextMeshProUGUI GetButtonTextMesh(Button dialog)
        {
            return dialog.GetComponentInChildren<TextMeshProUGUI>();
        }

        public static T GetUIComp<T>(GameObject dialog, string name) where T : Component
        {
            return dialog.transform.FindChild(name).gameObject.GetComponent<T>();
        }

        /// <summary>
        /// Adds a listener rather than replacing any, so calling this again on the same button
        /// stacks click handlers. The label child must be a uGUI Text named "Text".
        /// </summary>
        public static void ButtonSet(GameObject dialog, string name, UnityAction action, string label)
        {
            GameObject go = GetChild(dialog, name);
            go.GetComponent<Button>().onClick.AddListener(action);
            GetText(go, "Text").text = label;
        }

        public static void ButtonReset(GameObject dialog, string name)
        {
            GameObject go = GetChild(dialog, name);
            go.GetComponent<Button>().onClick.RemoveAllListeners();
        }
        #endregion

        #region UI element layout
        // Adjusts the local transform position by the given amount
        public static void AdjustLocalPosition(GameObject go, float dx, float dy)
        {
            Vector3 pos = go.transform.localPosition;
            pos.x += dx;
            pos.y += dy;
            go.transform.localPosition = pos;
        }

        // Gets the rect of the UI element.
        public static Rect GetUIElementRect(GameObject go)
        {
            RectTransform rt = go.GetComponent<RectTransform>();
            return rt.rect;
        }

        // Force the dimensions of the UI element
        public static void ForceRectSizeHack(GameObject go, float width, float height)
        {
            RectTransform rt = go.GetComponent<RectTransform>();
            rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
            rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        }

        // Hide all dropdowns.  This helps deal with Unity bugs where subsequent duplications of a dialog
        // can end up with the dropdown still visible.
        static private Action<Transform> s_hideDropdown;
        public static void ForceHideAllDropdowns(GameObject go)
        {
            GameObject dialog = go;            
            if (s_hideDropdown == null)
            {
                s_hideDropdown = (tr) =>
                {
                    Dropdown dd = tr.gameObject.GetComponent<Dropdown>();
                    if (dd != null)
                    {
                        dd.Hide();
                    }                    
                };                
            }

            dialog.WalkChildren(s_hideDropdown);
        }

        // Used to have a container hold instances of a UI element prefab.
        //
        // The set is created/updated using the given count and factory.  If the count is different, then
        // entries are added or removed to match the new count.  The entries are created using the factory method.
        //
        // Returns true if the count changed.
        //
        public static bool EnsureEntryCount(GameObject container, int count, Func<GameObject> factory)
        {
            // Excess entries are removed from the end. Existing entries are kept in order and are
            // never rebuilt.
            bool changed = false;
            var xform = container.transform;

            // Remove excess entries
            while (xform.childCount > count)
            {
                var child = xform.GetChild(xform.childCount - 1);
                // Detached at once so childCount drops before the deferred Destroy, which the loop
                // condition relies on.
                child.SetParent(null);
                GameObject.Destroy(child.gameObject);                    
                changed = true;
            }

            // Add extra entries
            while (xform.childCount < count)
            {
                // Must return a new object each time; if it returns one that is already a child,
                // the count never grows and the loop never ends.
                GameObject entry = factory();
                entry.transform.SetParent(container.transform, false );
                changed = true;
            }

            return changed;
        }

        public static void SetScrollRectElasticity(GameObject go, string name)
        {
            GameObject content = UIUtil.GetChild(go, name);
            SetScrollRectElasticity(content);
        }

        public static void SetScrollRectElasticity(GameObject scrollView)
        {
            ScrollRect rect = scrollView.GetComponent<ScrollRect>();
            // Elastic overscroll is used on mobile touch platforms; elsewhere scrolling stops hard
            // at the edges.
            rect.movementType = Application.isMobilePlatform ? ScrollRect.MovementType.Elastic : ScrollRect.MovementType.Clamped;
        }

        // Given the container for the scrollable entries (like ad card list), evenly reposition each of the entries 
        // so none overlap.  This fixes a Unity bug with how scrollrects deal with offset UI elements.
        // dy is the extra amount to put in between the entries
        // skipdx is an extra offset in x for every other element, useful if you have a very tight ad list and don't 
        // want the selection box to block the ad card.
        public static void RepositionScrolledContainerEntries(GameObject container, int dy = 0, int skipdx = 0)
        {
            var xform = container.transform;
            float top = 0;
            // Stacks the entries downward from the container's top edge in child order. For
            // example, heights 50 and 40 with dy 10 place the tops at 0 and -60, then set the
            // container height to 110.
            for (int i = 0, end = xform.childCount; i < end; ++i)
            {
                var child = xform.GetChild(i);

                // Odd-indexed entries are shifted right by skipdx.
                int x = (i & 1) == 1 ? skipdx : 0;
                RectTransform rt = child.GetComponent<RectTransform>();
                float width = rt.rect.width;
                float height = rt.rect.height;
                rt.offsetMin = new Vector2(x, top - height);
                rt.offsetMax = new Vector2(width + x, top);
                // The full height, fraction included, is used before dy is added.
                top -= height + dy;
            }

            RectTransform rt2 = container.GetComponent<RectTransform>();
            // top is negative or zero here, so negating it gives the total stacked height. Only
            // the height changes; the width delta is kept.
            rt2.sizeDelta = new Vector2(rt2.sizeDelta.x, -top);
        }

        // Set the given scrollbar UI element to active or inactive depending on whether the 
        // viewport is larger than the given contents.
        // If nextframe is true, the check is done in the next update tick, which is needed if the contents have changed
        // this tick but the layout system is waiting until the next tick to update it.
        public static void ShowOrHideScrollbar(GameObject contents, GameObject scrollbar, bool nextframe = true)
        {
            Action action = () => 
            {
                // The contents may be destroyed before a deferred run, and this check covers that;
                // the viewport is taken to be the direct parent of the contents.
                if(contents == null || contents.transform==null || contents.transform.parent==null)
                {
                    return;
                }

                GameObject viewport = contents.transform.parent.gameObject;
                
                if(viewport == null)
                {
                    return;
                }

                Rect viewportRect = UIUtil.GetUIElementRect(viewport);
                Rect contentRect = UIUtil.GetUIElementRect(contents);
                // The scrollbar is shown only while the contents are strictly taller than the
                // viewport.
                scrollbar.SetActive(viewportRect.height < contentRect.height);
            };
                
             if (nextframe)
             {
                TimerUtil.RunNextFrame(action);
             }
             else
             {
                action();
             }
        }
        #endregion

        #region SFX attachments
        // Attaches the button sound to all the buttons contained by this GameObject
        public static void AttachSFXToAllButtons(GameObject go)
        {
            // Only descendants are visited, so a Button on the root object gets no sound.
            WalkChildren(go, AttachSFXToGameObject);
        }

        // Attaches the button sound to the button contained in this transform
        public static void AttachSFXToGameObject(Transform tr)
        {
            AttachSFXToGameObject(tr.gameObject);
        }

        // Attaches the button sound to the button contained in this game object
        public static void AttachSFXToGameObject(GameObject go)
        {
            Button b = go.GetComponent<Button>();
            if (b != null)
            {
                PlayUISound sound = go.GetComponent<PlayUISound>();
                // The check stops a second PlayUISound from being added when the attach runs
                // again.
                if (sound == null)
                {
                    go.AddComponent<PlayUISound>();
                }
            }
        }
        #endregion
    }
}
