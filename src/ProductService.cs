/*
 * Builds, stores and sends out air-quality forecast products for a web site, using one SQL Server
 * helper held in an instance field. SaveForecastEdit takes a user's corrected forecast and model
 * output for the stations flagged in the database and merges them. It writes the result as a
 * product text file under the site folder, uploads that file by FTP, and then copies the
 * corrections from the temporary table into the permanent one. Three publish methods look up the
 * chosen targets by id and department and fetch the product file through GetFileInfo. They send it
 * by mail, mapped network share or FTP, and log each attempt through SetProductInfo. The static
 * helpers map model, element and city names to table names, folders, image paths and periods;
 * StandardJuageExists is the only one of them that touches the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using WebSite.Model;
using System.Web;
using System.IO;
using ZHWYKJ.Database;
using System.Diagnostics;
using ZHWYKJ.WebForm;
using ZHWYKJ.Tool;
using ZHWYKJ.Meteorological.HuanJing;

namespace WebSite.DAL
{
    /// <summary>
    /// All instance methods share the one _dbHelper below. The static helpers keep no state and can
    /// be called without an instance.
    /// </summary>
    public class ProductService
    {
        /// <summary>
        /// Built once for each ProductService from the configured connection string, and used by
        /// every instance query in the class. Static members cannot reach it, so
        /// StandardJuageExists builds its own helper.
        /// </summary>
        DBHelperSqlServer _dbHelper = new DBHelperSqlServer(SysSetting.DbConnectionString, true);

        /// <summary>
        /// 保存预报编辑结果
        /// </summary>
        public bool SaveForecastEdit(string userId, string queryDate, string type, DateTime forecastDate, ref string msg)
        {
            // In this custom format the digits and colons after the date are copied as literal
            // text. Any forecastDate, whatever its time of day, therefore becomes its date at
            // 20:00:00. This string keys the user's corrected rows, while queryDate keys the model
            // rows.
            string forecastDateStr = forecastDate.ToString("yyyy-MM-dd 20:00:00");
            string queryTable = string.Empty;
            // type picks the table that the model forecast is read from. Matching is
            // case-insensitive for the Latin names. An unknown type returns false with a message
            // before any query runs.
            switch (type.ToLower())
            {
                case "cuace": queryTable = "envi_forecast_bj_cuace_hour_data"; break;
                case "laf": queryTable = "envi_forecast_bj_laf_hour_data"; break;
                case "cma": queryTable = "envi_forecast_cma_hour_data"; break;
                case "wrf-chem": queryTable = "envi_forecast_wrfchem_hour_data"; break;
                case "camx": queryTable = "envi_forecast_camx_hour_data"; break;
                case "cmaq": queryTable = "envi_forecast_cmaq_hour_data"; break;
                // With 二次订正 the uncorrected hours are read from the permanent corrections table,
                // keyed only by date and not by user. This is the same table that the end of this
                // method rewrites for this user.
                case "二次订正": queryTable = "envi_forecast_user_edit_data"; break;
                default: msg = "暂无该模式";
                    return false;
            }
            // queryDate gets the same 20:00:00 suffix, so it has to arrive as a bare date string.
            // It may name a different day from forecastDate.
            queryDate += " 20:00:00";

            #region 查询 站点信息
            // These flagged stations decide which stations appear in the output file, whether or
            // not a model or corrected value exists for them.
            string sql1 = "select station_num,lon,lat,altitude from meto_surf_aws_info where is_forecast_edit=1";
            DataTable dt1 = _dbHelper.ExecuteSelectCommand(sql1);

            #endregion 查询 站点信息



            #region 查询 订正预报
            // Reads the user's working copy of corrections for this forecast date. The same temp
            // rows are copied into the permanent table at the end of the method.
            sql1 = "select station_num,forecast_hour,aqi,aqi_class,primary_pol,o3_value,pm25_value,pm10_value,so2_value,no2_value,co_value from envi_forecast_user_edit_data_temp where forecast_date=@forecast_date and user_id=@user_id";
            var ps1 = new System.Data.SqlClient.SqlParameter[] { 
                new System.Data.SqlClient.SqlParameter("@forecast_date",forecastDateStr),
                new System.Data.SqlClient.SqlParameter("@user_id",userId) 
            };
            DataTable dt2 = _dbHelper.ExecuteSelectCommand(sql1, ps1);
            // With no corrections at all the method stops here, so nothing is written, uploaded or
            // copied.
            if (dt2 == null || dt2.Rows.Count <= 0)
            {
                msg = "请对预报进行订正后再入库";
                return false;
            }
            DataView view = dt2.DefaultView;
            // ToTable with distinct set to true keeps one row for each forecast_hour value. The
            // check below therefore loops over the hours present rather than over every station
            // row.
            DataTable dt21 = view.ToTable(true, new string[] { "forecast_hour" });
            // Each of the 24, 48 and 72 hour leads needs at least one corrected row, compared as
            // text. For example, corrections for 24 and 48 only fail with the message naming 72.
            // The check is per hour, not per station, so a single station can still lack a
            // corrected value.
            string[] hours = new string[] { "24", "48", "72" };
            for (var hour1 = 0; hour1 < hours.Length; hour1++)
            {
                var find_hour = false;
                for (var i = 0; i < dt21.Rows.Count; i++)
                {
                    if (hours[hour1] == dt21.Rows[i]["forecast_hour"].ToString())
                    {
                        find_hour = true;
                        break;
                    }
                }

                if (!find_hour)
                {
                    msg = "请对" + hours[hour1] + "预报时次进行订正后再入库";
                    return false;
                }
            }

            #endregion 查询 订正预报

            // The sixteen lead hours written to the product: every 3 hours up to 24, then every 6
            // hours up to 72. The list includes the three corrected hours.
            string[] allHours = new string[] { "3", "6", "9", "12", "15", "18", "21", "24", "30", "36", "42", "48", "54", "60", "66", "72" };

            #region 查询 预报
            // lon, lat and altitude come back empty from this query; the output takes location
            // from the station table instead. The table name comes only from the switch above, and
            // the hour list only from the constant array.
            sql1 = string.Format("select station_num,'' as lon,'' as lat,'' as altitude,forecast_hour,aqi_class,primary_pol,aqi,o3_value,pm25_value,pm10_value,so2_value,no2_value,co_value " +
                                 "from {0}  where  forecast_date=@forecast_date and forecast_hour in ({1})", queryTable, string.Join(",", allHours));
            var ps2 = new System.Data.SqlClient.SqlParameter[] { 
                new System.Data.SqlClient.SqlParameter("@forecast_date",queryDate) 
            };
            // dt3 holds the model values for all stations and lead hours of the run named by
            // queryDate. It is filtered in memory by station and hour below.
            DataTable dt3 = _dbHelper.ExecuteSelectCommand(sql1, ps2);
            #endregion 查询 预报

            #region 预处理 AQI等级转出版等级

            // Names of the output columns handed to the file writer. All are untyped string
            // columns except ForecastHour, which is added below as int.
            string[] columns = new string[]{ "StationNum","Lon","Lat","Altitude","AQILevel","PrimaryPoll","AQI",
                "O3","PM25","PM10","SO2","NO2","CO"};

            DataTable dt4 = new DataTable();
            for (var i2 = 0; i2 < columns.Length; i2++)
            {
                dt4.Columns.Add(columns[i2]);
            }
            // ForecastHour is typed int, so the string assigned from allHours is converted; for
            // example "30" becomes 30.
            dt4.Columns.Add("ForecastHour", typeof(int));


            //合并预报+二次订正
            for (var hour1 = 0; hour1 < allHours.Length; hour1++)
            {
                // Rows are made hour by hour and, within each hour, station by station, giving 16
                // × station-count rows ordered by lead hour first. For example, 10 flagged
                // stations give 160 rows.
                for (var i = 0; i < dt1.Rows.Count; i++)
                {
                    var lat = dt1.Rows[i]["lat"].ToString();
                    var lon = dt1.Rows[i]["lon"].ToString();
                    var altitude = dt1.Rows[i]["altitude"].ToString();
                    var stationNum = dt1.Rows[i]["station_num"].ToString();
                    // Every station gets a row for every hour even when neither source has data.
                    // Such a row carries only station, location and hour, and its value columns
                    // stay null.
                    DataRow row = dt4.NewRow();
                    row["StationNum"] = stationNum;
                    row["Lat"] = lat;
                    row["Lon"] = lon;
                    row["Altitude"] = altitude;
                    row["ForecastHour"] = allHours[hour1];
                    // The filter compares forecast_hour as a number and station_num as quoted
                    // text. If the model has several matching rows, only the first is used.
                    DataRow[] rows2 = dt3.Select(string.Format("forecast_hour={0} and station_num='{1}'", allHours[hour1], stationNum));
                    // At 24, 48 and 72 the corrected row is the only source. Model values are
                    // never used as a fallback at these hours, so a station with no correction
                    // gets an empty row there.
                    if (hours.Contains(allHours[hour1]))
                    {
                        DataRow[] rows1 = dt2.Select(string.Format("forecast_hour={0} and station_num='{1}'", allHours[hour1], stationNum));
                        if (rows1.Length > 0)
                        {
                            int tempAqi = 0;
                            // This converts the model AQI into its class text and writes it back
                            // into the model row, where there is one. The output row takes its
                            // level from the corrected row, not from this value.
                            if (rows2.Length > 0)
                            {
                                DataConvert.ToInt32(rows2[0]["aqi"], ref tempAqi);
                                rows2[0]["aqi_class"] = ConvertToAQILevelClass(tempAqi);//把aqi值转换为aq等级描述的值
                            }
                            // GetLev turns the corrected class text into its digit; for example
                            // 轻度污染 becomes 3. A class already stored as a digit passes through
                            // unchanged.
                            row["AQILevel"] = GetLev(rows1[0]["aqi_class"].ToString());
                            row["PrimaryPoll"] = rows1[0]["primary_pol"].ToString();
                            row["AQI"] = rows1[0]["aqi"].ToString();
                            row["O3"] = rows1[0]["o3_value"].ToString();
                            row["PM25"] = rows1[0]["pm25_value"].ToString();
                            row["PM10"] = rows1[0]["pm10_value"].ToString();
                            row["SO2"] = rows1[0]["so2_value"].ToString();
                            row["NO2"] = rows1[0]["no2_value"].ToString();
                            row["CO"] = rows1[0]["co_value"].ToString();
                        }
                    }
                    else if (rows2.Length > 0)
                    {
                        int tempAqi = 0;
                        DataConvert.ToInt32(rows2[0]["aqi"], ref tempAqi);
                        rows2[0]["aqi_class"] = ConvertToAQILevelClass(tempAqi);//把aqi值转换为aq等级描述的值
                        row["AQILevel"] = GetLev(rows2[0]["aqi_class"].ToString());
                        row["PrimaryPoll"] = rows2[0]["primary_pol"].ToString();
                        row["AQI"] = rows2[0]["aqi"].ToString();
                        row["O3"] = rows2[0]["o3_value"].ToString();
                        row["PM25"] = rows2[0]["pm25_value"].ToString();
                        row["PM10"] = rows2[0]["pm10_value"].ToString();
                        row["SO2"] = rows2[0]["so2_value"].ToString();
                        row["NO2"] = rows2[0]["no2_value"].ToString();
                        row["CO"] = rows2[0]["co_value"].ToString();
                    }

                    dt4.Rows.Add(row);
                }
            }
            #endregion 预处理 AQI等级转出版等级

            #region 输出及发布

            //文件名 Z_SEVP_C_BEXN_20191012143000_P_MSP3_QH-MO_ENVAQFC_AIR_L88_QH_20191012_2000_00000-07200.TXT
            var fileName1 = "Z_SEVP_C_BEXN_" + forecastDate.ToString("yyyyMMddHHmmss") + "_P_MSP3_QH-MO_ENVAQFC_AIR_L88_QH_" + forecastDate.ToString("yyyyMMdd") + "2000_00000-07200.TXT";
            // Needs a live HTTP request, because the folder is resolved through
            // HttpContext.Current. The directory is created on first use.
            string folder = HttpContext.Current.Server.MapPath("~/hjqx_file/Products/");
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            string filePath = folder + fileName1;


            // The merged table is handed to the file writer. A false result stops the method
            // before the upload and before the database copy.
            var exit = CMAFile.WriteCMAFileVerion072(filePath, dt4);
            if (!exit)
            {
                msg = "产品文件生成失败";
                return false;
            }

            // The FTP setting is one semicolon-separated string read by position: address, port,
            // account, password and remote path. A value with fewer than five fields makes the
            // indexing throw.
            string ftpStr = SysSetting.CMAFtp;
            int ftpPort = 21;
            // ftpPort starts at 21 and is passed by ref, so DataConvert.ToInt32 can set it from
            // the second field.
            DataConvert.ToInt32(ftpStr.Split(';')[1], ref ftpPort);
            string ftpAddress = ftpStr.Split(';')[0];
            string ftpAccount = ftpStr.Split(';')[2];
            string ftpPassword = ftpStr.Split(';')[3];
            string ftpPath = ftpStr.Split(';')[4];
            FtpManager ftpManager = new FtpManager(ftpAddress, ftpPort, ftpPath, ftpAccount, ftpPassword);
            // The upload comes before the database step. When it fails, the permanent correction
            // table is left as it was, and the generated file stays in the products folder.
            exit = ftpManager.UploadFile(filePath);//上传ftp文件
            if (!exit)
            {
                msg = "产品文件上传ftp失败";
                return false;
            }
            #endregion 输出及发布

            #region 重新上报二次订正数据
            // Corrections are replaced, not merged: all permanent rows for this user and date are
            // deleted, then the whole temp set for the same key is copied in.
            sql1 = "delete from envi_forecast_user_edit_data where forecast_date=@forecast_date and user_id=@user_id";
            ps1 = new System.Data.SqlClient.SqlParameter[]{
                new System.Data.SqlClient.SqlParameter("@forecast_date",forecastDateStr),
                new System.Data.SqlClient.SqlParameter("@user_id",userId) 
            };
            exit = _dbHelper.ExecuteNonQuery(sql1, ps1);
            // A failed delete returns false without setting msg. By this point the file has
            // already been written and uploaded.
            if (!exit)
            {
                return false;
            }

            sql1 = "insert into envi_forecast_user_edit_data (station_num,forecast_date,forecast_hour,aqi,aqi_class,primary_pol,o3_value,pm25_value,pm10_value,so2_value,no2_value,co_value,user_id) " +
                "select station_num,forecast_date,forecast_hour,aqi,aqi_class,primary_pol,o3_value,pm25_value,pm10_value,so2_value,no2_value,co_value,user_id from envi_forecast_user_edit_data_temp where forecast_date=@forecast_date and user_id=@user_id";
            ps1 = new System.Data.SqlClient.SqlParameter[] { 
                new System.Data.SqlClient.SqlParameter("@forecast_date",forecastDateStr),
                new System.Data.SqlClient.SqlParameter("@user_id",userId) 
            };
            exit = _dbHelper.ExecuteNonQuery(sql1, ps1);
            #endregion 重新上报二次订正数据

            // The result is that of the insert, and msg is not set on this path.
            return exit;
        }
       
        /// <summary>
        /// 预报订正类型转表格名
        /// </summary>
        public static string DingZhengYuBaoTableName(string type, ref string forecastHour)
        {
            string forecastTableName = string.Empty;
            // Every call first sets forecastHour to "20", overwriting the caller's value; only cma
            // ("00") and rmaps ("12") change it. An unknown type returns an empty table name but
            // still sets "20".
            forecastHour = "20";//世界时
            switch (type.ToLower())
            {
                case "cuace": forecastTableName = "envi_forecast_bj_cuace_day_data"; break;
                case "cma": forecastTableName = "envi_forecast_cma_day_data"; forecastHour = "00"; break;
                case "rmaps": forecastTableName = "envi_forecast_rmapschem_day_data"; forecastHour = "12"; break;
                case "中期预报": forecastTableName = "envi_forecast_zhongqi_day_data"; break;
                case "二次订正": forecastTableName = "envi_forecast_user_edit_data"; break;
            }
            return forecastTableName;
        }

        /// <summary>
        /// 转换预报模式文件夹名
        /// </summary>
        public static string GetKQZLMoShiFolder(string moshi)
        {
            // Matching uses the upper-cased input, but an unmatched value is returned exactly as
            // passed. For example, "rmaps-chem" gives "rmaps", while "Camx" comes back as "Camx".
            switch (moshi.ToUpper())
            {
                case "CUACE": moshi = "cuace"; break;
                case "CMA": moshi = "cma"; break;
                case "RMAPS-CHEM": moshi = "rmaps"; break;
            }

            return moshi;
        }

        /// <summary>
        /// 获取空气质量预报图片
        /// </summary>
        /// <param name="element">预报要素如 AQI/PM2.5</param>
        /// <param name="time">预报开始时间 10月6日20时 2020-10-06 20:00:00</param>
        /// <param name="shici">转换为UTC后预报时次，也就是世界时</param>
        /// <returns>   /2020/2020100620/AQI/2020100620_006.png</returns>
        public static string GetForecastKQZLImageUrl(string element, DateTime time, int shici)
        {
            // shici is zero-padded to three digits, so 6 gives 006 and 72 gives 072. PadLeft never
            // truncates, so 1000 stays 1000. The hour of time appears both in the folder name and
            // in the file name.
            string imagePath = "/" + time.ToString("yyyy") + "/" +
                time.ToString("yyyyMMddHH") + "/" +
                element + "/" +
                time.ToString("yyyyMMddHH") + "_" + shici.ToString().PadLeft(3, '0') + ".png";

            return imagePath;
        }

        /// <summary>
        /// 获取环境成因预报图片
        /// </summary>
        /// <param name="element">预报要素如 混合层高度</param>
        /// <param name="time">预报开始时间 10月6日20时 2020-10-06 20:00:00</param>
        /// <param name="shici">转换为UTC后预报时次，也就是世界时</param>
        /// <returns>   /2020/2020100620/MLH_6hour/2020100620_006_mlh_6hour.png</returns>
        public static string GetForecastHJCSImageUrl(string element, DateTime time, int shici)
        {
            // An element not in the list leaves both parts empty. That gives a path with an empty
            // folder segment ("//") and no suffix before .png.
            string serverElement = string.Empty;
            string fileSuffix = string.Empty;
            switch (element)
            {
                case "逆温落区": serverElement = "InvT_6hur"; fileSuffix = "_InvT_6hur"; break;
                case "混合层高度(6h)": serverElement = "Mlh_6hur"; fileSuffix = "_Mlh_6hur"; break;
                case "混合层高度(24h)": serverElement = "Mlh_24hur"; fileSuffix = "_Mlh_day"; break;
                case "通风量(6h)": serverElement = "Wflux_6hur"; fileSuffix = "_Wflux_6hur"; break;
                case "通风量(24h)": serverElement = "Wflux_24hur"; fileSuffix = "_Wflux_day"; break;
                case "静稳指数(6h)": serverElement = "SWI_6hur"; fileSuffix = "_SWI_6hur"; break;
                case "静稳指数(24h)": serverElement = "Swi_24hur"; fileSuffix = "_SWI_day"; break;
                case "降水(6h)": serverElement = "Tp_6hur"; fileSuffix = "_Tp_6hur"; break;
                case "气温": serverElement = "Temp_6hur"; fileSuffix = "_Temp_6hur"; break;
                case "低云量": serverElement = "Lcc_6hur"; fileSuffix = "_Lcc_6hur"; break;
                case "总云量": serverElement = "Tcc_6hur"; fileSuffix = "_Tcc_6hur"; break;
                case "风场辐合": serverElement = "Conv_uv"; fileSuffix = "_Conv_uv_6hur"; break;
                // These two suffixes begin with h rather than an underscore, so for shici 12 the
                // file name ends in _012h_Grd_12hur.png.
                case "风矢和(12h地面)": serverElement = "SUV_Grd_12hur"; fileSuffix = "h_Grd_12hur"; break;
                case "风矢和(24h地面)": serverElement = "SUV_Grd_day"; fileSuffix = "h_Grd_day"; break;
                case "风矢和(12h近地面)": serverElement = "SUV_NGrd_12hur"; fileSuffix = "_NGrd_12hur"; break;
                case "风矢和(24h近地面)": serverElement = "SUV_NGrd_day"; fileSuffix = "_NGrd_day"; break;
                case "单点时序(UV风和湿度)": serverElement = "PntTime_UV_R"; fileSuffix = "_UV_R"; break;
                case "单点时序(UV风和温度)": serverElement = "PntTime_UV_T"; fileSuffix = "_UV_T"; break;
                case "单点时序(UV风和位温)": serverElement = "PntTime_UV_Theta"; fileSuffix = "_UV_Theta"; break;
                case "10mUV风分量和2m相对湿度": serverElement = "uv10m_2R"; fileSuffix = "_UV_R_6hur"; break;
                // Both cross-section entries reuse the inversion suffix. The fixed-longitude entry
                // also reuses the inversion folder, so it yields the same path as 逆温落区.
                case "垂直剖面图(固定纬度)": serverElement = "VCS_FixLon_6hur"; fileSuffix = "_InvT_6hur"; break;
                case "垂直剖面图(固定经度)": serverElement = "InvT_6hur"; fileSuffix = "_InvT_6hur"; break;
            }
            string imagePath = "/" + time.ToString("yyyy") + "/" + time.ToString("yyyyMMddHH") +
                "/" + serverElement + "/" +
                time.ToString("yyyyMMddHH") + "_" + shici.ToString().PadLeft(3, '0') + fileSuffix + ".png";

            return imagePath;
        }

        /// <summary>
        /// 获取环境成因预报时段  逆温落区 InvT_6hur
        /// </summary>
        public static int GetForecastHJCSShiduan(string element)
        {
            // Unlisted elements fall to the default of 6 hours. That includes the three
            // single-point series that the image method knows. Every explicit 6 case gives the
            // same value as the default.
            int hour = 6;

            switch (element)
            {
                case "逆温落区": hour = 6; break;
                case "混合层高度(6h)": hour = 6; break;
                case "混合层高度(24h)": hour = 24; break;
                case "通风量(6h)": hour = 6; break;
                case "通风量(24h)": hour = 24; break;
                case "静稳指数(6h)": hour = 6; break;
                case "静稳指数(24h)": hour = 24; break;
                case "降水(6h)": hour = 6; break;
                case "气温": hour = 6; break;
                case "低云量": hour = 6; break;
                case "总云量": hour = 6; break;
                case "风场辐合": hour = 6; break;
                case "风矢和(12h地面)": hour = 12; break;
                case "风矢和(24h地面)": hour = 24; break;
                case "风矢和(12h近地面)": hour = 12; break;
                case "风矢和(24h近地面)": hour = 24; break;
                case "10mUV风分量和2m相对湿度": hour = 6; break;
                case "垂直剖面图(固定纬度)": hour = 6; break;
                case "垂直剖面图(固定经度)": hour = 6; break;
            }
            return hour;
        }

        /// <summary>
        /// 预报以小时为单位的   预报模式 转自己库中表名
        /// </summary>
        /// <param name="moshi">中国气象局CMA|城市气象局CUACE|RMAPS-CHEM|集成预报|二次订正|北京单站预报</param>
        public static string GetKQZLMoShiTableHour(DateTime time, string moshi, ref int worldHour)
        {
            // worldHour is written only for some models; otherwise it keeps the caller's value, so
            // callers need to initialise it. cma sets -20 only for times on or after a fixed
            // cutoff date, rmaps-chem always sets -8, and 省局订正预报 always sets -20. An unknown model
            // returns an empty table name.
            string tableName = string.Empty;

            switch (moshi.ToLower())
            {
                case "cuace": tableName = "envi_forecast_bj_cuace_hour_data"; break;
                case "cma":
                    tableName = "envi_forecast_cma_hour_data";
                    // DateTime.Parse reads the literal on every call using the current culture. A
                    // time at exactly midnight of that day already counts as on or after it.
                    if (time >= DateTime.Parse("2021-12-30"))
                    {
                        worldHour = -20;
                    }
                    break;
                case "rmaps-chem":
                    tableName = "envi_forecast_rmapschem_hour_data";
                    worldHour = -8;
                    break;
                // Even in this hourly lookup, 中期预报 maps to a day table. 二次订正 and 主观订正 are two
                // names for one table.
                case "中期预报": tableName = "envi_forecast_zhongqi_day_data"; break;
                case "二次订正": tableName = "envi_forecast_user_edit_data"; break;
                case "主观订正": tableName = "envi_forecast_user_edit_data"; break;
                case "省局订正预报":
                    tableName = "envi_forecast_province_edit_data";
                    worldHour = -20;
                    break;
            }

            return tableName;
        }

        /// <summary>
        /// 预报以天为单位的   预报模式 转自己库中表名
        /// </summary>
        /// <param name="moshi">中国气象局CMA|城市气象局CUACE|RMAPS-CHEM|集成预报|二次订正|北京单站预报</param>
        public static string GetKQZLMoShiTableDay(DateTime time, string moshi, ref int worldHour)
        {
            // Same names and worldHour rules as the hourly version, pointing to the day tables for
            // cuace, cma and rmaps-chem.
            string tableName = string.Empty;

            switch (moshi.ToLower())
            {
                case "cuace": tableName = "envi_forecast_bj_cuace_day_data"; break;
                case "cma":
                    tableName = "envi_forecast_cma_day_data";
                    if (time >= DateTime.Parse("2021-12-30"))
                    {
                        worldHour = -20;
                    }
                    break;
                case "rmaps-chem":
                    tableName = "envi_forecast_rmapschem_day_data";
                    worldHour = -8;
                    break;
                case "中期预报": tableName = "envi_forecast_zhongqi_day_data"; break;
                case "二次订正": tableName = "envi_forecast_user_edit_data"; break;
                case "主观订正": tableName = "envi_forecast_user_edit_data"; break;
                case "省局订正预报":
                    tableName = "envi_forecast_province_edit_data";
                    worldHour = -20;
                    break;
            }
            return tableName;
        }

        /// <summary>
        /// 获取产品列表T_Product_List_Info  （产品制作，城市填报） 只有产品单位搜索，未使用字段
        /// </summary>
        /// <param name="type">产品类型</param>
        /// <param name="productUnit">产品单位</param>
        public DataTable GetProductList(string type, string beginDate, string endDate, string cityUnit)
        {
            // The site URL is placed into the SQL text as a quoted literal prefix for
            // show_file_path, so the pdf column comes back as a full link; the other filters are
            // parameters. The Chinese aliases become the column names of the returned table.
            string sql_str = string.Format(@"select product_name 产品名称, source_file_path 产品路径,'{0}'+show_file_path pdf路径,product_unit as 单位, publish_date 创建日期, make_person 制作人
                                        from product_list a,product_type b
                                        where a.product_type_id=b.type_id and b.type_name2=@type_name2 and product_unit=@product_unit", SysSetting.WebSiteUrl + "/");
            // A null type or unit is sent as an empty string, which matches only rows stored with
            // that empty value. cityUnit is the value the doc comment calls productUnit.
            var ps = new List<System.Data.SqlClient.SqlParameter> {
                new System.Data.SqlClient.SqlParameter("@type_name2", type ?? string.Empty),
                new System.Data.SqlClient.SqlParameter("@product_unit", cityUnit ?? string.Empty)
            };

            // Each date bound is added only when given, so with both empty every product of that
            // type and unit is listed. Bounds are inclusive and are compared on make_date, not on
            // the publish date shown in the result.
            if (!string.IsNullOrEmpty(beginDate))
            {
                sql_str += " and make_date>=@begin_date ";
                ps.Add(new System.Data.SqlClient.SqlParameter("@begin_date", beginDate));
            }
            if (!string.IsNullOrEmpty(endDate))
            {
                sql_str += " and make_date<=@end_date ";
                ps.Add(new System.Data.SqlClient.SqlParameter("@end_date", endDate));
            }

            sql_str += " order by make_date desc ";
            var dt1 = _dbHelper.ExecuteSelectCommand(sql_str, ps.ToArray());
            return Utilities.CopyDt(dt1);
        }

        /// <summary>
        /// 把AQI的值转换为AQILevelClass的值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ConvertToAQILevelClass(int value)
        {
            // Class names and their upper bounds line up by index, and the first bound not below
            // value wins, so bounds are inclusive. For example, 50 gives 优, 51 gives 良 and 120
            // gives 轻度污染. Values above 500 find no bound and return an empty string; zero and
            // negative values give 优.
            string[] AQILevelClass = new string[] { "优", "良", "轻度污染", "中度污染", "重度污染", "严重污染" };
            int[] AQILevelClassStandards = new int[] { 50, 100, 150, 200, 300, 500 };
            string result = string.Empty;
            for (var i = 0; i < AQILevelClassStandards.Length; i++)
            {
                if (AQILevelClassStandards[i] >= value)
                {
                    result = AQILevelClass[i];
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// 获取产品目录里的一些固定参数
        /// </summary>
        /// <param name="cityName"></param>
        /// <param name="path_city"></param>
        public static void GetProductCityInfo(string cityName, ref string path_city, ref string stationNum)
        {
            // An unlisted name leaves both ref values as the caller set them. A caller can detect
            // no match only by filling them in beforehand.
            switch (cityName)
            {
                case "唐山市气象局":
                    path_city = "tangshan";
                    stationNum = "0315001";
                    break;
                case "丰南区气象局":
                    path_city = "fengnan";
                    stationNum = "0315047";
                    break;
                case "丰润区气象局":
                    path_city = "fengrun";
                    stationNum = "0315048";
                    break;
                case "曹妃甸区气象局":
                    path_city = "caofeidian";
                    stationNum = "0315046";
                    break;
                case "乐亭县气象局":
                    path_city = "laoting";
                    stationNum = "0315021";
                    break;
                case "滦州气象局":
                    path_city = "luanzhou";
                    stationNum = "0315023";
                    break;
                case "滦南县气象局":
                    path_city = "luannan";
                    stationNum = "0315022";
                    break;
                case "迁安市气象局":
                    path_city = "qianan";
                    stationNum = "0315049";
                    break;
                case "迁西县气象局":
                    path_city = "qianxi";
                    stationNum = "0315024";
                    break;
                case "玉田县气象局":
                    path_city = "yutian";
                    stationNum = "0315025";
                    break;
                case "遵化市气象局":
                    path_city = "zunhua";
                    stationNum = "0315026";
                    break;
            }
        }

        //EDA-风、TCC-云量、vis-能见度、WEA12H-天气、rh-湿度、T-气温、TMAX-最高气温、TMIN-最低气温、TP1H-降水
        public static string GetElementDir(string element)
        {
            // Some names share one directory, for example 气温 and 温度 both give TMP, and 湿度 and 相对湿度
            // both give RH. An unlisted element returns an empty string.
            string result = "";
            switch (element)
            {
                case "降水": result = "TP1H"; break;
                case "最高温": result = "TMAX"; break;
                case "最低温": result = "TMIN"; break;
                case "气温": result = "TMP"; break;
                case "温度": result = "TMP"; break;
                case "湿度": result = "RH"; break;
                case "相对湿度": result = "RH"; break;
                case "能见度": result = "VIS"; break;
                case "云量": result = "TCC"; break;
                case "天气现象": result = "WEA12H"; break;
                case "风向风速": result = "EDA"; break;
            }

            return result;
        }

        #region 邮箱/磁盘映射/ftp 发布，只用于城市气象精细化预报24小时和48小时

        /// <summary>
        /// Turns the six class texts produced by ConvertToAQILevelClass into the digits 1 to 6. Any
        /// other text, including an empty string, is returned unchanged.
        /// </summary>
        private string GetLev(string Lev)
        {
            string result = "";
            switch (Lev)
            {
                case "优": result = "1"; break;
                case "良": result = "2"; break;
                case "轻度污染": result = "3"; break;
                case "中度污染": result = "4"; break;
                case "重度污染": result = "5"; break;
                case "严重污染": result = "6"; break;
                default: result = Lev; break;
            }
            return result;
        }

        /// <summary>
        /// 根据邮件地址发送数据
        /// </summary>    
        public bool ProuductEmailPublic(string userId, string department,
            string[] emailId, string productId, ref string msg)
        {
            // msg is set to the success text first and only overwritten on failure, so a caller
            // sees success when every step works.
            msg = "上传文件成功。";
            if (string.IsNullOrEmpty(department) || string.IsNullOrEmpty(userId) ||
                string.IsNullOrEmpty(productId) || emailId == null || emailId.Length <= 0)
            {
                msg = CodeResult.ERROR_PARAM_MISS[1];
                return false;
            }

            #region 数据准备
            //获取邮件列表
            string[] idNames = new string[emailId.Length];
            // Builds one placeholder per id (@email_id0, @email_id1 and so on) so the IN list
            // stays parameterised. The array has one extra slot at the end for @department. Two
            // ids give IN (@email_id0,@email_id1).
            var ps1 = new System.Data.SqlClient.SqlParameter[emailId.Length + 1];
            for (int k = 0; k < emailId.Length; k++)
            {
                idNames[k] = "@email_id" + k;
                // A null id is sent as DBNull, which an IN comparison never matches, so it simply
                // selects nothing.
                ps1[k] = new System.Data.SqlClient.SqlParameter(idNames[k], (object)emailId[k] ?? DBNull.Value);
            }
            ps1[emailId.Length] = new System.Data.SqlClient.SqlParameter("@department", department);
            string sql = string.Format("select email_name,email_address from product_email where email_id in ({0}) and department=@department",
                string.Join(",", idNames));

            var dt1 = _dbHelper.ExecuteSelectCommand(sql, ps1);
            // Returns false when none of the given ids belong to this department.
            if (dt1 == null || dt1.Rows.Count <= 0)
            {
                msg = "请刷新后重新选择邮件！";
                return false;
            }

            //获取文件地址
            var dt2 = GetFileInfo(productId);

            if (dt2 == null || dt2.Rows.Count <= 0)
            {
                // The send log records the missing file before returning. All three publish
                // methods use these same state and description texts here.
                SetProductInfo(productId, userId, "文件不存在", "邮件发送");
                msg = "文件不存在！";
                return false;
            }
            string sourceFile = dt2.Rows[0]["source_file_path"].ToString();
            string subject = dt2.Rows[0]["product_name"].ToString();
            // source_file_path is used as stored. A relative path is resolved against the process
            // working directory.
            if (!File.Exists(sourceFile))
            {
                SetProductInfo(productId, userId, "文件不存在", "邮件发送");
                msg = "文件不存在！";
                return false;
            }

            //获取发件人地址
            sql = "select email_address,email_password from product_email_send where department=@department1";
            ps1 = new System.Data.SqlClient.SqlParameter[] { 
                new System.Data.SqlClient.SqlParameter("@department1",department) 
            };
            var dt3 = _dbHelper.ExecuteSelectCommand(sql, ps1);
            if (dt3 == null || dt3.Rows.Count <= 0)
            {
                SetProductInfo(productId, userId, "发送失败", "未设置发件邮箱地址");
                msg = "未设置发件邮箱地址！";
                return false;
            }

            // Only the first row is used if a department has several sender entries.
            string fromAddress = dt3.Rows[0]["email_address"].ToString();
            string fromAddressPwd = dt3.Rows[0]["email_password"].ToString();

            #endregion 数据准备

            #region 数据发送处理

            int failCount = 0;
            // Each recipient is tried on its own: a failure is logged and counted, and later
            // recipients are still sent. Any single failure makes the method return false with msg
            // 发送失败！, even if other sends succeeded.
            for (int i = 0; i < dt1.Rows.Count; i++)
            {
                string name = dt1.Rows[i]["email_name"].ToString();
                string address = dt1.Rows[i]["email_address"].ToString();


                //发送邮件需要发送者邮箱的地址账号和授权码(授权码不是邮箱密码，需要获取),服务客户端SMTP 邮箱服务器地址，使能SSL
                bool exit = SendEmail.SendEmailTo(address, fromAddress, fromAddressPwd, subject, subject, null, new string[] { sourceFile });
                if (!exit)
                {
                    SetProductInfo(productId, userId, "发送失败", "邮件:" + name + " 地址:" + address);
                    msg = "发送失败！";
                    failCount++;
                    continue;
                }
                else
                {
                    exit = SetProductInfo(productId, userId, "发送成功", "邮件:" + name + " 地址:" + address);
                }
            }
            return failCount == 0;

            #endregion 数据发送处理
        }

        /// <summary>
        /// 电脑磁盘映射后，拷文件
        /// </summary>    
        public bool ProuductDiskPublic(string userId, string department,
            string[] diskId, string productId, ref string msg)
        {
            msg = "上传文件成功。";
            if (string.IsNullOrEmpty(department) || string.IsNullOrEmpty(userId) ||
                string.IsNullOrEmpty(productId) || diskId == null || diskId.Length <= 0)
            {
                msg = CodeResult.ERROR_PARAM_MISS[1];
                return false;
            }

            #region 数据准备

            //获取磁盘映射
            string[] idNames = new string[diskId.Length];
            // Same placeholder scheme as the mail method, with @disk_id0, @disk_id1 and so on, and
            // @department in the last slot.
            var ps1 = new System.Data.SqlClient.SqlParameter[diskId.Length + 1];
            for (int k = 0; k < diskId.Length; k++)
            {
                idNames[k] = "@disk_id" + k;
                ps1[k] = new System.Data.SqlClient.SqlParameter(idNames[k], (object)diskId[k] ?? DBNull.Value);
            }
            ps1[diskId.Length] = new System.Data.SqlClient.SqlParameter("@department", department);
            string sql = string.Format("select disk_name,user_name,user_password,disk_address from product_disk where disk_id in ({0}) and department=@department",
                string.Join(",", idNames));

            var dt1 = _dbHelper.ExecuteSelectCommand(sql, ps1);
            if (dt1 == null || dt1.Rows.Count <= 0)
            {
                msg = "请刷新后重新选择磁盘映射！";
                return false;
            }

            //获取文件地址
            var dt2 = GetFileInfo(productId);

            if (dt2 == null || dt2.Rows.Count <= 0)
            {
                SetProductInfo(productId, userId, "文件不存在", "邮件发送");
                msg = "文件不存在！";
                return false;
            }
            string sourceFile = dt2.Rows[0]["source_file_path"].ToString();
            if (!File.Exists(sourceFile))
            {
                SetProductInfo(productId, userId, "文件不存在", "邮件发送");
                msg = "文件不存在！";
                return false;
            }

            #endregion 数据准备

            #region 数据处理

            // Letters are searched from the end of this array backwards, so J is tried first, then
            // I, H and down through A and Z to K. The first letter whose root directory does not
            // exist is taken as free.
            string[] driverletter = new string[]{ "K","L","M","N","O","P","Q","R","S","T", "U",
                "V","W","X","Y","Z","A","B","C","D", "E","F","G","H","I","J" };
            string nouse_driverletter = string.Empty;

            for (int i = 0; i < dt1.Rows.Count; i++)
            {
                string name = dt1.Rows[i]["disk_name"].ToString();

                string disk_address = dt1.Rows[i]["disk_address"].ToString();
                string username = dt1.Rows[i]["user_name"].ToString();
                string password = dt1.Rows[i]["user_password"].ToString();

                #region 查询没有用的磁盘驱动器
                // The scan runs again for each target. If every letter exists, nouse_driverletter
                // keeps the previous pass's value, or stays empty on the first pass.
                for (var j = driverletter.Length - 1; j >= 0; j--)//这种方法和FTP的本质不一样
                {
                    if (!Directory.Exists(driverletter[j] + ":\\"))
                    {
                        nouse_driverletter = driverletter[j];
                        break;
                    }
                }
                #endregion 查询没有用的磁盘驱动器

                // Builds net.exe arguments of the form use J: "\\host\share" "pw" /USER:"name".
                // Forward slashes in the stored address become backslashes, and each value is
                // quoted by QuoteArgument.
                string cmd3 = "use " + nouse_driverletter + ": " + QuoteArgument(disk_address.Replace("/", "\\")) + " " +
                    QuoteArgument(password) + " /USER:" + QuoteArgument(username);
                // The result of net use is not checked; a failed mapping shows up only if the copy
                // below throws.
                ExecuteCmdCode(cmd3);

                // The copy targets the share path itself, not the drive letter, and overwrites a
                // file of the same name. An exception here leaves the method after the finally
                // block, so true is returned only when every target was copied.
                try
                {
                    //拷贝文件
                    File.Copy(sourceFile, disk_address.Replace("/", "\\") + "\\" + Path.GetFileName(sourceFile), true);
                }
                finally
                {
                    // This removes the temporary mapping after each target, also when the copy
                    // fails, so each loop pass maps and releases one letter.
                    cmd3 = "use " + nouse_driverletter + ": /delete";
                    ExecuteCmdCode(cmd3);
                }

                // Success is logged only after a copy that did not throw.
                SetProductInfo(productId, userId, "发送成功", "磁盘映射:" + name + " 地址:" + disk_address);
            }

            #endregion 数据处理

            return true;
        }

        /// <summary>
        /// 通过Ftp发布数据
        /// </summary>
        public bool ProuductFtpPublic(string userId, string department,
            string[] ftpId, string productId, ref string msg)
        {
            msg = "上传文件成功。";
            if (string.IsNullOrEmpty(department) || string.IsNullOrEmpty(userId) ||
                string.IsNullOrEmpty(productId) || ftpId == null || ftpId.Length <= 0)
            {
                msg = CodeResult.ERROR_PARAM_MISS[1];
                return false;
            }

            #region 数据准备
            //获取ftp
            string[] idNames = new string[ftpId.Length];
            // Same placeholder scheme again, with @ftp_id0, @ftp_id1 and so on. Each FTP row
            // carries its own port and login, read for each target below.
            var ps1 = new System.Data.SqlClient.SqlParameter[ftpId.Length + 1];
            for (int k = 0; k < ftpId.Length; k++)
            {
                idNames[k] = "@ftp_id" + k;
                ps1[k] = new System.Data.SqlClient.SqlParameter(idNames[k], (object)ftpId[k] ?? DBNull.Value);
            }
            ps1[ftpId.Length] = new System.Data.SqlClient.SqlParameter("@department", department);
            string sql = string.Format("select ftp_name,ftp_address,ftp_path,ftp_port,user_name,user_password from product_ftp where ftp_id in ({0}) and department=@department",
                string.Join(",", idNames));

            var dt1 = _dbHelper.ExecuteSelectCommand(sql, ps1);
            if (dt1 == null || dt1.Rows.Count <= 0)
            {
                msg = "请刷新后重新选择ftp！";
                return false;
            }

            //获取文件地址
            var dt2 = GetFileInfo(productId);

            if (dt2 == null || dt2.Rows.Count <= 0)
            {
                SetProductInfo(productId, userId, "文件不存在", "邮件发送");
                msg = "文件不存在！";
                return false;
            }
            string sourceFile = dt2.Rows[0]["source_file_path"].ToString();
            if (!File.Exists(sourceFile))
            {
                SetProductInfo(productId, userId, "文件不存在", "邮件发送");
                msg = "文件不存在！";
                return false;
            }

            #endregion 数据准备

            #region 数据处理

            int failCount = 0;
            for (int i = 0; i < dt1.Rows.Count; i++)
            {
                string name = dt1.Rows[i]["ftp_name"].ToString();
                string ftp = dt1.Rows[i]["ftp_address"].ToString();
                string path = dt1.Rows[i]["ftp_path"].ToString();
                string u = dt1.Rows[i]["user_name"].ToString();
                string pw = dt1.Rows[i]["user_password"].ToString();
                // Convert.ToInt32 throws on a null port column (DBNull) or on non-numeric text.
                // That ends the whole method instead of counting a failure.
                int port = Convert.ToInt32(dt1.Rows[i]["ftp_port"]);

                // A new FtpManager is made for each target, using that row's address, port, remote
                // path and login.
                FtpManager ftpOperater = new FtpManager(ftp, port, path, u, pw);

                bool exit = ftpOperater.UploadFile(sourceFile);
                // Failures are logged with the remote path, counted and skipped. The method
                // returns false if any target failed, with msg 上传失败.
                if (!exit)
                {
                    msg = "上传失败";
                    SetProductInfo(productId, userId, "ftp上传失败", "ftp:" + name + " 地址:" + path);
                    failCount++;
                    continue;
                }
                else
                {
                    exit = SetProductInfo(productId, userId, "文件上传FTP成功", "ftp:" + name + " 地址:" + path);
                }
            }

            return failCount == 0;

            #endregion 数据处理
        }

        /// <summary>
        /// 根据邮件内容编辑记录         
        /// </summary>
        private bool SetProductInfo(string productId, string userId, string state, string description)
        {
            // Writes one log row for each attempt, timestamped by the database clock through
            // GetDate(). description goes into the name column, and state holds the outcome text.
            string sql = "insert into product_send_record (product_id,name,state,user_id,time_write) values(@product_id,@name,@state,@user_id,GetDate())";
            var ps = new System.Data.SqlClient.SqlParameter[] { 
                new System.Data.SqlClient.SqlParameter("@product_id",productId),
                new System.Data.SqlClient.SqlParameter("@name",description),
                new System.Data.SqlClient.SqlParameter("@state",state),
                new System.Data.SqlClient.SqlParameter("@user_id",userId) 
            };
            bool exit = _dbHelper.ExecuteNonQuery(sql, ps);
            return exit;
        }

        /// <summary>
        /// 获取文件绝对地址
        /// </summary>
        private void GetFilePath(string productId, ref string productName, ref string docFile, ref string pdfFile)
        {
            // With no matching row, none of the ref values change. Otherwise docFile is
            // source_file_path as stored and pdfFile is built below. productName is set only when
            // that file exists, so an unchanged productName signals a missing file.
            string sql1 = "select record_id,product_name,source_file_path,show_file_path,make_person from product_list where record_id=@record_id";
            var ps = new System.Data.SqlClient.SqlParameter[] { 
                new System.Data.SqlClient.SqlParameter("@record_id",productId) 
            };
            var dt1 = _dbHelper.ExecuteSelectCommand(sql1, ps);
            if (dt1 == null || dt1.Rows.Count <= 0)
            {
                return;
            }

            // pdfFile is the site root on disk joined with the stored show_file_path. This needs a
            // live HTTP request.
            pdfFile = HttpContext.Current.Server.MapPath("~/") + dt1.Rows[0]["show_file_path"].ToString();
            docFile = dt1.Rows[0]["source_file_path"].ToString();
            if (!File.Exists(docFile))
            {
                return;
            }

            productName = dt1.Rows[0]["product_name"].ToString();
        }

        private DataTable GetFileInfo(string productId)
        {
            // The inner join with product_type means a product whose type id has no type row
            // returns nothing. The publish methods then report that product's file as missing.
            string sql = @"select l.record_id,l.product_name,l.source_file_path,l.show_file_path,l.make_person,t.type_name2,l.make_date from product_list l,product_type t where l.product_type_id=t.type_id and l.record_id=@record_id";
            var ps = new System.Data.SqlClient.SqlParameter[] { 
                new System.Data.SqlClient.SqlParameter("@record_id",productId) 
            };
            var dt = _dbHelper.ExecuteSelectCommand(sql, ps);
            return dt;
        }

        /// <summary>
        /// 保存产品到T_Product_List_Info表
        /// </summary>
        public bool SaveProductInfo(string type, string date, string savePath, string userId, string unit, string pdfPath, ref string productId)
        {
            // The product name is the saved file's name without folder or extension; for example,
            // a path ending in report.docx gives report.
            string productName = Path.GetFileNameWithoutExtension(savePath);
            // Products are keyed by make_date and unit: if any row exists for that pair it is
            // updated, otherwise a new one is inserted. ExecuteScalar returns text here, which is
            // compared with "0".
            string sql = "select count(1) from product_list where make_date=@make_date and product_unit=@product_unit";
            var ps = new System.Data.SqlClient.SqlParameter[] { 
                new System.Data.SqlClient.SqlParameter("@make_date",date),
                new System.Data.SqlClient.SqlParameter("@product_unit",unit) 
            };
            string count = _dbHelper.ExecuteScalar(sql, ps);
            if (count != "0")
            {
                // In the update branch the user's real name is looked up separately and written to
                // both make_person and publish_person. The type argument is not used, so the
                // product type stays as stored.
                sql = "select user_real_name from user_info where user_id=@user_id";
                var ps2 = new System.Data.SqlClient.SqlParameter[] { 
                    new System.Data.SqlClient.SqlParameter("@user_id",userId) 
                };
                string user = _dbHelper.ExecuteScalar(sql, ps2);

                // Every row with this make_date and unit is updated, so several such rows would
                // all get the same values.
                sql = "update product_list set product_name=@product_name, source_file_path=@source_file_path,show_file_path=@show_file_path, make_person=@make_person,publish_person=@make_person,publish_date=getdate() where make_date=@make_date and product_unit=@product_unit";
                ps = new System.Data.SqlClient.SqlParameter[] { 
                    new System.Data.SqlClient.SqlParameter("@product_unit",unit) ,
                    new System.Data.SqlClient.SqlParameter("@product_name",productName) ,
                    new System.Data.SqlClient.SqlParameter("@source_file_path",savePath) ,
                    new System.Data.SqlClient.SqlParameter("@show_file_path",pdfPath) ,
                    new System.Data.SqlClient.SqlParameter("@make_date",date),
                    new System.Data.SqlClient.SqlParameter("@make_person",user) 
                };
            }
            else
            {
                // The insert selects from product_type joined with a one-row subquery holding the
                // user's name. It adds one row for each type row whose type_name2 matches, and
                // none when the type name or the user id is not found.
                sql = @"insert product_list(product_type_id,product_unit, product_name, source_file_path,show_file_path, make_person, make_date, publish_person, publish_date) select  type_id,@product_unit,@product_name,@source_file_path,@show_file_path,t.user_real_name,@make_date,t.user_real_name,getdate() from product_type,(select user_real_name from user_info where user_id=@user_id)t where type_name2=@type_name2";
                ps = new System.Data.SqlClient.SqlParameter[] { 
                    new System.Data.SqlClient.SqlParameter("@product_unit",unit) ,
                    new System.Data.SqlClient.SqlParameter("@product_name",productName) ,
                    new System.Data.SqlClient.SqlParameter("@source_file_path",savePath) ,
                    new System.Data.SqlClient.SqlParameter("@show_file_path",pdfPath) ,
                    new System.Data.SqlClient.SqlParameter("@make_date",date),
                    new System.Data.SqlClient.SqlParameter("@user_id",userId),
                    new System.Data.SqlClient.SqlParameter("@type_name2",type)
                };
            }

            bool exit = _dbHelper.ExecuteNonQuery(sql, ps);

            if (exit)
            {
                // The id returned is that of the row just written: the one of this make_date and unit.
                sql = "select MAX(record_id) from product_list where make_date=@make_date and product_unit=@product_unit";
                var ps3 = new System.Data.SqlClient.SqlParameter[] {
                    new System.Data.SqlClient.SqlParameter("@make_date",date),
                    new System.Data.SqlClient.SqlParameter("@product_unit",unit)
                };
                productId = _dbHelper.ExecuteScalar(sql, ps3);
            }

            return exit;
        }

        /// <summary>
        /// 给命令参数加引号
        /// </summary>
        private static string QuoteArgument(string value)
        {
            // Wraps a value in double quotes after removing any quotes inside it, so no inner
            // quote can end the quoted argument. For example, a"b becomes "ab" and null becomes
            // "".
            return "\"" + (value ?? string.Empty).Replace("\"", string.Empty) + "\"";
        }

        /// <summary>
        ///执行net命令
        /// </summary>
        private void ExecuteCmdCode(string cmd)
        {
            #region 程序启动类 Process 的用法

            Process cmdProcess = new Process();
            // net.exe is started directly with cmd as its argument string, so no command shell
            // parses it.
            cmdProcess.StartInfo.FileName = "net.exe";
            cmdProcess.StartInfo.Arguments = cmd;
            // Redirecting input is what makes StandardInput usable below. Redirecting any of the
            // three streams needs UseShellExecute set to false.
            cmdProcess.StartInfo.RedirectStandardInput = true;
            //把“输出”重定向到用Process类的StandardOutput属性表示的数据流中,默认情况下它被设置为指向应用程序的窗口
            cmdProcess.StartInfo.RedirectStandardOutput = true;
            //把“错误”重定向到用Process类的StandardError属性表示的数据流中,客户端不会看到输出结果
            cmdProcess.StartInfo.RedirectStandardError = true;
            cmdProcess.StartInfo.UseShellExecute = false;
            cmdProcess.StartInfo.CreateNoWindow = false;
            // The command is waited for, so the copy and the next net use run after it has
            // finished. Its input is closed first, so a question from net.exe takes its default
            // answer instead of waiting. Its output is never read.
            cmdProcess.Start();
            cmdProcess.StandardInput.AutoFlush = true;//设置命令行标准输入自动刷新
            cmdProcess.StandardInput.Close();
            cmdProcess.WaitForExit();
            // Disposing after WaitForExit releases the process handle once net.exe has finished.
            cmdProcess.Dispose();

            #endregion 程序启动类 Process 的用法
        }

        #endregion 邮箱/磁盘映射/ftp 发布，只用于城市气象精细化预报24小时和48小时

        /// <summary>
        /// 判断标准文件是否存在
        /// </summary>
        public static bool StandardJuageExists(string file_type, string file_name)
        {
            // A static method cannot use the instance _dbHelper, so each call builds its own
            // helper from the same connection string.
            DBHelperSqlServer dbHelper = new DBHelperSqlServer(SysSetting.DbConnectionString, true);

            string cmd = "select count(1) from standard_document where file_type1=@file_type1 and file_name=@file_name";
            var ps = new System.Data.SqlClient.SqlParameter[] {
                        new System.Data.SqlClient.SqlParameter("@file_type1",file_type),
                        new System.Data.SqlClient.SqlParameter("@file_name",file_name) };
            var count = dbHelper.ExecuteScalar(cmd, ps);
            // Returns true when no row has this type and name, that is when the count text is "0",
            // and false when one or more rows exist.
            return count == "0";
        }
    }
}
