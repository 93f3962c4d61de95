/*
 * Base class for entries in a ticker panel. It ties a GameObject's lifetime to tweening in and
 * out, and orders entries by remaining time. BeforeTweeningIn records the panel, creates and
 * initializes the object, and stamps the enqueue time. AfterTweeningOut releases and destroys the
 * object, clears the panel, and stamps the dequeue time, so OnScreen is true only between those
 * two calls. Subclasses supply the create, initialize and release steps.
 */
using UnityEngine;
using UnityEngine.UI;
using Game.Services;
using Game.Util;
using Game.Services.Filesystem;
using Game.Session;
using Game.Systems;
using Game.Systems.Events;


namespace Game.UI.Session.HUD
{
    public abstract class TickerEntry : System.IComparable<TickerEntry>
    {
        public GameObject go;
        public TickerPanel panel;

        /// <summary>
        /// Times are Time.timeSinceLevelLoad values in seconds. timeleft starts at the maximum age
        /// given to the constructor.
        /// </summary>
        public float enqtime;
        public float deqtime;
        public float timeleft;

        public bool ispersistent;

        protected abstract GameObject CreateGameObject(GameObject container);
        protected abstract void InitializeGameObject();
        protected abstract void ReleaseGameObject();

        public TickerEntry(float maxageseconds)
        {
            timeleft = maxageseconds;
        }

        /// <summary>
        /// Destroy only takes effect at the end of the frame, so the object is detached first to
        /// drop it from the container at once. Returns null so the caller can clear go in the same
        /// assignment.
        /// </summary>
        protected virtual GameObject DestroyGameObject()
        {
            go.transform.SetParent(null);
            GameObject.Destroy(go);
            return null;
        }

        public virtual void BeforeTweeningIn(TickerPanel panel)
        {
            this.panel = panel;
            this.go = CreateGameObject(panel.container);
            this.enqtime = Time.timeSinceLevelLoad;
            InitializeGameObject();
        }

        public virtual void AfterTweeningOut()
        {
            ReleaseGameObject();
            this.go = DestroyGameObject();
            this.panel = null;
            deqtime = Time.timeSinceLevelLoad;
        }

        public bool OnScreen { get { return panel != null; } }

        /// <summary>
        /// Entries with less time left sort first, and positive infinity sorts ahead of any finite
        /// value. Equal values, two infinities included, fall back to the earlier enqueue time. For
        /// example, an entry with timeleft 5 precedes one with 12, and of two persistent-style
        /// infinite entries the one enqueued first comes first.
        /// </summary>
        public int CompareTo(TickerEntry other)
        {
            if(timeleft == other.timeleft)
            {
                if(enqtime < other.enqtime) { return -1; }
                if(enqtime > other.enqtime) { return 1; }
                return 0;
            }
            if(float.IsPositiveInfinity(timeleft)) { return -1; }
            if(float.IsPositiveInfinity(other.timeleft)) { return 1; }
            if(timeleft < other.timeleft) { return -1; }
            if(timeleft > other.timeleft) { return 1; }
            return 0;
        }

    }
}
