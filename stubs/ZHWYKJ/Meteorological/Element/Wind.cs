// Stand-in for the maker's ZHWYKJ.Meteorological.Element.Wind, which can't be had here: wind speed
// to wind force level on the Beaufort scale, extended to level 17.
namespace ZHWYKJ.Meteorological.Element
{
    public class Wind
    {
        // lowest speed (m/s) of levels 1 to 17
        private static readonly double[] LevelFloor = new double[]
        {
            0.3, 1.6, 3.4, 5.5, 8.0, 10.8, 13.9, 17.2, 20.8, 24.5, 28.5, 32.7, 37.0, 41.5, 46.2, 51.0, 56.1
        };

        public static int ConvertWindSpeedToLevelValue(double speed)
        {
            int level = 0;
            while (level < LevelFloor.Length && speed >= LevelFloor[level])
            {
                level++;
            }
            return level;
        }
    }
}
