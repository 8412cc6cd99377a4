using System;

namespace Nornelin.Utilities
{
    public static class PercentUtilities
    {
        /// <summary>
        /// How many percent the new price takes off the full one, rounded: 4.99 for 9.99 gives 50.
        /// </summary>
        public static int GetPercentOff(double fullPrice, double newPrice)
        {
            return (int)Math.Round((fullPrice - newPrice) * 100 / fullPrice);
        }
    }
}
