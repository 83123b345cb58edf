/*
 * Degree–radian conversion helpers, written as extension methods on double for the trigonometry
 * code.
 */
using System;

namespace AltAzEngine
{
    static class ExtensionMethods
    {
        internal static double ToRadians(this double value)
        {
            return value * Math.PI / 180.0;
        }

        internal static double ToDegrees(this double value)
        {
            return value * 180.0 / Math.PI;
        }
    }
}
