/*
 * A part of a manager of type M, initialized with that owner and later released.
 */
namespace Game.Session {
    public interface SubManager<M>
    {
        void Initialize(M manager);

        void Release();
    }
}
