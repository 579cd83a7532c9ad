// Stand-in for Unity Analytics (analytics service stand-in): CustomEvent writes the event and its values to the log.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            var line = new StringBuilder("Analytics: ");
            line.Append(customEventName);
            if (eventData != null)
            {
                line.Append(" {");
                bool first = true;
                foreach (var pair in eventData)
                {
                    if (!first)
                    {
                        line.Append(", ");
                    }
                    first = false;
                    line.Append(pair.Key).Append('=').Append(Format(pair.Value));
                }
                line.Append('}');
            }
            Debug.Log(line.ToString());
        }

        static string Format(object value)
        {
            if (value == null)
            {
                return "null";
            }
            var formattable = value as System.IFormattable;
            return formattable != null ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    // Only named by a `using` in the game; a namespace needs a type to exist in the assembly.
    internal static class NamespaceMarker
    {
    }
}
