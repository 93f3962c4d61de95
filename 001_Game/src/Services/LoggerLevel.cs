/*
 * Logging levels, declared in the order INFO, DEBUG, WARNING, ERROR, CRITICAL.
 */
using Game.Services;

namespace Game.Services {
    public enum LoggerLevel
    {
        INFO, DEBUG, WARNING, ERROR, CRITICAL
    }
}
