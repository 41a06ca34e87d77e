/*
 * Verifies air-quality forecasts against daily observations and builds the score tables, chart
 * series, station-name lookups and missing-data notices shown on the site. Each public method
 * formats a SQL Server query, runs it through the one shared _dbHelper, and then reshapes the
 * DataTable in memory. Station lists arrive as comma-separated text and pass through ToSqlInList
 * or EscapeSqlValue before they are spliced into the SQL. GetJiTi and GetGeRen build per-station
 * or per-forecaster score averages, then call GetAvgInTable and GetAqiLevelTable to append summary
 * rows. Apart from the helper, no state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using ZHWYKJ.Database;
using WebSite.Model;
using ZHWYKJ.Tool;
using ZHWYKJ.Meteorological.HuanJing;

namespace WebSite.DAL
{
    ///<summary>
    ///预报质量检验
    ///</summary>
    public class ForecastQualityCheckService
    {
        /// <summary>
        /// One helper per service instance, built from SysSetting.DbConnectionString; every query
        /// in this class runs through it.
        /// </summary>
        DBHelperSqlServer _dbHelper = new DBHelperSqlServer(SysSetting.DbConnectionString, true);

        #region 空气质量预报检验
        /// <summary>
        /// 获取空气质量预报数据
        /// </summary>
        /// <param name="hour">预报时次(08、14、20)</param>
        /// <param name="beginDate">起始日期</param>
        /// <param name="endDate">结束日期</param>
        /// <param name="stationNum">站点</param>
        /// <returns>环保局模式预报检验数据</returns>
        public DataTable GetForecastObserveTable(string hour, DateTime beginDate, DateTime endDate, string stationNum,string forecastType)
        {
            // strTable collects one SELECT per requested forecast source and joins them with
            // UNION, so the result mixes sources row by row and each row is tagged with its source
            // in the forecastType column.
            string strTable = string.Empty;
            string strType = string.Empty;
            // forecastType is comma-separated; for example, "CMA,CUACE" produces two SELECTs in
            // that order.
            string[] forecastTypeArray = forecastType.Split(',');
            for (int i = 0; i < forecastTypeArray.Length; i++)
            {
                // strHour is the hour of day that forecast_date must have to count as the issue
                // time. It is 20 by default, and RMAPS-CHEM sets it to 12. Only the generic branch
                // reads it; the CMA and 主观预报 branches write 20 into their SQL directly.
                string strHour = "20";
                // " union " goes before every SELECT except the first. UNION drops duplicate rows,
                // but each SELECT carries its own forecastType literal, so rows from different
                // sources never merge.
                if (strTable != string.Empty)
                {
                    strTable += " union ";
                }
                // Maps the source name to its day-forecast table. Only the generic branch below
                // uses strType as the table name.
                switch (forecastTypeArray[i])
                {
                    case "CMA":
                        strType = "envi_forecast_cma_day_data";
                        break;
                    case "RMAPS-CHEM":
                        strType = "envi_forecast_rmapschem_day_data";
                        strHour = "12";
                        break;
                    case "CUACE":
                        strType = "envi_forecast_bj_cuace_day_data";
                        break;
                    case "主观预报":
                        strType = "envi_forecast_user_edit_data";
                        break;
                }


                //预报时间+N天
                int num = Convert.ToInt32(hour) / 24;
                // num is hour divided by 24 with integer division. It is the day offset from the
                // issue date to the observed date: "24" gives 1, "48" gives 2 and "36" gives 1.
                if (forecastTypeArray[i]=="CMA")
                {
                    // CMA rows are stored under the single station number
                    // SysSetting.CMAStationNum. The join therefore matches that one forecast
                    // station for every requested info row instead of joining on info's own
                    // number.
                    strTable += string.Format(
                    @"select info.station_num as forecast_station_num, info.station_name as info_station_name,observe_date,
 sk.primary_pol as observe_primary_pol, yb.primary_pol as forecast_primary_pol,
 sk.aqi as observe_aqi,yb.aqi as forecast_aqi,o3_1h_max_value as observe_o3,yb.o3_value as forecast_o3,'{4}' as forecastType    
 from envi_observe_day_data sk,meto_envi_info info left join envi_forecast_cma_day_data yb on yb.station_num='{6}'
 where info.station_num=sk.station_num 
 and DATEADD(dd,DATEDIFF(dd,0,yb.forecast_date),0) between '{0}' and '{1}'  and  yb.[forecast_hour] = '{2}' 
 and Datename(hour,yb.forecast_date) = 20 and sk.observe_date = DATEADD(dd,DATEDIFF(dd,0,yb.forecast_date),{5}) 
 and info.station_num in ({3})", beginDate, endDate, hour, ToSqlInList(stationNum), forecastTypeArray[i], num, SysSetting.CMAStationNum);
                }
                else if (forecastTypeArray[i] == "主观预报")
                {
                    // Forecaster-edited forecasts are keyed by the environment station number, so
                    // they join on info.station_num directly.
                    strTable += string.Format(
                    @"select info.station_num as forecast_station_num, info.station_name as info_station_name,observe_date,
 sk.primary_pol as observe_primary_pol, yb.primary_pol as forecast_primary_pol,
 sk.aqi as observe_aqi,yb.aqi as forecast_aqi,o3_1h_max_value as observe_o3,yb.o3_value as forecast_o3,'{4}' as forecastType    
 from envi_observe_day_data sk,meto_envi_info info left join envi_forecast_user_edit_data yb on info.station_num = yb.station_num
 where info.station_num=sk.station_num 
 and DATEADD(dd,DATEDIFF(dd,0,yb.forecast_date),0) between '{0}' and '{1}'  and  yb.[forecast_hour] = '{2}' 
 and Datename(hour,yb.forecast_date) = 20 and sk.observe_date = DATEADD(dd,DATEDIFF(dd,0,yb.forecast_date),{5}) 
 and info.station_num in ({3})", beginDate, endDate, hour, ToSqlInList(stationNum), forecastTypeArray[i], num);
                }
                else
                {
                    // Model tables are keyed by the linked surface AWS station number, so they
                    // join through info.surf_aws_station_num. {4} is the table chosen in the
                    // switch, and {6} is the issue hour. DATEADD(dd,DATEDIFF(dd,0,x),0) cuts
                    // forecast_date to midnight, so BETWEEN compares whole days, and the observed
                    // date must equal that day plus num.
                    strTable += string.Format(
                    @" select info.station_num as forecast_station_num, info.station_name as info_station_name,observe_date,sk.primary_pol as observe_primary_pol,
 yb.primary_pol as forecast_primary_pol,sk.aqi as observe_aqi,yb.aqi as forecast_aqi,o3_1h_max_value as observe_o3,
yb.o3_value as forecast_o3,'{5}' as forecastType    
from envi_observe_day_data sk,meto_envi_info info left join {4} yb on info.surf_aws_station_num = yb.station_num
where info.station_num=sk.station_num  and  yb.[forecast_hour] = '{2}' 
and DATEADD(dd,DATEDIFF(dd,0,yb.forecast_date),0) between '{0}' and '{1}' 
and Datename(hour,yb.forecast_date) = '{6}' and sk.observe_date = DATEADD(dd,DATEDIFF(dd,0,yb.forecast_date),{7}) 
and info.station_num in ({3})", beginDate, endDate, hour, ToSqlInList(stationNum), strType, forecastTypeArray[i], strHour, num);
                }
            }
            

            // The whole union runs in one round trip; station names are cleaned afterwards, in
            // memory.
            DataTable dt = _dbHelper.ExecuteSelectCommand(strTable);

            // Removes the site city name from station names so they display without the city
            // prefix. A station whose name is exactly the city name is skipped, because removing
            // the city would leave it empty.
            for (int j = 0; j < dt.Rows.Count; j++)
            {
                if (dt.Rows[j]["info_station_name"].ToString() != SysSetting.WebSiteCity)
                {
                    dt.Rows[j]["info_station_name"] = dt.Rows[j]["info_station_name"].ToString().Replace(SysSetting.WebSiteCity, "");
                }
            }

            return dt;
        }

        /// <summary>
        /// 获取国家局预报检验数据(用户预报+国家局预报数据+气象台实况)
        /// </summary>
        /// <param name="hour">预报时次(08、14、20)</param>
        /// <param name="beginDate">起始日期</param>
        /// <param name="endDate">结束日期</param>
        /// <param name="stationNum">站点</param>
        /// <returns>国家局预报检验数据</returns>
        public DataTable GetCMAForecastObserveTable(string hour, DateTime beginDate, DateTime endDate, string stationNum)
        {
            // As in GetForecastObserveTable, "24" gives a one-day offset and "48" gives two.
            int num = Convert.ToInt32(hour) / 24;      //预报时间+N天
            // Puts forecaster-edited forecasts (yb) beside national forecasts (gj) for the same
            // forecast_date and forecast_hour, with the observation num days later. gj is limited
            // to SysSetting.CMAStationNum and must also equal info.surf_aws_station_num in the
            // WHERE clause. Only info rows whose AWS number equals that station produce output,
            // and the WHERE conditions on gj drop unmatched left-join rows. forecastType is always
            // "主观预报".
            string strSql = string.Format(
            @" select yb.forecast_date, info.station_num as forecast_station_num, info.station_name as info_station_name,observe_date,sk.primary_pol as observe_primary_pol,
 yb.primary_pol as forecast_primary_pol,gj.primary_pol as cma_primary_pol,sk.aqi as observe_aqi,yb.aqi as forecast_aqi,gj.aqi as cma_aqi,
 o3_1h_max_value as observe_o3,yb.o3_value as forecast_o3,gj.o3_value as cma_o3,sk.aqi_level as observe_aqi_level,yb.aqi_class as forecast_aqi_level,
 gj.aqi_level as cma_aqi_level,'{5}' as forecastType 
 from envi_observe_day_data sk,envi_forecast_user_edit_data yb,meto_envi_info info left join envi_forecast_cma_day_data gj on gj.station_num='{4}'
 where info.station_num = yb.station_num and info.station_num=sk.station_num and info.surf_aws_station_num=gj.station_num
 and yb.forecast_date = gj.forecast_date and yb.forecast_hour=gj.forecast_hour  
 and DATEADD(dd,DATEDIFF(dd,0,yb.forecast_date),0) between '{0}' and '{1}' and  yb.[forecast_hour] = '{2}' 
 and Datename(hour,yb.forecast_date) = 20 and sk.observe_date = DATEADD(dd,DATEDIFF(dd,0,yb.forecast_date),{6}) 
 and info.station_num in ({3}) ", beginDate, endDate, hour, ToSqlInList(stationNum), SysSetting.CMAStationNum, "主观预报", num);

            DataTable dt = _dbHelper.ExecuteSelectCommand(strSql);
            // Uses the same city-prefix stripping as GetForecastObserveTable.
            for (int j = 0; j < dt.Rows.Count; j++)
            {
                if (dt.Rows[j]["info_station_name"].ToString() != SysSetting.WebSiteCity)
                {
                      dt.Rows[j]["info_station_name"] = dt.Rows[j]["info_station_name"].ToString().Replace(SysSetting.WebSiteCity, "");
                }
            }
            return dt;
        }


        /// <summary>
        /// 获取国家局预报检验数据(全省用户预报+国家局预报数据+气象台实况)
        /// </summary>
        /// <param name="hour">预报时次(08、14、20)</param>
        /// <param name="beginDate">起始日期</param>
        /// <param name="endDate">结束日期</param>
        /// <param name="stationNum">站点</param>
        /// <returns>国家局预报检验数据</returns>
        public DataTable GetUserCMAForecastObserveTable(string hour, DateTime beginDate, DateTime endDate, string stationNum)
        {
            int num = Convert.ToInt32(hour) / 24;      //预报时间+N天
            // All five tables are inner-joined. gj is tied to yb only by date and hour and is
            // fixed to the CMA station number, so every requested station's forecast is compared
            // with that one national forecast. user_info adds the forecaster's id and real name.
            // Station names are returned without city stripping.
            string strSql = string.Format(
            @" select yb.forecast_date,info.station_num as forecast_station_num,info.station_name,yb.[forecast_hour],
                    sk.primary_pol as observe_primary_pol, yb.primary_pol as forecast_primary_pol,gj.primary_pol as cma_primary_pol,
                    sk.aqi as observe_aqi,yb.aqi as forecast_aqi,gj.aqi as cma_aqi ,
                    [o3_1h_max_value] as observe_o3,yb.[o3_value] as forecast_o3,gj.[o3_value] as cma_o3,
                    sk.aqi_level as observe_aqi_level,yb.aqi_class as forecast_aqi_level,gj.aqi_level as cma_aqi_level,
                    userinfo.[user_id],userinfo.[user_real_name]
                    from envi_observe_day_data sk,envi_forecast_user_edit_data yb,meto_envi_info info,envi_forecast_cma_day_data gj,user_info userinfo
                    where info.station_num = yb.station_num and  yb.user_id = userinfo.[user_id]
                    and yb.forecast_date = gj.forecast_date and yb.forecast_hour=gj.forecast_hour and info.station_num=sk.station_num
                    and DATEADD(dd,DATEDIFF(dd,0,yb.forecast_date),0) between '{0}' and '{1}' and  yb.[forecast_hour] = '{2}' 
                    and Datename(hour,yb.forecast_date) = 20 and sk.observe_date = DATEADD(dd,DATEDIFF(dd,0,yb.forecast_date),{4}) 
                    and info.station_num in ({3}) and gj.station_num='{5}'", beginDate, endDate, hour, ToSqlInList(stationNum), num,SysSetting.CMAStationNum);
            DataTable dt = _dbHelper.ExecuteSelectCommand(strSql);
            return dt;
        }

        /// <summary>
        /// 获取国家局预报检验数据(全省用户预报+国家局预报数据+气象台实况)
        /// </summary>
        /// <param name="hour">预报时次(08、14、20)</param>
        /// <param name="beginDate">起始日期</param>
        /// <param name="endDate">结束日期</param>
        /// <param name="stationNum">站点</param>
        /// <returns>国家局预报检验数据</returns>
        public DataTable GetUserCMAForecastObserveTableByForecaster(string hour, DateTime beginDate, DateTime endDate, string stationNum, string forecaster)
        {
            int num = Convert.ToInt32(hour) / 24;      //预报时间+N天
            // Same pairing as GetUserCMAForecastObserveTable, narrowed to one forecaster by
            // user_real_name. forecast_date is returned as yyyy-MM-dd text (style 23), and the
            // station filter applies to yb.station_num.
            string strSql = string.Format(
            @" select convert(varchar(10),yb.forecast_date,23) as forecast_date,yb.station_num as forecast_station_num,info.station_name,yb.[forecast_hour],
                    sk.primary_pol as observe_primary_pol, yb.primary_pol as forecast_primary_pol,gj.primary_pol as cma_primary_pol,
                    sk.aqi as observe_aqi,yb.aqi as forecast_aqi,gj.aqi as cma_aqi ,
                    [o3_1h_max_value] as   observe_o3,yb.[o3_value] as forecast_o3,gj.[o3_value] as cma_o3,
                    sk.aqi_level as observe_aqi_level,yb.aqi_class as forecast_aqi_level,gj.aqi_level as cma_aqi_level,
                    userinfo.[user_id],userinfo.[user_real_name]
                    from envi_observe_day_data sk,envi_forecast_user_edit_data yb,meto_envi_info info,envi_forecast_cma_day_data gj,user_info userinfo
                    where info.station_num = yb.station_num and  yb.user_id = userinfo.[user_id]
                    and yb.forecast_date = gj.forecast_date and yb.forecast_hour=gj.forecast_hour and info.station_num=sk.station_num
                    and DATEADD(dd,DATEDIFF(dd,0,yb.forecast_date),0) between '{0}' and '{1}' and  yb.[forecast_hour] = '{2}' 
                    and Datename(hour,yb.forecast_date) = 20 and sk.observe_date = DATEADD(dd,DATEDIFF(dd,0,yb.forecast_date),{4}) 
                    and yb.station_num in ({3})  and  userinfo.[user_real_name]='{5}' and gj.station_num='{6}'", beginDate, endDate, hour, ToSqlInList(stationNum), num, EscapeSqlValue(forecaster),SysSetting.CMAStationNum);
            DataTable dt = _dbHelper.ExecuteSelectCommand(strSql);
            return dt;
        }

        /// <summary>
        /// 获取站点名称
        /// </summary>
        public Dictionary<string, string> GetDicStationName(string[] arrStationNum)
        {
            // Each number is escaped and the numbers are joined with "','"; the format string adds
            // the outer quotes. For example, ["A","B"] becomes 'A','B'.
            string stationNum = string.Join("','", arrStationNum.Select(s => EscapeSqlValue(s)));

            string strSql = string.Format("select station_num,station_name from meto_envi_info where station_num in ('{0}')", stationNum);
            DataTable dt = _dbHelper.ExecuteSelectCommand(strSql);
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // Requested numbers that are not in meto_envi_info are simply absent from the
            // dictionary. If the query returns the same station_num twice, Dictionary.Add throws
            // ArgumentException.
            for (int j = 0; j < dt.Rows.Count; j++)
            {
                if (dt.Rows[j]["station_name"].ToString() != SysSetting.WebSiteCity)
                {
                    dt.Rows[j]["station_name"] = dt.Rows[j]["station_name"].ToString().Replace(SysSetting.WebSiteCity, "");
                }
                dic.Add(dt.Rows[j]["station_num"].ToString(), dt.Rows[j]["station_name"].ToString());
            }
            return dic;
        }

        #region 空气质量预报检验（集体评分）

        /// <summary>
        /// 集体评分表
        /// </summary>
        public DataTable GetJiTi(DateTime beginDate, DateTime endDate, string hour, string shici, ref DataTable dtJiTi)
        {
            // Averages each station's daily check scores over the date range for one
            // forecast_hour. The Chinese aliases become the display headers. Rows are ordered by
            // where each county appears in SurfAwsService.order_cnty; a county not in that list
            // gets charindex 0 and sorts first.
            string strSql = @"select s.station_name as 站点,avg(forecast_s1) as '传输时效评分（S1）',avg(forecast_f1) as '首要污染物正确性评分（f1）',
avg(forecast_f2) as 'AQI预报级别正确性评分（f2）',avg(forecast_f3) as '首要污染物预报技巧评分（f3）',
avg(forecast_f4) as 'AQI预报技巧评分（f4）',avg(forecast_f5) as 'AQI预报数值误差评分（f5）',avg(forecast_s2) as '小计（S2）' ,
  avg(forecast_r) as '逐日预报质量评分（R）' from envi_forecast_check_day_data d,meto_envi_info s
  where d.station_num=s.station_num and forecast_date >='{0}' and forecast_date<='{1}' and forecast_hour={2} 
  group by d.station_num,s.station_name,s.cnty order by charindex(s.cnty,'{3}',0) asc";

            // hour is converted to an integer because forecast_hour is compared without quotes
            // here. shici takes no part in this query.
            strSql = string.Format(strSql, beginDate.ToString("yyyy-MM-dd"), endDate.ToString("yyyy-MM-dd"), Convert.ToInt32(hour), SurfAwsService.order_cnty);
            // The raw, unformatted result also goes back to the caller through the ref parameter;
            // the return value is the formatted copy.
            dtJiTi = _dbHelper.ExecuteSelectCommand(strSql);
            DataTable dt = new DataTable();
            if (dtJiTi != null)
            {
                // The three overall figures average every station's rows for the same range. f5
                // applies the 0.2/0.8 weighting to each row in SQL before averaging. -99 from
                // GetAvgInTable means no data.
                double f1 = 0;//首要污染物准确率
                double f2 = 0;//AQI等级准确率 
                double f5 = 0;//月考核综合评分
                f1 = GetAvgInTable(beginDate, endDate, hour, shici, "forecast_f1");
                f2 = GetAvgInTable(beginDate, endDate, hour, shici, "forecast_f2");
                f5 = GetAvgInTable(beginDate, endDate, hour, shici, "0.2*forecast_s1+0.8*forecast_s2");


                // Every column in the copy is a string, so formatted numbers and the text summary
                // rows below can share one table.
                foreach (DataColumn column in dtJiTi.Columns)
                {
                    dt.Columns.Add(column.ColumnName, typeof(string));
                }
                foreach (DataRow dataRow in dtJiTi.Rows)
                {
                    DataRow newRow = dt.NewRow();
                    foreach (DataColumn dataColumn in dtJiTi.Columns)
                    {
                        string strColumnName = dataColumn.ColumnName;
                        // The station column is text, so it only gets the city prefix stripped and
                        // is copied as-is.
                        if (strColumnName == "站点")
                        {
                            if (dataRow["站点"].ToString() != SysSetting.WebSiteCity)
                            {
                                dataRow[strColumnName] = dataRow[strColumnName].ToString().Replace(SysSetting.WebSiteCity, "");
                            }
                            newRow[strColumnName] = dataRow[strColumnName];
                            continue;
                        }
                        if (dataRow[strColumnName] == DBNull.Value) continue;
                        // Numbers are rounded to two decimals; for example, 87.456 becomes
                        // "87.46".
                        newRow[strColumnName] = Convert.ToDouble(dataRow[strColumnName]).ToString("0.00");
                    }
                    dt.Rows.Add(newRow);
                }
                // Each summary row passes two values by position, so they fill the first column
                // (the label) and the S1 column. The -99 sentinel prints as an empty cell. Both
                // accuracy rows append "%".
                dt.Rows.Add("月考核综合评分", f5 == -99 ? "" : f5.ToString("0.0"));
                dt.Rows.Add("首要污染物准确率", f1 == -99 ? "" : f1.ToString("0.00") + "%");
                dt.Rows.Add("AQI等级准确率", f2 == -99 ? "" : f2.ToString("0.00") + "%");

                // Threat-score rows for the heavy and severe pollution classes, computed from
                // forecaster-edited forecasts at virtual stations.
                dt.Rows.Add("AQI五级TS评分", GetAqiLevelTable("重度污染", beginDate, endDate, shici, hour));
                dt.Rows.Add("AQI六级TS评分", GetAqiLevelTable("严重污染", beginDate, endDate, shici, hour));
            }
            return dt;
        }

        /// <summary>
        /// 按预测员考核排名
        /// </summary>
        public DataTable GetGeRen(DateTime beginDate, DateTime endDate, string hour, string shici)
        {
            // The same score averages as GetJiTi, grouped by forecaster instead of station. The
            // charindex list fixes the order of the listed names; any other name gets position 0
            // and sorts first.
            string strSql = string.Format(@"select forecaster as 环境预报员,avg(forecast_s1) as '传输时效评分（S1）',avg(forecast_f1) as '首要污染物正确性评分（f1）',
avg(forecast_f2) as 'AQI预报级别正确性评分（f2）',avg(forecast_f3) as '首要污染物预报技巧评分（f3）',
avg(forecast_f4) as 'AQI预报技巧评分（f4）',avg(forecast_f5) as 'AQI预报数值误差评分（f5）', avg(forecast_s2) as '小计（S2）' ,
 avg(forecast_r) as '逐日预报质量评分（R）'  from envi_forecast_check_day_data
  where forecast_date >='{0}' and forecast_date<='{1}' and forecast_hour={2} 
  group by forecaster order by charIndex(forecaster,'预报员甲|预报员乙|预报员丙|预报员丁|预报员戊|预报员己',0) asc", beginDate.ToString("yyyy-MM-dd"), endDate.ToString("yyyy-MM-dd"), Convert.ToInt32(hour));
            DataTable dt = _dbHelper.ExecuteSelectCommand(strSql);
            DataTable dtCopy = new DataTable();
            // The summary figures are the same all-station averages used in GetJiTi; they do not
            // depend on forecaster.
            if (dt != null)
            {
                double f1 = 0;
                double f2 = 0;
                double f5 = 0;
                f1 = GetAvgInTable(beginDate, endDate, hour, shici, "forecast_f1");
                f2 = GetAvgInTable(beginDate, endDate, hour, shici, "forecast_f2");
                f5 = GetAvgInTable(beginDate, endDate, hour, shici, "0.2*forecast_s1+0.8*forecast_s2");
                // Builds a string-typed copy, as in GetJiTi, so that labels and percentages fit in
                // any column.
                foreach (DataColumn column in dt.Columns)
                {
                    dtCopy.Columns.Add(column.ColumnName, typeof(string));
                }
                foreach (DataRow dr in dt.Rows)
                {
                    DataRow drCopy = dtCopy.NewRow();
                    foreach (DataColumn dc in dt.Columns)
                    {
                        string strColumnName = dc.ColumnName;
                        // The forecaster name is copied without formatting; names are not stripped
                        // of the city prefix.
                        if (strColumnName == "环境预报员")
                        {
                            drCopy[strColumnName] = dr[strColumnName];
                            continue;
                        }
                        if (dr[strColumnName] == DBNull.Value) continue;
                        drCopy[strColumnName] = Convert.ToDouble(dr[strColumnName]).ToString("0.00");
                    }
                    dtCopy.Rows.Add(drCopy);
                }
                // The label lands in the forecaster column and the value in S1; -99 prints as
                // empty.
                dtCopy.Rows.Add("月考核综合评分", f5 == -99 ? "" : f5.ToString("0.0"));
                dtCopy.Rows.Add("首要污染物准确率", f1 == -99 ? "" : f1.ToString("0.00") + "%");
                dtCopy.Rows.Add("AQI等级准确率", f2 == -99 ? "" : f2.ToString("0.00") + "%");

                dtCopy.Rows.Add("AQI五级TS评分", GetAqiLevelTable("重度污染", beginDate, endDate, shici, hour));
                dtCopy.Rows.Add("AQI六级TS评分", GetAqiLevelTable("严重污染", beginDate, endDate, shici, hour));
            }
            return dtCopy;
        }

        /// <summary>
        /// 平均值
        /// </summary>
        public double GetAvgInTable(DateTime beginDate, DateTime endDate, string hour, string shici, string field)
        {
            // field is inserted as a SQL expression, so callers can pass a column name or a
            // formula such as "0.2*forecast_s1+0.8*forecast_s2". The average covers all stations.
            // shici is not used.
            string strSql = "select avg({3}) as value  from envi_forecast_check_day_data  where forecast_date >='{0}' and forecast_date<='{1}' and forecast_hour={2} ";
            strSql = string.Format(strSql, beginDate.ToString("yyyy-MM-dd"), endDate.ToString("yyyy-MM-dd"), Convert.ToInt32(hour), field);

            // If the scalar comes back as a null or empty string (AVG over no rows gives NULL),
            // iValue stays at the -99 sentinel that callers test for.
            string value = _dbHelper.ExecuteScalar(strSql);
            double iValue = -99;
            if (!string.IsNullOrEmpty(value))
            {
                iValue = Convert.ToDouble(value);
            }
            return iValue;
        }


        /// <summary>
        /// 空气质量
        /// </summary>
        public string GetAqiLevelTable(string level, DateTime beginDate, DateTime endDate, string shici, string hour)
        {
            string str = string.Empty;
            // Compares the forecaster-edited AQI class with the observed class at stations whose
            // info is '虚拟站'. {2} is shici as an integer, matched against the hour of
            // forecast_date. {3} is hour, matched against forecast_hour. {4} is hour/24, the day
            // offset. So shici acts as the issue hour and hour as the lead time; for example,
            // shici "20" with hour "48".
            string strSql = @"select observe_date,sk.aqi_class as observe_aqi_class,yb.aqi_class as forecast_aqi_class 
 from envi_observe_day_data sk,envi_forecast_user_edit_data yb,meto_envi_info info where info.station_num = yb.station_num and info.station_num=sk.station_num 
 and DATEADD(dd,DATEDIFF(dd,0,yb.forecast_date),0) between '{0}' and '{1}'  and  yb.[forecast_hour] = '{3}' 
 and Datename(hour,yb.forecast_date) = '{2}' and sk.observe_date = DATEADD(dd,DATEDIFF(dd,0,yb.forecast_date),{4}) and info.info='虚拟站'";
            strSql = string.Format(strSql, beginDate.ToString("yyyy-MM-dd"), endDate.ToString("yyyy-MM-dd"), Convert.ToInt32(shici), EscapeSqlValue(hour), Convert.ToInt32(hour) / 24);

            DataTable dt = _dbHelper.ExecuteSelectCommand(strSql);
            double iValue = 0;
            if (dt != null && dt.Rows.Count > 0)
            {
                AirForecastQualityCheck forecastQualityCheck = new AirForecastQualityCheck();
                int numTS,numMTS, numM;
                // numTS counts rows where both the forecast and the observation are in the level,
                // numMTS counts rows forecast in the level, and numM counts rows observed in it.
                // For example, 3 forecast, 4 observed and 2 both give numMTS=3, numM=4 and numTS=2
                // for GetScoreTS.
                numTS = dt.Select("forecast_aqi_class='" + level + "' and observe_aqi_class='" + level + "'").Length;
                numMTS = dt.Select("forecast_aqi_class='" + level + "'").Length;
                numM = dt.Select("observe_aqi_class='" + level + "'").Length;

                iValue = forecastQualityCheck.GetScoreTS(numM, numMTS, numTS);
                // The score is shown with two decimals and a "%" sign.
                str = iValue.ToString("0.00") + "%";
            }
            else
            {
                // "-" is returned when no matching forecast–observation rows exist, so the cell is
                // never left blank.
                str = "-";
            }
            return str;
        }
        #endregion



        #region 缺报站点(实况数据)

        /// <summary>
        /// 缺报站点(实况数据+滑动时)
        /// </summary>
        public string GetEnviLackStation(DateTime beginDate, DateTime endDate, string hour)
        {
            int iHour = 0;
            // The parsed hour moves both bounds forward; for example, "24" moves the checked
            // window one day later.
            DataConvert.ToInt32(hour, ref iHour);
            beginDate = beginDate.AddHours(iHour);
            endDate = endDate.AddHours(iHour);
            StringBuilder stb = new StringBuilder();
            // Only virtual stations are checked, ordered by their county's position in
            // SurfAwsService.order_cnty.
            string strSql = string.Format("select station_num,station_name from meto_envi_info where info='虚拟站' order by charindex(cnty,'{0}',0) asc ", SurfAwsService.order_cnty);
            DataTable stationDt = _dbHelper.ExecuteSelectCommand(strSql);

            for (int i = 0; i < stationDt.Rows.Count; i++)
            {
                if (stationDt.Rows[i]["station_name"].ToString() != SysSetting.WebSiteCity)
                {
                    stationDt.Rows[i]["station_name"] = stationDt.Rows[i]["station_name"].ToString().Replace(SysSetting.WebSiteCity, "");
                }
            }

            // Field<string> needs station_num to be string-typed in the result; the numbers are
            // then quoted into the IN list.
            string[] stationNum = stationDt.AsEnumerable().Select(n => n.Field<string>("station_num")).ToArray();
            strSql = "select station_num,observe_date from envi_observe_day_data where observe_date>='{0}' and observe_date<='{1}' and station_num in ('{2}')";
            // Both bounds are written as yyyy-MM-dd, so the shifted hour only matters when it
            // crosses a day.
            strSql = string.Format(strSql, beginDate.ToString("yyyy-MM-dd"), endDate.ToString("yyyy-MM-dd"), string.Join("','", stationNum));

            DataTable envidt = _dbHelper.ExecuteSelectCommand(strSql);

            for (int i = 0; i < stationDt.Rows.Count; i++)
            {
                DataRow[] drs = envidt.Select("station_num='" + stationDt.Rows[i]["station_num"] + "'");
                // A station is reported only when it has fewer rows than days in the inclusive
                // window; the 1st through the 3rd counts as 3. Each missing date is then found
                // with a day-by-day lookup.
                if (drs.Length < (endDate - beginDate).Days + 1)
                {
                    stb.Append(stationDt.Rows[i]["station_name"]);
                    DateTime currentDt = beginDate;
                    while (currentDt <= endDate)
                    {
                        // observe_date is compared as yyyy-MM-dd text inside the DataTable filter
                        // expression.
                        DataRow[] drs2 = envidt.Select("station_num='" + stationDt.Rows[i]["station_num"] + "' and observe_date='" + currentDt.ToString("yyyy-MM-dd") + "'");
                        if (drs2.Length == 0)
                        {
                            stb.Append(currentDt.ToString("yyyy-MM-dd") + "、");
                        }
                        currentDt = currentDt.AddDays(1);
                    }
                    // Removes the "、" left after the last missing date.
                    stb.Remove(stb.Length - 1, 1);
                    // Each station's notice ends with an HTML line break, so the returned string
                    // is meant to be rendered as markup.
                    stb.Append("缺失实况数据。<br/>");
                }
            }
            return stb.ToString();
        }
        #endregion
        #endregion
        #region 空气质量预报检验考核
        /// <summary>
        /// 折线图
        /// </summary>
        public DataTable GetForecastAQIForecasterChart(DateTime beginDate, DateTime endDate, string hour, string stationNum, string varName, string forecaster)
        {

            // Any exception is logged and the table is returned as it stands, possibly empty or
            // partly filled, instead of being rethrown.
            DataTable dt = new DataTable();
            try
            {
                string[] strArray = stationNum.Split(',');
                // Station names come back in county order and drive the row order of the result.
                string[] stationNames = GetStationName(strArray);

                // Returns one averaged value per station for one forecaster. varName serves both
                // as the averaged expression and as its column alias, which is why dr[varName]
                // below can read it.
                string strCommand = @"  select s.station_name as 站点,avg({4}) as {4} from envi_forecast_check_day_data d,meto_envi_info s where d.station_num=s.station_num and forecast_date >='{0}' and forecast_date<='{1}' and forecast_hour={2} and s.station_num in ('{3}') ";
                strCommand += " and forecaster='{5}' group by s.station_name,s.cnty order by charindex(s.cnty,'{6}',0) asc";
                strCommand = string.Format(strCommand, beginDate.ToString("yyyy-MM-dd"), endDate.ToString("yyyy-MM-dd"), Convert.ToInt32(hour), EscapeSqlValue(stationNum).Replace(",", "','"), varName, EscapeSqlValue(forecaster), SurfAwsService.order_cnty);
                DataTable forecastAQICheckTable = _dbHelper.ExecuteSelectCommand(strCommand);
                for (int j = 0; j < forecastAQICheckTable.Rows.Count; j++)
                {
                    if (forecastAQICheckTable.Rows[j]["站点"].ToString() != SysSetting.WebSiteCity)
                    {
                        forecastAQICheckTable.Rows[j]["站点"] = forecastAQICheckTable.Rows[j]["站点"].ToString().Replace(SysSetting.WebSiteCity, "");
                    }
                }
                // Clone copies only the schema. Rows are rebuilt in stationNames order so every
                // requested station appears, with a null value where it has no check data.
                dt = forecastAQICheckTable.Clone();
                for (int i = 0; i < stationNames.Length; i++)
                {
                    DataRow dr = dt.NewRow();
                    dr["站点"] = stationNames[i];
                    // Matching is by station name, which works because both sides had the city
                    // prefix stripped the same way.
                    DataRow[] drs = forecastAQICheckTable.Select(string.Format("站点='{0}'", stationNames[i]));
                    if (drs.Length > 0)
                    {
                        dr[varName] = drs[0][varName];
                    }
                    dt.Rows.Add(dr);
                }
            }
            catch (Exception ex)
            {
                LogFile.AddErrorLog(ex);
            }
            return dt;
        }


        /// <summary>
        /// 空气质量预报质量检验站点折线图
        /// </summary>
        /// <param name="beginDate">开始时间</param>
        /// <param name="endDate">结束时间</param>
        /// <param name="hour">时次</param>
        /// <param name="stationNum">站点</param>
        /// <param name="field">字段</param>
        public DataTable GetForecastAQICheckStationChart(DateTime beginDate, DateTime endDate, string hour, string stationNum, string field)
        {
            DataTable dt = new DataTable();
            try
            {
                // When the range is a single day, it is widened to cover that day and the 30 days
                // before it.
                if (beginDate == endDate)
                    beginDate = beginDate.AddDays(-30);
                // Returns one value per check row, with the date as yyyy-MM-dd text under the 日期
                // alias.
                string strCommand = @"  select convert(varchar(10),forecast_date,23) as 日期, {4} from envi_forecast_check_day_data where forecast_date >='{0}' and forecast_date<='{1}' and forecast_hour={2} and station_num in ('{3}')";
                strCommand = string.Format(strCommand, beginDate.ToString("yyyy-MM-dd"), endDate.ToString("yyyy-MM-dd"), Convert.ToInt32(hour), EscapeSqlValue(stationNum).Replace(",", "','"), field);
                DataTable forecastAQICheckTable = _dbHelper.ExecuteSelectCommand(strCommand);
                dt = forecastAQICheckTable.Clone();
                // Every day in the range gets a row, so days without data appear as null points.
                // When several stations match a day, only the first row's value is used.
                for (DateTime dtTime = beginDate; dtTime <= endDate; dtTime = dtTime.AddDays(1))
                {
                    DataRow dr = dt.NewRow();
                    dr["日期"] = dtTime.ToString("yyyy-MM-dd");
                    DataRow[] drs = forecastAQICheckTable.Select(string.Format("日期='{0}'", dtTime.ToString("yyyy-MM-dd")));
                    if (drs.Length > 0)
                    {
                        dr[field] = drs[0][field];
                    }
                    dt.Rows.Add(dr);
                }
            }
            catch (Exception ex)
            {
                LogFile.AddErrorLog(ex);
            }
            return dt;
        }

        /// <summary>
        /// 根据站点编号获取站名
        /// </summary>
        /// <param name="arrStationNum">站号</param>
        public string[] GetStationName(string[] arrStationNum)
        {
            // Quoted and joined the same way as in GetDicStationName.
            string stationNum = string.Join("','", arrStationNum.Select(s => EscapeSqlValue(s)));

            // Names come back ordered by county position, the same ordering the chart methods rely
            // on.
            string strSql = string.Format("select station_name from meto_envi_info where station_num in ('{0}') order by charindex(cnty,'{1}',0)", stationNum, SurfAwsService.order_cnty);
            DataTable dt = _dbHelper.ExecuteSelectCommand(strSql);
            string station = string.Empty;
            for (int j = 0; j < dt.Rows.Count; j++)
            {
                if (dt.Rows[j]["station_name"].ToString() != SysSetting.WebSiteCity)
                {
                    dt.Rows[j]["station_name"] = dt.Rows[j]["station_name"].ToString().Replace(SysSetting.WebSiteCity, "");
                }
                station = station + dt.Rows[j]["station_name"] + ",";
            }
            // With no rows, station is empty and Split returns one empty string, so callers get
            // [""] instead of an empty array.
            string[] stationNames = station.TrimEnd(',').Split(',');
            return stationNames;
        }


        /// <summary>
        /// 获取预报员信息
        /// </summary>
        public DataTable GetYuBaoYuanInfo()
        {
            // Lists users belonging to SysSetting.SystemName whose user_id is not null, ordered by
            // id.
            string strSql = string.Format("select user_id,user_real_name from user_info where user_id is not null and system='{0}' order by user_id", SysSetting.SystemName);
            DataTable dt = _dbHelper.ExecuteSelectCommand(strSql);
            return dt;
        }


        #endregion

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            // Doubles single quotes so the value stays inside a quoted SQL literal. null becomes
            // an empty string.
            return value == null ? string.Empty : value.Replace("'", "''");
        }

        /// <summary>
        /// 将逗号分隔的站号（可带单引号）转换为SQL的IN列表
        /// </summary>
        private static string ToSqlInList(string values)
        {
            // Trims spaces and any surrounding quotes from each item, then requotes it. For
            // example, "'A', B" becomes 'A','B'. Null or empty input gives '', which matches no
            // station.
            string[] items = (values ?? string.Empty).Split(',');
            return string.Join(",", items.Select(s => "'" + EscapeSqlValue(s.Trim().Trim('\'')) + "'"));
        }
    }

}
