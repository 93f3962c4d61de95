/*
 * Base dialog view that keeps the model passed at construction and leaves creating its objects
 * under a parent, and destroying them, to subclasses.
 */
using UnityEngine;

namespace Game.UI
{
    public abstract class BaseDialogView<T> where T:IDialogModel
    {
        public BaseDialogView(T model)
        {
            this.model = model;
        }
        public T model { get; private set; }
        public abstract void CreateAndInitGameObject(GameObject parent);
        public abstract void ReleaseAndDestroyGameObject();
    }
}
