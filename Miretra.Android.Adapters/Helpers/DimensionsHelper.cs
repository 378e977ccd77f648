/*
 * Converts dp to pixels by the display density and rounds the result, so 10 dp at density 2.5
 * gives 25 px.
 */
using System;
using Android.App;

namespace Miretra.Android.Adapters.Helpers
{
    public static class DimensionsHelper
    {
        public static int DpToPx(float dp)
        {
            return (int)Math.Round(dp * Application.Context.Resources.DisplayMetrics.Density);
        }
    }
}
