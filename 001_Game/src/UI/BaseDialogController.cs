/*
 * Base dialog controller that keeps the model passed at construction and leaves object setup under
 * a parent, and release, to subclasses.
 */
using UnityEngine;

namespace Game.UI {
    public abstract class BaseDialogController<T> where T:IDialogModel {
        public BaseDialogController(T model) {
            this.model = model;
        }
        public T model { get; private set; }
        public abstract void InitializeGameObject(GameObject parent);
        public abstract void ReleaseGameObject();

    }
}
