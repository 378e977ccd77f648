/*
 * Formats a distance in metres as text, switching to kilometres at 1000 and showing a placeholder
 * when the value is absent.
 */
using System;

namespace Miretra.Android.Adapters.Helpers
{
    public static class ValuesFormatter
    {
        public static string FormatDistance(double? distance, string naText = "NA")
        {
            // Zero counts as absent, giving "NA km".
            if (distance == null || distance == 0)
            {
                return $"{naText} km";
            }
            if (distance >= 1000)
            {
                return $"{Math.Round((double)distance / 1000, 1)} km";
            }

            return $"{distance} m";
        }
    }
}
