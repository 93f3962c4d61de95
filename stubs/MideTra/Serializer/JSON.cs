/*
 * Replacement for the studio framework's JSON decoder: JSON text to Hashtable / ArrayList /
 * string / int, long or double / bool / null, read by the SION reader (SION is a superset of JSON).
 */
using System;

namespace MideTra.Serializer
{
    public static class JSON
    {
        /// <summary>Gives null when the text is not valid.</summary>
        public static object JsonDecode(string json)
        {
            try {
                return MideTra.SION.SION.Parse(json);
            } catch (FormatException) {
                return null;
            }
        }
    }
}
