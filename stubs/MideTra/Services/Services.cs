/*
 * Replacement for the studio framework's service interfaces.
 */
namespace MideTra.Services
{
    public interface IService
    {
        /// <summary>A service with nothing to set up need not declare it.</summary>
        void Initialize() { }
        void Release();
    }

    /// <summary>Marks a service whose Initialize only starts its loading; it signals when done.</summary>
    public interface IAsyncService
    {
    }

    /// <summary>A service updated once a frame.</summary>
    public interface IUpdateService
    {
        void Update();
    }
}
