/*
 * A service request: a task type requested with a probability, taking workhours, timing out after
 * timeouthours with a timeouteffect, optionally limited to business hours.
 */
using UnityEngine;
using Game.Session.Assets;
using Game.Session.Board;
using Game.Session.Sim;
using Game.Util;

namespace Game.Session.Entities.Config {
    public struct ServiceRequestConfig
    {
        public SupportTaskType tasktype;
        public float probability;
        public float workhours;
        public float timeouthours;
        public float timeouteffect;
        public bool businesshoursonly;
    }
}
