/*
 * Task identifier strings for getting coffee, breakfast, lunch, dinner or a drink.
 */
using Game.Session.Assets;
using Game.Session.Board;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Session.Sim;
using Game.Systems;
using Game.Systems.Events;
using UnityEngine;
using UnityEngine.Assertions;

namespace Game.AI {
    public static class TaskConstant
    {
        /// <summary>
        /// Each value is the constant's name in lowercase with hyphens; for example GO_GET_LUNCH is
        /// "go-get-lunch".
        /// </summary>
        public const string GO_GET_COFFEE = "go-get-coffee";
        public const string GO_GET_BREAKFAST = "go-get-breakfast";
        public const string GO_GET_LUNCH = "go-get-lunch";
        public const string GO_GET_DINNER = "go-get-dinner";
        public const string GO_GET_DRINK = "go-get-drink";
    }
}
