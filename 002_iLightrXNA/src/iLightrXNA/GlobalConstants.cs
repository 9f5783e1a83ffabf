using Microsoft.Xna.Framework;

namespace iLightrXNA
{
    // size of the simulation grid
    internal class GlobalConstants
    {
        /// <summary>
        /// The grid holds 32 × 40 = 1280 cells.
        /// </summary>
        public const int CELLS_IN_X = 32;
        public const int CELLS_IN_Y = 40;
    }
}
