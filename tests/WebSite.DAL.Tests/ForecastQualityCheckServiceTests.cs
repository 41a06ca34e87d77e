/*
 * Checks ForecastQualityCheckService against one seeded set of rows. The constructor adds three
 * stations with county names and surface station numbers, three users, next-day observations,
 * forecaster edits, CMA, CUACE and RMAPS-CHEM forecasts from one 20:00 run, and daily check
 * scores. Each test calls one service method and compares what comes back as text, so decimals and
 * percentages are checked in the exact form the service writes.
 */
using System;
using System.Data;
using System.Linq;
using WebSite.Model;
using Xunit;

namespace WebSite.DAL.Tests
{
    public class ForecastQualityCheckServiceTests : DbTest
    {
        private readonly ForecastQualityCheckService _service = new ForecastQualityCheckService();
        private static readonly DateTime Begin = new DateTime(2026, 12, 1);
        private static readonly DateTime End = new DateTime(2026, 12, 31);
        private static readonly DateTime Run = new DateTime(2026, 12, 1, 20, 0, 0);
        /// <summary>
        /// Only the first two stations are asked for; 0315048 shows up only in the name lookups and
        /// the missing-observation report.
        /// </summary>
        private const string Stations = "0315001,0315047";

        public ForecastQualityCheckServiceTests()
        {
            const string info = "station_num,station_name,info,city,cnty,surf_aws_station_num";
            Insert("meto_envi_info", info, "0315001", "唐山市", "虚拟站", "唐山市", "唐山市", "54534");
            Insert("meto_envi_info", info, "0315047", "唐山市丰南区", "虚拟站", "唐山市", "丰南区", "54535");
            Insert("meto_envi_info", info, "0315048", "唐山市丰润区", "虚拟站", "唐山市", "丰润区", "54536");
            const string user = "user_id,user_name,user_real_name,system";
            Insert("user_info", user, "130200x0002", "li", "李四", SysSetting.SystemName);
            Insert("user_info", user, "130200x0001", "zhang", "张三", SysSetting.SystemName);
            // The third user belongs to another system, so GetYuBaoYuanInfo leaves it out.
            Insert("user_info", user, "130200x0003", "wang", "王五", "其他系统");
            const string observe = "station_num,observe_date,aqi,aqi_level,aqi_class,primary_pol,o3_1h_max_value";
            // Observations fall on the day after the run, which the 24-hour forecasts are paired
            // with.
            Insert("envi_observe_day_data", observe, "0315001", Run.Date.AddDays(1), 210, 5, "重度污染", "PM2.5", 60);
            Insert("envi_observe_day_data", observe, "0315047", Run.Date.AddDays(1), 180, 4, "中度污染", "PM2.5", 70);
            const string edit = "station_num,forecast_date,forecast_hour,aqi,aqi_class,primary_pol,o3_value,user_id";
            Insert("envi_forecast_user_edit_data", edit, "0315001", Run, 24, 220, "重度污染", "PM2.5", 55, "130200x0001");
            Insert("envi_forecast_user_edit_data", edit, "0315047", Run, 24, 230, "重度污染", "PM10", 65, "130200x0002");
            Insert("envi_forecast_user_edit_data", edit, "0315047", Run, 48, 100, "良", "PM10", 65, "130200x0002");
            Insert("envi_forecast_cma_day_data", "station_num,forecast_date,forecast_hour,aqi,aqi_level,primary_pol,o3_value", "54534", Run, 24, 200, 4, "PM2.5", 50);
            Insert("envi_forecast_bj_cuace_day_data", "station_num,forecast_date,forecast_hour,aqi,primary_pol,o3_value", "54534", Run, 24, 190, "PM10", 40);
            Insert("envi_forecast_rmapschem_day_data", "station_num,forecast_date,forecast_hour,aqi,primary_pol,o3_value", "54535", Run.Date.AddHours(12), 24, 170, "PM10", 45);
            const string check = "station_num,forecast_date,forecast_hour,forecaster,forecast_s1,forecast_f1,forecast_f2,forecast_s2,forecast_r";
            Insert("envi_forecast_check_day_data", check, "0315001", Begin, 24, "预报员乙", 10, 20, 30, 60, 80);
            Insert("envi_forecast_check_day_data", check, "0315001", Begin.AddDays(1), 24, "预报员甲", 10, 10, 20, 40, 60);
            Insert("envi_forecast_check_day_data", check, "0315047", Begin, 24, "预报员乙", 8, 16, 24, 50, 70);
            // This hour-48 row of zeros must stay out of every hour-24 figure.
            Insert("envi_forecast_check_day_data", check, "0315047", Begin, 48, "预报员甲", 0, 0, 0, 0, 0);
        }

        private static string[] Rows(DataTable dt, params string[] columns)
        {
            // Each row becomes its chosen columns joined by |, and the rows are sorted, so
            // assertions do not depend on query order.
            return dt.Rows.Cast<DataRow>().Select(r => string.Join("|", columns.Select(c => r[c].ToString()))).OrderBy(s => s).ToArray();
        }

        [Fact]
        public void ModelForecastsAgainstObservations()
        {
            DataTable dt = _service.GetForecastObserveTable("24", Begin, End, Stations, "CMA,RMAPS-CHEM,主观预报,CUACE");
            Assert.Equal(new[] { "CMA|0315001|唐山市|200|210", "CMA|0315047|丰南区|200|180", "CUACE|0315001|唐山市|190|210", "RMAPS-CHEM|0315047|丰南区|170|180", "主观预报|0315001|唐山市|220|210", "主观预报|0315047|丰南区|230|180" },
                Rows(dt, "forecastType", "forecast_station_num", "info_station_name", "forecast_aqi", "observe_aqi"));
        }

        [Fact]
        public void ForecasterAndCmaForecastsAgainstObservations()
        {
            // Only 0315001 comes back; its level columns hold the forecast class as text, CMA's
            // stored level 4 and the observed level 5.
            DataTable dt = _service.GetCMAForecastObserveTable("24", Begin, End, Stations);
            Assert.Equal(new[] { "0315001|220|200|210|重度污染|4|5" }, Rows(dt, "forecast_station_num", "forecast_aqi", "cma_aqi", "observe_aqi", "forecast_aqi_level", "cma_aqi_level", "observe_aqi_level"));
        }

        [Fact]
        public void EveryForecasterWithCmaAndObservations()
        {
            DataTable dt = _service.GetUserCMAForecastObserveTable("24", Begin, End, Stations);
            Assert.Equal(new[] { "0315001|张三|220|200|210", "0315047|李四|230|200|180" }, Rows(dt, "forecast_station_num", "user_real_name", "forecast_aqi", "cma_aqi", "observe_aqi"));
        }

        [Fact]
        public void OneForecasterWithCmaAndObservations()
        {
            // The filter is the forecaster's real name, and forecast_date comes back as a day with
            // no time.
            DataTable dt = _service.GetUserCMAForecastObserveTableByForecaster("24", Begin, End, Stations, "李四");
            Assert.Equal(new[] { "2026-12-01|0315047|230|200|180" }, Rows(dt, "forecast_date", "forecast_station_num", "forecast_aqi", "cma_aqi", "observe_aqi"));
        }

        [Fact]
        public void StationNamesLeaveOutTheCity()
        {
            var names = _service.GetDicStationName(new[] { "0315047", "0315001" });
            Assert.Equal("唐山市", names["0315001"]);
            Assert.Equal("丰南区", names["0315047"]);
            // Names come back in station-number order, not in the order asked for.
            Assert.Equal(new[] { "唐山市", "丰南区", "丰润区" }, _service.GetStationName(new[] { "0315048", "0315047", "0315001" }));
        }

        [Fact]
        public void CollectiveTableAveragesStationsAndAddsRatesAndTsScores()
        {
            DataTable raw = null;
            // raw gets two rows. Each station row averages its hour-24 checks: 0315001 gives
            // (10+10)/2 = 10, (20+10)/2 = 15 and (30+20)/2 = 25, while 0315047 keeps its single
            // row since its hour-48 row is excluded.
            DataTable dt = _service.GetJiTi(Begin, End, "24", "20", ref raw);
            Assert.Equal(2, raw.Rows.Count);
            Assert.Equal(new object[] { "唐山市", "10.00", "15.00", "25.00" }, dt.Rows[0].ItemArray.Take(4));
            Assert.Equal(new object[] { "丰南区", "8.00", "16.00", "24.00" }, dt.Rows[1].ItemArray.Take(4));
            // The rate rows average over all three hour-24 rows, not over station averages:
            // forecast_f1 gives (20+10+16)/3 = 15.33% and forecast_f2 (30+20+24)/3 = 24.67%.
            Assert.Equal(new[] { "月考核综合评分|41.9", "首要污染物准确率|15.33%", "AQI等级准确率|24.67%", "AQI五级TS评分|50.00%", "AQI六级TS评分|0.00%" },
                dt.Rows.Cast<DataRow>().Skip(2).Select(r => r[0] + "|" + r[1]));
            // A range with no check rows gives -99 from GetAvgInTable and - from GetAqiLevelTable.
            Assert.Equal(-99, _service.GetAvgInTable(End.AddDays(1), End.AddDays(2), "24", "20", "forecast_f1"));
            Assert.Equal("-", _service.GetAqiLevelTable("重度污染", End.AddDays(1), End.AddDays(2), "20", "24"));
            // An observation of class 良 two days after the run matches the single 48-hour edit,
            // also 良, so that level rate is 100%.
            Insert("envi_observe_day_data", "station_num,observe_date,aqi_class", "0315047", Run.Date.AddDays(2), "良");
            Assert.Equal("100.00%", _service.GetAqiLevelTable("良", Begin, End, "20", "48"));
        }

        [Fact]
        public void RankingByForecaster()
        {
            DataTable dt = _service.GetGeRen(Begin, End, "24", "20");
            // Columns 2 and 7 are a forecaster's means of forecast_f1 and forecast_s2 over hour-24
            // rows: the forecaster with two rows gets (20+16)/2 = 18 and (60+50)/2 = 55.
            Assert.Equal(new[] { "预报员甲|10.00|40.00", "预报员乙|18.00|55.00" }, dt.Rows.Cast<DataRow>().Take(2).Select(r => r[0] + "|" + r[2] + "|" + r[7]));
            Assert.Equal("50.00%", dt.Rows[5][1]);
        }

        [Fact]
        public void LackStationNamesEachStationWithTheDaysWithoutObservations()
        {
            // The range is the observation day and the day after: 0315001 and 0315047 miss only
            // the second, 0315048, with no observations, misses both, and each line ends with
            // <br/>.
            Assert.Equal("唐山市2026-12-03缺失实况数据。<br/>丰南区2026-12-03缺失实况数据。<br/>丰润区2026-12-02、2026-12-03缺失实况数据。<br/>", _service.GetEnviLackStation(Begin.AddDays(1), Begin.AddDays(2), "0"));
        }

        [Fact]
        public void ForecasterScorePerStation()
        {
            DataTable dt = _service.GetForecastAQIForecasterChart(Begin, End, "24", Stations, "forecast_r", "预报员乙");
            // Only the named forecaster's rows count, each labelled by the station's county name.
            Assert.Equal(new[] { "丰南区|70", "唐山市|80" }, Rows(dt, "站点", "forecast_r"));
        }

        [Fact]
        public void StationScorePerDay()
        {
            DataTable dt = _service.GetForecastAQICheckStationChart(Begin, Begin.AddDays(2), "24", "0315001", "forecast_r");
            // Every day of the range gets a row; a day without a check row has an empty score.
            Assert.Equal(new[] { "2026-12-01|80", "2026-12-02|60", "2026-12-03|" }, Rows(dt, "日期", "forecast_r"));
        }

        [Fact]
        public void ForecastersOfTheSystem()
        {
            Assert.Equal(new[] { "130200x0001|张三", "130200x0002|李四" }, Rows(_service.GetYuBaoYuanInfo(), "user_id", "user_real_name"));
        }
    }
}
