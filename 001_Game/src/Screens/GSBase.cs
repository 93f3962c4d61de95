/*
 * Base for game screens; service is the owning stack cast to GameScreenService, or null otherwise.
 */
using UnityEngine;
using Game.Services.Screens;
using Game.Session.Input;
using MideTra.Collections;

namespace Game.Screens {

    public class GSBase : AbstractSmartStackElement {

        public GameScreenService service {
            get { return this.Stack as GameScreenService; }
        }

    }

}
