using System;

namespace Sellerix.Common
{
    public static class CustomRandom
    {
        /// <summary>
        /// A uniform double in [0, 1).
        /// </summary>
        public static double RandomRange()
        {
            return Random.Shared.NextDouble();
        }
    }
}
