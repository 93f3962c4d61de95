/*
 * The game's one logger. Log, Warning and Error write to the engine's console; warnings and errors
 * also reach LoggerCallbacks, which show them in the UI and report them to statistics.
 */
using Game.Services;

namespace Game
{
public static class Logger
{
    public static void Log(object message) {
        UnityEngine.Debug.Log(message);
    }

    public static void Warning(object message) {
        UnityEngine.Debug.LogWarning(message);
        LoggerCallbacks.DisplayWarning(message);
    }

    public static void Error(object message) {
        UnityEngine.Debug.LogError(message);
        LoggerCallbacks.DisplayError(message);
    }
}
}
