/*
 * Returns per-station observation rows for the configured city from SQL Server, either as plain
 * values or with a display colour per row. The element string picks the tables to join: pollutant
 * names use the environmental tables, a few exact names use the parameter tables, and everything
 * else uses the automatic-station tables. hour_day supplies the table suffix. When a day request
 * covers only today, day values are aggregated from hourly rows, using ElementDayConvertHour for
 * the column and ElementDayMethod for the aggregate. Column and table names go through
 * QuoteIdentifier or QuoteColumns before being spliced into SQL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using ZHWYKJ.Database;
using WebSite.Model;
using ZHWYKJ.Tool;
using ZHWYKJ.Meteorological.Element;


namespace WebSite.DAL
{
    public class SurfAwsService
    {
        /// <summary>
        /// Queries sort by charindex(b.cnty, this list), so districts come out in list order. A
        /// cnty that is not in the list gets 0 and sorts before all listed ones.
        /// </summary>
        public static string order_cnty ="唐山市,路北区,路南区,丰南区,丰润区,古冶区,开平区,曹妃甸区,乐亭县,滦县,滦南县,迁安市,迁西县,玉田县,遵化市,芦台经济技术开发区,高新技术产业开发区,海港经济开发区,汉沽管理区,旅游岛";
        /// <summary>
        /// SQL fragment placed inside the virtual-station filter, so that this one station number
        /// is kept even when its info is '虚拟站'.
        /// </summary>
        static string station_num_sql = " b.station_num='0315001' ";
        /// <summary>
        /// 根据天气要素查询站点数据
        /// </summary>
        /// <param name="beginDate"></param>
        /// <param name="endDate"></param>
        /// <param name="element"></param>
        /// <param name="stationType"></param>
        /// <returns></returns>
        public DataTable GetSurfEnviData(DateTime beginDate, DateTime endDate, string city, string element, string stationType, string hour_day)
        {
            DBHelperSqlServer dbHelper = new DBHelperSqlServer(SysSetting.DbConnectionString, true);
            string sqlTableName = string.Empty;
            bool isEnvi = false;
            string sqlFileds = string.Empty;
            string sqlGroup = string.Empty;
            // Becomes the table-name suffix, so "hour" selects tables such as surf_aws_hour_data
            // and any other hour_day value is used as the suffix as it stands.
            string surfDataTableName=hour_day;

            // A day request whose whole range is today is answered from the hourly table with a
            // GROUP BY instead of reading the day table.
            if (hour_day == "day" &&
                beginDate.Date == DateTime.Now.Date &&
                endDate.Date == DateTime.Now.Date)
            {
                surfDataTableName = "hour";
                // For each element, e.g. "tem_avg", the aggregate is ElementDayMethod ("avg") and
                // the hourly column is ElementDayConvertHour ("tem"), giving ",avg([tem]) as
                // [tem_avg]".
                foreach (string e in element.Split(','))
                {
                    string dayMethod = ElementDayMethod(e);
                    // Elements containing "o3" or "pre" get no column here. They are filled after
                    // the main query by their own queries, merged in by station_num.
                    if (!e.ToLower().Contains("o3") && !e.ToLower().Contains("pre"))
                    {
                        sqlFileds = sqlFileds + "," + dayMethod + "(" + QuoteColumns(ElementDayConvertHour(e)) + ") as " + QuoteColumns(e) ;
                    }
                    
                }
                // Every b column selected without an aggregate must appear here, which gives one
                // row per station.
                sqlGroup = " group by b.station_num,b.station_name,b.lon,b.lat,b.station_type,b.cnty";
            }
            else if (hour_day == "day")
            {
                // The day table already holds day values, so each listed column is taken as it is,
                // e.g. "a,b" gives ",[a] as [a],[b] as [b]".
                foreach (string e in element.Split(','))
                {
                    sqlFileds = sqlFileds + "," + QuoteColumns(e) + " as " + QuoteColumns(e);
                }
            }
            else
            {
                // Hourly request: the whole comma list becomes a quoted column list, e.g.
                // "win_d_2mi_avg,win_s_2mi_avg" gives ",[win_d_2mi_avg],[win_s_2mi_avg]".
                sqlFileds = "," + QuoteColumns(element);
            }

            string envi_station = string.Empty;

            // Substring tests on the whole lower-cased element string, so a comma list is routed
            // to the environmental tables if any part matches.
            if (element.ToLower().Contains("pm25") || element.ToLower().Contains("pm10") || element.ToLower().Contains("so2") || element.ToLower().Contains("co") || element.ToLower().Contains("no2") || element.ToLower().Contains("o3") || element.ToLower().Contains("aqi") || element.ToLower().Contains("primary"))
            {
                // This string ends inside the join's ON clause, and the format at the SELECT
                // relies on that, because the date conditions are appended after it with "and".
                sqlTableName = " meto_envi_info b left join " + QuoteIdentifier("envi_observe_" + surfDataTableName + "_data") + " a on a.station_num=b.station_num";
                // Only the environmental info table supplies a real station_type. The other
                // branches select a fixed literal under the same column name.
                sqlFileds = "station_type" + sqlFileds;
                isEnvi = true;
                // Drops rows whose info is '虚拟站', except the station in station_num_sql.
                envi_station = " and (b.info<>'虚拟站' or " + station_num_sql + ")";
            }
            else if (element.ToLower() == "mlh" ||
                element.ToLower() == "vi" ||
                element.ToLower() == "stability_level" ||
                element.ToLower() == "swi"||
                element.ToLower() == "tcc")
            {
                sqlTableName = " meto_surf_aws_info b left join " + QuoteIdentifier("envi_observe_param_" + surfDataTableName + "_data") + " a on a.station_num=b.station_num";
                sqlFileds = "'国控站' as station_type" + sqlFileds;
            }
            else
            {
                sqlTableName = " meto_surf_aws_info b left join " + QuoteIdentifier("surf_aws_" + surfDataTableName + "_data") + " a on a.station_num=b.station_num ";
                sqlFileds = "'国控站' as station_type" + sqlFileds;
            }
            string cityName = SysSetting.WebSiteCity;
            // The date tests are joined to the ON clause, not the WHERE, so stations with no rows
            // in range still appear with null values. The city name from SysSetting.WebSiteCity is
            // spliced in as a literal, while the dates and the district are parameters.
            string sql = string.Format("select b.station_num,station_name,lon,lat,{0} from {1} and a.observe_date>=@observe_date_start and a.observe_date<=@observe_date_end where b.city='{3}' {2} ", sqlFileds, sqlTableName, envi_station, cityName);
            // The dates are sent as strings cut to the hour, so 14:37 becomes "… 14:00" and the
            // minutes are ignored.
            List<SqlParameter> paras = new List<SqlParameter>()
            {
                new SqlParameter("@observe_date_start",beginDate.ToString("yyyy-MM-dd HH:00")),
                new SqlParameter("@observe_date_end",endDate.ToString("yyyy-MM-dd HH:00"))
            };
            // An empty city means every district of the configured city.
            if (!string.IsNullOrEmpty(city))
            {
                sql = sql + " and b.cnty=@cnty ";
                paras.Add(new SqlParameter("@cnty", city));
            }
            // The station-type filter applies only to environmental tables and only for these two
            // values. Any other stationType returns every type.
            if (isEnvi && (stationType == "国控站" || stationType == "省控站"))
            {
                sql = sql + " and b.station_type=@station_type ";
                paras.Add(new SqlParameter("@station_type", stationType));
            }
            // GROUP BY has to follow all WHERE additions and precede ORDER BY, so it is appended
            // here, last.
            sql = sql+string.Format("{0} order by charindex(b.cnty,'{1}',0)",sqlGroup,order_cnty);
            DataTable dt = dbHelper.ExecuteSelectCommand(sql, paras.ToArray());
            dt = Utilities.CopyDt(dt);
            if (hour_day == "day" &&
                beginDate.Date == DateTime.Now.Date &&
                endDate.Date == DateTime.Now.Date)
            {
                DataTable o3dt = new DataTable();
                DataTable predt = new DataTable();
                // The merges below run only when the main query returned rows.
                if (dt.Rows.Count > 0)
                {
                    // A primary key on station_num makes DataTable.Merge match incoming rows to
                    // existing stations and add their new columns, instead of appending separate
                    // rows.
                    dt.PrimaryKey = new DataColumn[] { dt.Columns["station_num"] };
                    //今天
                    if (element.ToLower().Contains("o3_"))
                    {
                        // Today's O3 day value is the maximum hourly o3_8h_value after 08:00 today
                        // (exclusive) up to endDate's hour, returned under the name o3_1h_value.
                        sql = "select station_num,max(o3_8h_value) as o3_1h_value from envi_observe_hour_data where observe_date>@observe_date_start and observe_date<=@observe_date_end group by station_num";
                        paras = new List<SqlParameter>()
                        {
                            new SqlParameter("@observe_date_start",DateTime.Now.ToString("yyyy-MM-dd 08:00")),
                            new SqlParameter("@observe_date_end",endDate.ToString("yyyy-MM-dd HH:00"))
                        };
                        o3dt = dbHelper.ExecuteSelectCommand(sql, paras.ToArray());
                        o3dt.PrimaryKey = new DataColumn[] { o3dt.Columns["station_num"] };
                        dt.Merge(o3dt);
                        // The merged column is appended at the end, and this moves it to the
                        // second-to-last position.
                        dt.Columns["o3_1h_value"].SetOrdinal(dt.Columns.Count - 2);
                    }
                    else if (element.ToLower().Contains("pre"))
                    {
                        // Today's precipitation is the sum of hourly pre over (yesterday 20:00,
                        // endDate 20:00], so the hour ending at 20:00 counts and the one ending at
                        // yesterday 20:00 does not.
                        sql = "select station_num,sum(pre) as pre from surf_aws_hour_data where observe_date>@observe_date_start and observe_date<=@observe_date_end group by station_num";
                        paras = new List<SqlParameter>()
                        {
                            new SqlParameter("@observe_date_start",DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd 20:00")),
                            new SqlParameter("@observe_date_end",endDate.ToString("yyyy-MM-dd 20:00"))
                        };
                        predt = dbHelper.ExecuteSelectCommand(sql, paras.ToArray());
                        predt.PrimaryKey = new DataColumn[] { predt.Columns["station_num"] };
                        // The main query skipped "pre", so the merge adds the pre column to dt.
                        dt.Merge(predt);
                    }
                }
            }

            dt = Utilities.CopyDt(dt);
            return dt;
        }
        /// <summary>
        /// 根据天气要素查询站点数据查询站点数据 添加颜色
        /// </summary>
        /// <param name="beginDate"></param>
        /// <param name="endDate"></param>
        /// <param name="element"></param>
        /// <param name="stationType"></param>
        /// <returns></returns>
        public DataTable GetSurfEnviDataRgb(DateTime beginDate, DateTime endDate, string city, string element, string stationType, string hour_day)
        {
            DataTable result = new DataTable();
            // "小风" is handled by GetSurfEnviDataRgbSmallWind, which returns only stations with low
            // wind.
            if (element == "小风")
            {
                result = GetSurfEnviDataRgbSmallWind(beginDate, endDate, city, hour_day);
                return result;
            }
            DBHelperSqlServer dbHelper = new DBHelperSqlServer(SysSetting.DbConnectionString, true);
            string sql = string.Empty;
            string sqlTableName = string.Empty;
            string sqlFileds = string.Empty;
            string sqlGroup = string.Empty;
            bool isEnvi = false;
            string envi_station = string.Empty;

            string fildsEnvidScript = string.Empty;
                List<SqlParameter> paras = new List<SqlParameter>();  
                string surfDataTableName = hour_day;
                // Same today-only rule as GetSurfEnviData. Here, though, the O3 and precipitation
                // windows are set by moving beginDate and endDate, not by a separate merge.
                if (hour_day == "day" &&
                beginDate.Date == DateTime.Now.Date &&
                endDate.Date == DateTime.Now.Date)
                {
                    surfDataTableName = "hour";
                    sqlGroup = " group by b.station_num,b.station_name,b.lon,b.lat,b.cnty";
                    if (element.ToLower().Contains("o3_"))
                    {
                        // O3 day value for today counts from 08:00 today.
                        beginDate = DateTime.Now.Date.AddHours(8);
                    }
                    else if (element.ToLower().Contains("pre"))
                    {
                        // Date.AddHours(-4) is 20:00 yesterday, so precipitation covers yesterday
                        // 20:00 through today 20:00.
                        beginDate = DateTime.Now.Date.AddHours(-4);
                        endDate = DateTime.Now.Date.AddHours(20);
                    }
                    // The element is treated as a single name here, e.g. "tem_avg" gives
                    // avg([tem]) cast to decimal(7,1).
                    string dayMethod=ElementDayMethod(element);
                    if (!string.IsNullOrEmpty(dayMethod))
                    {
                        if (element.Contains("vis"))
                        {
                            // Visibility aggregates are divided by 1000 before the cast to one
                            // decimal place. Any value above 999999.9 makes the decimal(7,1) cast
                            // fail in SQL Server.
                            fildsEnvidScript = "convert(decimal(7,1),(" + dayMethod + "(" + QuoteColumns(ElementDayConvertHour(element)) + "))/1000) as " + QuoteColumns(element);
                        }
                        else
                        {
                            fildsEnvidScript = "convert(decimal(7,1),(" + dayMethod + "(" + QuoteColumns(ElementDayConvertHour(element)) + "))) as " + QuoteColumns(element);
                        }
                    }                    
                }
                else if (hour_day == "day")
                {
                    // Day-table values are read directly, and only visibility is scaled by 1/1000.
                    fildsEnvidScript =  QuoteColumns(element) + " as " + QuoteColumns(element);
                    if (element.Contains("vis"))
                        fildsEnvidScript = "convert(decimal(7,1)," + QuoteColumns(element) + "/1000) as " + QuoteColumns(element);
                }
                else
                {
                    fildsEnvidScript =  QuoteColumns(element);
                }
                
                string envi_station_type_num = string.Empty;
                string envi_station_where = string.Empty;
                // The test uses "co_", so an element only needs to contain that prefix to count as
                // carbon monoxide.
                if (element.ToLower().Contains("pm25") || element.ToLower().Contains("pm10") || element.ToLower().Contains("so2") || element.ToLower().Contains("co_") || element.ToLower().Contains("no2") || element.ToLower().Contains("o3") || element.ToLower().Contains("aqi") || element.ToLower().Contains("primary"))
                {
                    sqlTableName = " meto_envi_info b left join " + QuoteIdentifier("envi_observe_" + surfDataTableName + "_data") + " a on a.station_num=b.station_num";
                    envi_station_type_num = ",station_type";
                    if (!string.IsNullOrEmpty(sqlGroup))
                    {
                        // station_type is selected without an aggregate, so it must join the
                        // grouping columns when a grouped query is built.
                        sqlGroup = sqlGroup + ",station_type";
                    }
                    envi_station_where = " and (b.info<>'虚拟站' or " + station_num_sql + ")";
                    isEnvi = true;
                }
                else if (element.ToLower() == "mlh" ||
                 element.ToLower() == "vi" ||
                 element.ToLower() == "stability_level" ||
                 element.ToLower() == "swi"||
                 element.ToLower()=="tcc")
                {
                    sqlTableName = " meto_surf_aws_info b left join " + QuoteIdentifier("envi_observe_param_" + surfDataTableName + "_data") + " a on a.station_num=b.station_num";
                    envi_station_type_num = ",'国家站' as station_type";
                }
                else
                {
                    sqlTableName = " meto_surf_aws_info b left join " + QuoteIdentifier("surf_aws_" + surfDataTableName + "_data") + " a on a.station_num=b.station_num ";
                    envi_station_type_num = ",'国家站' as station_type";
                }
                string cityName = SysSetting.WebSiteCity;
                //根据地市线上环境添加判断
                sql = string.Format(@"select b.station_num,station_name,lon,lat,{0},'              ' rgb {2}  from {1} and a.observe_date>=@observe_date_start and a.observe_date<=@observe_date_end where b.city='{4}' {3}", fildsEnvidScript, sqlTableName, envi_station_type_num, envi_station_where, cityName);
                // Unlike GetSurfEnviData, the dates go in as DateTime values, so minutes are kept
                // and are not cut to the hour.
                paras.Add(new SqlParameter("@observe_date_start", beginDate));
                paras.Add(new SqlParameter("@observe_date_end", endDate));
                if (!string.IsNullOrEmpty(city))
                {
                    sql = sql + " and b.cnty=@cnty ";
                    paras.Add(new SqlParameter("@cnty", city));
                }
                sql = sql + sqlGroup;
                result = dbHelper.ExecuteSelectCommand(sql, paras.ToArray());
                result = Utilities.CopyDt(result);
                string[] elements = element.Split(',');
                // Wind requests arrive as pairs such as "win_d_10mi_avg,win_s_10mi_avg". The speed
                // name ("win_s_10mi_avg") replaces element, so the row lookups and the switch
                // below use one real column, and win_lv receives the converted wind level.
                if (element.ToLower().Contains("win_s"))
                {
                    result.Columns.Add("win_lv", typeof(int));
                    foreach (string e in elements)
                    {
                        if (e.ToLower().Contains("win_s"))
                        {
                            element = e;
                            break;
                        }
                    }
                }
                // Colour thresholds for the element. Any entry whose rgb is exactly "0,228,0" is
                // rewritten to "0,152,0" before use.
                DataTable dtRgb = Utilities.GetRgbTable(element);
                for (int i = 0; i < dtRgb.Rows.Count; i++)
                {
                    if (dtRgb.Rows[i]["rgb"].ToString().Trim() == "0,228,0")
                    {
                        dtRgb.Rows[i]["rgb"] = "0,152,0";
                    }
                }
                foreach (DataRow dr in result.Rows)
                {
                    // Stations that the left join left without a value keep the blank rgb.
                    if (dr[element] == null || dr[element] == DBNull.Value || string.IsNullOrEmpty(dr[element].ToString()))
                    {
                        continue;
                    }
                    string row_color = string.Empty;
                    // If the by-ref conversion leaves value untouched, 999 is what reaches the
                    // colour logic.
                    double value = 999;
                    DataConvert.ToDouble(dr[element], 3, ref value);
                    // Exact match on the single element name. The listed elements all get the
                    // fixed colour "#5782B5". Wind speeds also get it after their level is stored
                    // in win_lv. Every other element is coloured by Utilities.GetColor against the
                    // threshold table.
                    switch (element)
                    {
                        case "prs_avg":
                        case "prs_sea_avg":
                        case "tem_avg":
                        case "tem":
                        case "tcc":
                        case "rhu":
                        case "vi":
                        case "swi":
                        case "mlh":
                        case "rhu_avg":
                        case "pre_time_2020":
                        case "pre":
                        case "ssh":
                        case "vis_min":
                        case "primary_pol":
                            row_color = "#5782B5";
                            break;
                        case "win_s_2mi_avg":
                        case "win_s_10mi_avg":
                            value = Wind.ConvertWindSpeedToLevelValue(value);
                            dr["win_lv"] = value;
                            row_color = "#5782B5";
                            break;
                        default:
                            row_color = Utilities.GetColor(dtRgb, value);
                            break;
                    }
                    dr["rgb"] = row_color;
                }
            
            
            return result;
        }

        /// <summary>
        /// Returns only stations whose 10-minute mean wind speed is below 2, with a wind level and
        /// a colour for each one.
        /// </summary>
        public DataTable GetSurfEnviDataRgbSmallWind(DateTime beginDate, DateTime endDate, string city, string hour_day)
        {
            DBHelperSqlServer dbHelper = new DBHelperSqlServer(SysSetting.DbConnectionString, true);
            string sql = string.Empty;
            string sqlGroup = string.Empty;
            string fildsEnvidScript = string.Empty;
            List<SqlParameter> paras = new List<SqlParameter>();
            string surfDataTableName = hour_day;
            DataTable result = new DataTable();
            string where_win_s_10mi_avg = string.Empty;
            if (hour_day == "day" &&
                beginDate.Date == DateTime.Now.Date &&
                endDate.Date == DateTime.Now.Date)
            {
                surfDataTableName = "hour";
                // For today the filter runs on the averaged value after rounding to one decimal:
                // an average of 1.96 rounds to 2.0 and is dropped, while 1.94 becomes 1.9 and is
                // kept.
                sqlGroup = " group by b.station_num,b.station_name,b.lon,b.lat,b.cnty having convert(decimal(7,1),(avg(win_s_10mi_avg)))<2";
                fildsEnvidScript = "convert(decimal(7,1),(avg(win_s_10mi_avg))) as win_s_10mi_avg";
            }
            else if (hour_day == "day")
            {
                fildsEnvidScript = "win_s_10mi_avg as win_s_10mi_avg";
                // The speed filter is in the WHERE on the left-joined column, so stations with no
                // row in range (null speed) are dropped as well.
                where_win_s_10mi_avg = " and win_s_10mi_avg<2";
            }
            else
            {
                fildsEnvidScript = "win_s_10mi_avg";
                where_win_s_10mi_avg = " and win_s_10mi_avg<2";
            }

            // Here the date conditions are written into the ON clause directly.
            string sqlTableName = string.Format("meto_surf_aws_info b left join {0} a on a.station_num=b.station_num and a.observe_date>=@observe_date_start and a.observe_date<=@observe_date_end", QuoteIdentifier("surf_aws_" + surfDataTableName + "_data"));

            //根据地市线上环境添加判断
            string cityName = SysSetting.WebSiteCity;
            sql = string.Format(@"select b.station_num,station_name,lon,lat,{0},'              ' rgb,'国控站' as station_type  from {1} where b.city='{3}' {2}", fildsEnvidScript, sqlTableName, where_win_s_10mi_avg, cityName);
            paras.Add(new SqlParameter("@observe_date_start", beginDate));
            paras.Add(new SqlParameter("@observe_date_end", endDate));
            if (!string.IsNullOrEmpty(city))
            {
                sql = sql + " and b.cnty=@cnty ";
                paras.Add(new SqlParameter("@cnty", city));
            }
            sql = sql + string.Format("{0}  order by charindex(b.cnty,'{1}',0)", sqlGroup,order_cnty);
            result = dbHelper.ExecuteSelectCommand(sql, paras.ToArray());
            result = Utilities.CopyDt(result);
            // Added before the loop so each kept row can hold its wind level.
            result.Columns.Add("win_lv", typeof(int));
            DataTable dtRgb = Utilities.GetRgbTable("win_s_10mi_avg");
            foreach (DataRow dr in result.Rows)
            {
                if (dr["win_s_10mi_avg"] == null || dr["win_s_10mi_avg"] == DBNull.Value || string.IsNullOrEmpty(dr["win_s_10mi_avg"].ToString()))
                {
                    continue;
                }
                double value = 999;
                DataConvert.ToDouble(dr["win_s_10mi_avg"], 3, ref value);
                // Colours are looked up by wind level, not by raw speed, against the
                // win_s_10mi_avg threshold table.
                value = Wind.ConvertWindSpeedToLevelValue(value);
                dr["win_lv"] = value;
                string row_color = Utilities.GetColor(dtRgb, value);
                // A white colour result is replaced by grey "#a9a9a9".
                if (row_color.ToLower() == "#ffffff")
                {
                    row_color = "#a9a9a9";
                }
                dr["rgb"] = row_color;
            }

            return result;
        }

        /// <summary>
        /// Wraps a name in brackets and doubles any closing bracket, e.g. "a]b" becomes "[a]]b]".
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        private static string QuoteColumns(string columns)
        {
            // Splits on commas, trims each part and quotes it, e.g. " tem, rhu" becomes
            // "[tem],[rhu]". An empty string becomes "[]".
            return string.Join(",", columns.Split(',').Select(c => QuoteIdentifier(c.Trim())));
        }

        /// <summary>
        /// Maps an hourly column name to its day-table counterpart, e.g. "o3_1h_value" to
        /// "o3_8h_max_value" and "pre" to "pre_time_2020". A wind direction/speed pair maps to the
        /// speed name alone, and names that are not listed are returned unchanged.
        /// </summary>
        public static string ElementHourConvertDay(string element)
        {
            switch (element)
            {
                case "pm10_1h_value":
                    element = "pm10_24h_value";
                    break;
                case "pm25_1h_value":
                    element = "pm25_24h_value";
                    break;
                case "o3_1h_value":
                    element = "o3_8h_max_value";
                    break;
                case "so2_1h_value":
                    element = "so2_24h_value";
                    break;
                case "no2_1h_value":
                    element = "no2_24h_value";
                    break;
                case "co_1h_value":
                    element = "co_24h_value";
                    break;
                case "pm10_1h_aqi":
                    element = "pm10_24h_aqi";
                    break;
                case "pm25_1h_aqi":
                    element = "pm25_24h_aqi";
                    break;
                case "o3_1h_aqi":
                    element = "o3_8h_max_aqi";
                    break;
                case "so2_1h_aqi":
                    element = "so2_24h_aqi";
                    break;
                case "no2_1h_aqi":
                    element = "no2_24h_aqi";
                    break;
                case "co_1h_aqi":
                    element = "co_24h_aqi";
                    break;
                case "prs":
                    element = "prs_avg";
                    break;
                case "prs_sea":
                    element = "prs_sea_avg";
                    break;
                case "tem":
                    element = "tem_avg";
                    break;
                case "rhu":
                    element = "rhu_avg";
                    break;
                case "dpt":
                    element = "rhu_avg";
                    break;
                case "win_d_2mi_avg,win_s_2mi_avg":
                    element = "win_s_2mi_avg";
                    break;
                case "win_d_10mi_avg,win_s_10mi_avg":
                    element = "win_s_10mi_avg";
                    break;
                case "pre":
                    element = "pre_time_2020";
                    break;
                case "vis_min":
                    element = "vis_min";
                    break;
            }
            return element;
        }
        /// <summary>
        /// 将日值要素转换为小时值要素
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static string ElementDayConvertHour(string element)
        {
            // Reverse mapping used when building day values from hourly rows. Names that are not
            // listed, including ones that are already hourly, pass through unchanged.
            switch (element)
            {
                case "pm10_24h_value":
                    element = "pm10_1h_value";
                    break;
                case "pm25_24h_value":
                    element = "pm25_1h_value";
                    break;
                case "o3_8h_max_value":
                    element = "o3_1h_value";
                    break;
                case "so2_24h_value":
                    element = "so2_1h_value";
                    break;
                case "no2_24h_value":
                    element = "no2_1h_value";
                    break;
                case "co_24h_value":
                    element = "co_1h_value";
                    break;
                case "pm10_24h_aqi":
                    element = "pm10_1h_aqi";
                    break;
                case "pm25_24h_aqi":
                    element = "pm25_1h_aqi";
                    break;
                case "o3_8h_max_aqi":
                    element = "o3_1h_aqi";
                    break;
                case "so2_24h_aqi":
                    element = "so2_1h_aqi";
                    break;
                case "no2_24h_aqi":
                    element = "no2_1h_aqi";
                    break;
                case "co_24h_aqi":
                    element = "co_1h_aqi";
                    break;

                case "prs_avg":
                    element = "prs";
                    break;
                case "prs_sea_avg":
                    element = "prs_sea";
                    break;
                case "tem_avg":
                    element = "tem";
                    break;
                case "rhu_avg":
                    element = "rhu";
                    break;
                case "win_s_2mi_avg":
                    element = "win_s_2mi_avg";
                    break;
                case "win_s_10mi_avg":
                    element = "win_s_10mi_avg";
                    break;
                case "pre_time_2020":
                    element = "pre";
                    break;
                case "vis_min":
                    element = "vis_min";
                    break;
            }
            return element;
        }
        /// <summary>
        /// 统计方法
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static string ElementDayMethod(string element)
        {
            // Any name that is not listed gets "avg". The result is spliced into SQL as the
            // aggregate function name.
            string result = "avg";
            switch (element)
            {
                case "aqi":
                    result = "avg";
                    break;
                case "pm10_24h_value":
                    result = "avg";
                    break;
                case "pm25_24h_value":
                    result = "avg";
                    break;
                case "o3_8h_max_value":
                    result = "max";
                    break;
                case "so2_24h_value":
                    result = "avg";
                    break;
                case "no2_24h_value":
                    result = "avg";
                    break;
                case "co_24h_value":
                    result = "avg";
                    break;
                case "pm10_24h_aqi":
                    result = "avg";
                    break;
                case "pm25_24h_aqi":
                    result = "avg";
                    break;
                case "o3_8h_max_aqi":
                    result = "max";
                    break;
                case "so2_24h_aqi":
                    result = "avg";
                    break;
                case "no2_24h_aqi":
                    result = "avg";
                    break;
                case "co_24h_aqi":
                    result = "avg";
                    break;
                case "prs_avg":
                    result = "avg";
                    break;
                case "prs_sea_avg":
                    result = "avg";
                    break;
                case "tem_avg":
                    result = "avg";
                    break;
                case "rhu_avg":
                    result = "avg";
                    break;
                case "win_s_2mi_avg":
                    result = "avg";
                    break;
                case "win_s_10mi_avg":
                    result = "avg";
                    break;
                // The 20–20 precipitation total is a sum of hourly values, and the visibility
                // minimum is the smallest hourly value.
                case "pre_time_2020":
                    result = "sum";
                    break;
                case "vis_min":
                    result = "min";
                    break;
                    case "primary_pol":
                    result = "max";
                    break;
            }
            return result;
        }

        /// <summary>
        /// Returns the latest environmental hourly observation time, formatted as "yyyy-MM-dd
        /// HH:00".
        /// </summary>
        public string GetEnviHourDataTime()
        {
            DBHelperSqlServer dbHelper = new DBHelperSqlServer(SysSetting.DbConnectionString, true);
            // It searches the last 7 days first.
            string sql = "select top 1 observe_date from envi_observe_hour_data where observe_date>=@observe_date order by observe_date desc";
            string date = dbHelper.ExecuteScalar(sql,
new SqlParameter[] { 
                new SqlParameter("@observe_date", DateTime.Now.AddDays(-7).ToString("yyyy-MM-dd HH:00")) });
            // With nothing in the last 7 days, it widens the search to one year.
            if (string.IsNullOrEmpty(date))
            {
                sql = "select top 1 observe_date from envi_observe_hour_data where observe_date>=@observe_date order by observe_date desc";
                date = dbHelper.ExecuteScalar(sql,
    new SqlParameter[] { 
                new SqlParameter("@observe_date", DateTime.Now.AddYears(-1).ToString("yyyy-MM-dd HH:00")) });
            }
            // With no data in a year, it falls back to one hour before now.
            if (string.IsNullOrEmpty(date))
            {
                date = DateTime.Now.AddHours(-1).ToString("yyyy-MM-dd HH:00");
            }
            var obj = Convert.ToDateTime(date);
            date = obj.ToString("yyyy-MM-dd HH:00");

            return date;
        }
    }
}
