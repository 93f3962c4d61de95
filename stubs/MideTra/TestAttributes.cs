/*
 * Replacement for the studio framework's test markers: a class of checks and its check methods.
 */
using System;

namespace MideTra
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TestClassAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class TestMethodAttribute : Attribute { }
}
