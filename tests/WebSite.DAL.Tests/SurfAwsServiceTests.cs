/*
 * Checks SurfAwsService, which lists one element's value per station for a time span by joining
 * station tables to hour or day observation tables. The constructor seeds air and weather stations
 * plus two colour scales; each test adds observations, calls GetSurfEnviData or GetSurfEnviDataRgb
 * and checks station order, values and colours, every cell coming back as text. Day queries for
 * Past.Date read the stored day tables, while day queries over Today are worked out from hour
 * rows.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace WebSite.DAL.Tests
{
    public class SurfAwsServiceTests : DbTest
    {
        private readonly SurfAwsService _service = new SurfAwsService();
        /// <summary>
        /// Midnight of the current day, the start of the span whose day values the service computes
        /// from hour rows.
        /// </summary>
        private static readonly DateTime Today = DateTime.Now.Date;
        private static readonly DateTime Past = new DateTime(2026, 12, 1, 10, 0, 0);

        /// <summary>
        /// Only 2001A lies outside 唐山市, 1002A is the one 省控站, and each weather station shares a
        /// county with an air station.
        /// </summary>
        public SurfAwsServiceTests()
        {
            const string envi = "station_num,station_name,lon,lat,station_type,info,city,cnty";
            Insert("meto_envi_info", envi, "0315001", "唐山市", 118.2, 39.6, "国控站", "虚拟站", "唐山市", "唐山市");
            Insert("meto_envi_info", envi, "1001A", "唐山市供销社", 118.1, 39.6, "国控站", "国控站", "唐山市", "路北区");
            Insert("meto_envi_info", envi, "1002A", "唐山市丰南", 118.0, 39.5, "省控站", "省控站", "唐山市", "丰南区");
            Insert("meto_envi_info", envi, "1003A", "丰润虚拟站", 118.1, 39.8, "国控站", "虚拟站", "唐山市", "丰润区");
            Insert("meto_envi_info", envi, "2001A", "秦皇岛市", 119.6, 39.9, "国控站", "国控站", "秦皇岛市", "海港区");
            const string surf = "station_num,station_name,lon,lat,station_type,city,cnty";
            Insert("meto_surf_aws_info", surf, "54534", "唐山", 118.1, 39.6, "国家站", "唐山市", "唐山市");
            Insert("meto_surf_aws_info", surf, "54535", "丰南", 118.0, 39.5, "国家站", "唐山市", "丰南区");
            Insert("meto_surf_aws_info", surf, "54536", "丰润", 118.1, 39.8, "国家站", "唐山市", "丰润区");
            const string color = "type_name1,type_name2,label_text,min_value,max_value,rgb";
            Insert("setting_color", color, "空气质量", "AQI等级", "优", 0, 50, "0,228,0");
            Insert("setting_color", color, "空气质量", "AQI等级", "良", 50, 100, "255,255,0");
            Insert("setting_color", color, "空气质量", "AQI等级", "轻度污染", 100, 150, "255,126,0");
            Insert("setting_color", color, "气象", "风等级", "1级", 0, 1, "143,143,143");
            Insert("setting_color", color, "气象", "风等级", "2级", 1, 2, "0,0,255");
        }

        /// <summary>
        /// station_num and observe_date lead the column list, so callers pass only the element
        /// columns and their values.
        /// </summary>
        private static void Envi(string station, DateTime time, string columns, params object[] values)
        {
            Insert("envi_observe_hour_data", "station_num,observe_date," + columns, new object[] { station, time }.Concat(values).ToArray());
        }

        /// <summary>
        /// Every cell as text, so a missing value compares as the empty string.
        /// </summary>
        private static string[] Column(DataTable dt, string column)
        {
            return dt.Rows.Cast<DataRow>().Select(r => r[column].ToString()).ToArray();
        }

        [Fact]
        public void AirValuesOfAnHourForOneStationTypeInCountyOrder()
        {
            Envi("1001A", Past, "aqi", 80);
            Envi("1002A", Past, "aqi", 120);
            Envi("0315001", Past, "aqi", 90);
            Envi("2001A", Past, "aqi", 60);
            // With no county and type 国控站, the 省控站 1002A is dropped and 2001A of the other city is
            // absent; rows follow county order, 0315001 in 唐山市 before 1001A in 路北区.
            DataTable dt = _service.GetSurfEnviData(Past, Past, "", "aqi", "国控站", "hour");
            Assert.Equal(new[] { "0315001", "1001A" }, Column(dt, "station_num"));
            Assert.Equal(new[] { "90", "80" }, Column(dt, "aqi"));
            // County 丰南区 with type 全部 leaves only 1002A, whatever its station type.
            Assert.Equal(new[] { "120" }, Column(_service.GetSurfEnviData(Past, Past, "丰南区", "aqi", "全部", "hour"), "aqi"));
        }

        [Fact]
        public void PastDayWeatherAndParamValues()
        {
            Insert("surf_aws_day_data", "station_num,observe_date,tem_avg", "54535", Past.Date, -3.5);
            Insert("surf_aws_day_data", "station_num,observe_date,tem_avg", "54534", Past.Date, -2.5);
            Insert("envi_observe_param_day_data", "station_num,observe_date,mlh", "54536", Past.Date, 650);
            // Weather stations are listed in station_num order even without a row, 54536 getting
            // an empty tem_avg.
            DataTable tem = _service.GetSurfEnviData(Past.Date, Past.Date, "", "tem_avg", "", "day");
            Assert.Equal(new[] { "54534", "54535", "54536" }, Column(tem, "station_num"));
            Assert.Equal(new[] { "-2.5", "-3.5", "" }, Column(tem, "tem_avg"));
            // mlh comes from envi_observe_param_day_data over the same station list, so only 54536
            // has a value.
            Assert.Equal(new[] { "", "", "650" }, Column(_service.GetSurfEnviData(Past.Date, Past.Date, "", "mlh", "", "day"), "mlh"));
        }

        [Fact]
        public void TodayGivesTheDayStatisticOfTheHoursWithOzoneAndRainMergedIn()
        {
            Envi("1001A", Today.AddHours(1), "pm25_1h_value,o3_8h_value", 30, 200);
            Envi("1001A", Today.AddHours(9), "pm25_1h_value,o3_8h_value", 50, 100);
            Envi("1001A", Today.AddHours(10), "pm25_1h_value,o3_8h_value", 70, 120);
            Insert("surf_aws_hour_data", "station_num,observe_date,pre", "54534", Today.AddHours(-4), 9.0);
            Insert("surf_aws_hour_data", "station_num,observe_date,pre", "54534", Today.AddHours(-3), 1.5);
            Insert("surf_aws_hour_data", "station_num,observe_date,pre", "54534", Today.AddHours(5), 2.0);
            DateTime end = Today.AddHours(23);
            DataTable pm25 = _service.GetSurfEnviData(Today, end, "路北区", "pm25_24h_value", "", "day");
            // The day's pm25_24h_value is the mean of the hours: (30 + 50 + 70) / 3 = 50.
            Assert.Equal("50", pm25.Rows.Cast<DataRow>().Single()["pm25_24h_value"]);
            DataTable o3 = _service.GetSurfEnviData(Today, end, "路北区", "o3_8h_max_value", "", "day");
            // The 8-hour ozone maximum comes back under o3_1h_value as 120, the o3_8h_value of the
            // latest hour rather than the largest, 200.
            Assert.Equal("120", o3.Rows.Cast<DataRow>().Single()["o3_1h_value"]);
            DataTable pre = _service.GetSurfEnviData(Today, end, "唐山市", "pre", "", "day");
            // The day's rain starts after 20:00 of the previous day: 1.5 at 21:00 plus 2.0 at
            // 05:00 gives 3.5, leaving out the 9.0 at 20:00.
            Assert.Equal("3.5", pre.Select("station_num='54534'").Single()["pre"]);
        }

        [Fact]
        public void RgbColoursAirValuesAndMarksWeatherAndParamValues()
        {
            Envi("1001A", Past, "aqi", 40);
            Envi("1002A", Past, "aqi", 120);
            Envi("0315001", Past, "aqi", 90);
            DataTable aqi = _service.GetSurfEnviDataRgb(Past, Past, "", "aqi", "", "hour");
            // Rows follow county order 0315001, 1001A, 1002A; 90 and 120 take the seeded AQI等级
            // colours 255,255,0 and 255,126,0 in hex.
            Assert.Equal(new[] { "#FFFF00", "#009800", "#FF7E00" }, Column(aqi, "rgb"));
            Insert("surf_aws_hour_data", "station_num,observe_date,tem", "54534", Today.AddHours(1), 1.04);
            Insert("surf_aws_hour_data", "station_num,observe_date,tem", "54534", Today.AddHours(2), 2.0);
            DataTable tem = _service.GetSurfEnviDataRgb(Today, Today.AddHours(23), "唐山市", "tem_avg", "", "day");
            // Today's tem_avg is the mean of 1.04 and 2.0, 1.52, shown with one decimal; the
            // weather value is marked #5782B5.
            Assert.Equal(new object[] { "1.5", "#5782B5" }, new[] { tem.Rows[0]["tem_avg"], tem.Rows[0]["rgb"] });
            Envi("1001A", Today.AddHours(11), "o3_1h_value", 100);
            Envi("1001A", Today.AddHours(12), "o3_1h_value", 160);
            DataTable o3 = _service.GetSurfEnviDataRgb(Today, Today.AddHours(23), "路北区", "o3_8h_max_value", "", "day");
            // 160 is both the later and the larger of the two hourly values.
            Assert.Equal("160", o3.Rows.Cast<DataRow>().Single()["o3_8h_max_value"]);
            Insert("envi_observe_param_day_data", "station_num,observe_date,mlh", "54536", Past.Date, 650);
            DataTable mlh = _service.GetSurfEnviDataRgb(Past.Date, Past.Date, "丰润区", "mlh", "", "day");
            // Param values such as mlh get the same #5782B5 marker.
            Assert.Equal(new object[] { "650", "#5782B5" }, new[] { mlh.Rows[0]["mlh"], mlh.Rows[0]["rgb"] });
        }

        [Fact]
        public void RgbGivesTheWindForceLevel()
        {
            Insert("surf_aws_hour_data", "station_num,observe_date,win_d_10mi_avg,win_s_10mi_avg", "54534", Past, 90, 1.0);
            Insert("surf_aws_hour_data", "station_num,observe_date,win_d_10mi_avg,win_s_10mi_avg", "54535", Past, 180, 5.6);
            DataTable dt = _service.GetSurfEnviDataRgb(Past, Past, "", "win_d_10mi_avg,win_s_10mi_avg", "", "hour");
            // Speed 1.0 gives level 1 and 5.6 level 4; 54536, with no row, has an empty level.
            Assert.Equal(new[] { "1", "4", "" }, Column(dt, "win_lv"));
            Assert.Equal("180", dt.Rows[1]["win_d_10mi_avg"]);
        }

        [Fact]
        public void SmallWindListsOnlyLightWindWithItsLevelColour()
        {
            Insert("surf_aws_hour_data", "station_num,observe_date,win_s_10mi_avg", "54534", Past, 1.0);
            Insert("surf_aws_hour_data", "station_num,observe_date,win_s_10mi_avg", "54535", Past, 5.0);
            Insert("surf_aws_hour_data", "station_num,observe_date,win_s_10mi_avg", "54536", Past, 0.2);
            // 小风 keeps only light wind, so 5.0 at 54535 is dropped.
            DataTable dt = _service.GetSurfEnviDataRgb(Past, Past, "", "小风", "", "hour");
            Assert.Equal(new[] { "1", "0.2" }, Column(dt, "win_s_10mi_avg"));
            Assert.Equal(new[] { "1", "0" }, Column(dt, "win_lv"));
            // Level 1 takes the seeded 1级 colour 143,143,143 in hex, while level 0 gets the
            // lower-case #a9a9a9, which no seeded row holds.
            Assert.Equal(new[] { "#8F8F8F", "#a9a9a9" }, Column(dt, "rgb"));
        }

        [Fact]
        public void ElementNamesMapBetweenHourAndDay()
        {
            Assert.Equal("pm25_24h_value", SurfAwsService.ElementHourConvertDay("pm25_1h_value"));
            // A wind pair maps to its speed column alone.
            Assert.Equal("win_s_10mi_avg", SurfAwsService.ElementHourConvertDay("win_d_10mi_avg,win_s_10mi_avg"));
            Assert.Equal("tem", SurfAwsService.ElementDayConvertHour("tem_avg"));
            Assert.Equal("o3_1h_aqi", SurfAwsService.ElementDayConvertHour("o3_8h_max_aqi"));
            Assert.Equal("sum", SurfAwsService.ElementDayMethod("pre_time_2020"));
            Assert.Equal("min", SurfAwsService.ElementDayMethod("vis_min"));
            // The day method decides how hour rows combine into a day, as pre was summed to 3.5
            // and tem averaged to 1.52 above.
            Assert.Equal("avg", SurfAwsService.ElementDayMethod("unknown"));
        }

        [Fact]
        public void EnviHourDataTimeIsTheNewestObservationHour()
        {
            // With no rows the time falls back to one hour before now, minutes shown as 00.
            Assert.Equal(DateTime.Now.AddHours(-1).ToString("yyyy-MM-dd HH:00"), _service.GetEnviHourDataTime());
            DateTime month = DateTime.Now.Date.AddDays(-30).AddHours(7);
            Envi("1001A", month, "aqi", 50);
            // A row thirty days old is found, so the search reaches back at least that far.
            Assert.Equal(month.ToString("yyyy-MM-dd HH:00"), _service.GetEnviHourDataTime());
            DateTime recent = DateTime.Now.Date.AddDays(-1).AddHours(13);
            Envi("1001A", recent, "aqi", 50);
            Envi("1001A", recent.AddHours(-5), "aqi", 50);
            // The newest hour wins, not the last inserted: 13:00 beats the 08:00 row added after
            // it.
            Assert.Equal(recent.ToString("yyyy-MM-dd HH:00"), _service.GetEnviHourDataTime());
        }
    }
}
