// Stand-in for the maker's ZHWYKJ.Meteorological.HuanJing.AirForecastQualityCheck, which can't be
// had here: the TS score of a forecast class.
namespace ZHWYKJ.Meteorological.HuanJing
{
    public class AirForecastQualityCheck
    {
        /// <summary>
        /// TS in percent: hits / (observed + forecast - hits) * 100; 0 where nothing was observed or forecast.
        /// </summary>
        /// <param name="numM">observed count</param>
        /// <param name="numMTS">forecast count</param>
        /// <param name="numTS">hits</param>
        public double GetScoreTS(int numM, int numMTS, int numTS)
        {
            int total = numM + numMTS - numTS;
            return total <= 0 ? 0 : numTS * 100.0 / total;
        }
    }
}
