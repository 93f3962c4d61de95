/*
 * Comparison operators, each tagged with its symbol through a Description attribute, such as ">="
 * for GreaterThanOrEqualTo.
 */
using System.ComponentModel;

namespace Ionic
{
    internal enum ComparisonOperator
    {
        [Description(">")]
        GreaterThan,
        [Description(">=")]
        GreaterThanOrEqualTo,
        [Description("<")]
        LesserThan,
        [Description("<=")]
        LesserThanOrEqualTo,
        [Description("=")]
        EqualTo,
        [Description("!=")]
        NotEqualTo
    }
}
