/*
 * Reads and writes colour legend rows in the SQL Server table setting_color, where each row
 * belongs to a pair of category names (type_name1, type_name2) and carries a label, a min and max
 * value and an rgb value. All SQL is built with string.Format, and each text value goes through
 * EscapeSql before it is placed inside a quoted literal. GetColor converts stored rgb values with
 * Utilities.ConvertRgbToColor before returning them, and SaveColor and EditColor apply
 * Utilities.ConvertColorToRgb before writing, so the client sees one form and the table keeps the
 * other. ForecastEditData is a separate holder of per-station values, all kept as strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WebSite.Model;
using ZHWYKJ.Database;
using System.Data;
using System.Web;
using ZHWYKJ.Tool;
using ZHWYKJ.Meteorological;

namespace WebSite.DAL
{
    /// <summary>
    /// Plain holder whose every value, including the numeric readings and the coordinates, is a
    /// string, so parsing is left to whoever reads it.
    /// </summary>
    public class ForecastEditData
    {
        private string _station_num;
        private string _forecast_hour;
        private string _aqi;
        private string _aqi_class;
        private string _primary_pol;
        private string _so2_value;
        private string _no2_value;
        private string _pm10_value;
        private string _co_value;
        private string _o3_value;
        private string _pm25_value;
        private string _lon;
        private string _lat;
        private string _rgb;

        public string station_num
        {
            get { return _station_num; }
            set { _station_num = value; }
        }

        public string forecast_hour
        {
            get { return _forecast_hour; }
            set { _forecast_hour = value; }
        }

        public string aqi
        {
            get { return _aqi; }
            set { _aqi = value; }
        }

        public string aqi_class
        {
            get { return _aqi_class; }
            set { _aqi_class = value; }
        }

        public string primary_pol
        {
            get { return _primary_pol; }
            set { _primary_pol = value; }
        }

        public string so2_value
        {
            get { return _so2_value; }
            set { _so2_value = value; }
        }

        public string no2_value
        {
            get { return _no2_value; }
            set { _no2_value = value; }
        }

        public string pm10_value
        {
            get { return _pm10_value; }
            set { _pm10_value = value; }
        }

        public string co_value
        {
            get { return _co_value; }
            set { _co_value = value; }
        }

        public string o3_value
        {
            get { return _o3_value; }
            set { _o3_value = value; }
        }

        public string pm25_value
        {
            get { return _pm25_value; }
            set { _pm25_value = value; }
        }

        public string lon
        {
            get { return _lon; }
            set { _lon = value; }
        }

        public string lat
        {
            get { return _lat; }
            set { _lat = value; }
        }

        public string rgb
        {
            get { return _rgb; }
            set { _rgb = value; }
        }
    }

    public class SettingService
    {
        /// <summary>
        /// Each SettingService instance builds its own helper from SysSetting.DbConnectionString,
        /// and every method below runs its queries through it.
        /// </summary>
        private DBHelperSqlServer _dbHelper = new DBHelperSqlServer(SysSetting.DbConnectionString, true);

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal, e.g. a'b
        /// becomes a''b; null stays null, which string.Format writes as empty text, giving ''.
        /// </summary>
        private static string EscapeSql(object value)
        {
            return value == null ? null : value.ToString().Replace("'", "''");
        }

        #region 获取颜色类型
        /// <summary>
        /// 获取颜色类型
        /// </summary>
        public string GetColorType()
        {
            // Builds one dictionary per distinct type_name1, mapping it to the list of its
            // distinct type_name2 values, e.g. rows (A,x),(A,y),(B,x) give [{A:[x,y]},{B:[x]}]
            // before serialising; one extra query runs per top-level name.
            string sqlCmd = string.Format(@"select distinct type_name1 from setting_color");
            DataTable dt = _dbHelper.ExecuteSelectCommand(sqlCmd);
            List<object> list = new List<object>();
            Dictionary<string, object> dic;
            List<string> list2;
            DataTable dt2;
            foreach (DataRow dr in dt.Rows)
            {
                dic = new Dictionary<string, object>();
                list2 = new List<string>();
                sqlCmd = string.Format(@"select distinct type_name2
                                    from setting_color
                                    where type_name1='{0}'", EscapeSql(dr["type_name1"]));
                dt2 = _dbHelper.ExecuteSelectCommand(sqlCmd);
                foreach (DataRow dr2 in dt2.Rows)
                {
                    list2.Add(dr2["type_name2"].ToString());
                }
                dic.Add(dr["type_name1"].ToString(), list2);
                list.Add(dic);
            }
            return DataConvert.ToJson(list);
        }
        #endregion

        #region 查询颜色
        public DataTable GetColor(string type1, string type2)
        {
            string sqlCmd = string.Format(@"select record_id, label_text, min_value, max_value, rgb
                                        from setting_color
                                        where type_name1='{0}' and type_name2='{1}'", EscapeSql(type1), EscapeSql(type2));
            DataTable dt = _dbHelper.ExecuteSelectCommand(sqlCmd);
            string rgbStr,color;
            // Overwrites the rgb column in the returned table with the converted colour, so
            // callers never see the stored form; EditColor converts it back on the way in.
            foreach(DataRow dr in dt.Rows)
            {
                rgbStr = dr["rgb"].ToString();
                color = Utilities.ConvertRgbToColor(rgbStr);
                dr["rgb"] = color;
            }
            return dt;
        }
        #endregion

        #region 删除颜色
        /// <summary>
        /// 删除颜色
        /// </summary>
        public bool DeleteColor(string type1, string type2)
        {
            bool isSuccess = false;
            // Removes every row of the pair at once, not a single entry; SaveColor only inserts,
            // so it never clears the old rows itself.
            string sqlCmd = string.Format(@"delete from setting_color where type_name1='{0}' and type_name2='{1}'", EscapeSql(type1), EscapeSql(type2));
            isSuccess = _dbHelper.ExecuteNonQuery(sqlCmd);
            return isSuccess;
        }
        #endregion

        #region 保存颜色
        /// <summary>
        /// 保存颜色
        /// </summary>
        public bool SaveColor(string type1, string type2, string dataList)
        {
            // dataList is expected as comma-separated JSON objects without brackets, e.g.
            // {...},{...}, and is wrapped in [ ] to form an array.
            DataTable dtColor = DataConvert.JsonToDataTable("[" + dataList + "]");
            bool isSuccess = false;
            string sqlCmd = string.Empty;
            string label,color,rgb;
            double minValue, maxValue;
            foreach (DataRow dr in dtColor.Rows)
            {
                label = dr["label_text"].ToString();
                color = dr["rgb"].ToString();
                rgb = Utilities.ConvertColorToRgb(color);
                minValue = 0;
                maxValue = 0;
                DataConvert.ToDouble(dr["min_value"], 1, ref minValue);
                DataConvert.ToDouble(dr["max_value"], 1, ref maxValue);
                sqlCmd = string.Format(@"insert setting_color( type_name1, type_name2, label_text, min_value, max_value, rgb)
                                    values('{0}','{1}','{2}',{3},{4},'{5}')",
                                EscapeSql(type1), EscapeSql(type2), EscapeSql(label), minValue, maxValue, EscapeSql(rgb));
                isSuccess = _dbHelper.ExecuteNonQuery(sqlCmd);
                // Stops at the first failed insert; rows already inserted stay in the table. An
                // empty list skips the loop and returns false.
                if (!isSuccess)
                {
                    break;
                }
            }
            return isSuccess;
        }
        #endregion

        #region 修改颜色
        /// <summary>
        /// Rows are matched by record_id, as returned by GetColor; only the label, the bounds and
        /// rgb change, and the type names of a row stay as they are.
        /// </summary>
        public bool EditColor(string dataList)
        {
            DataTable dt = DataConvert.JsonToDataTable("[" + dataList + "]");
            bool isSuccess = false;
            string sqlCmd = string.Empty;
            string record_id,label,color,rgb;
            double minValue,maxValue;
            foreach (DataRow dr in dt.Rows)
            {
                record_id = dr["record_id"].ToString();
                label = dr["label_text"].ToString();
                color = dr["rgb"].ToString();
                rgb = Utilities.ConvertColorToRgb(color);
                minValue = 0;
                maxValue = 0;
                DataConvert.ToDouble(dr["min_value"], 1, ref minValue);
                DataConvert.ToDouble(dr["max_value"], 1, ref maxValue);
                sqlCmd = string.Format(@"update setting_color
                                    set label_text='{0}', min_value={1}, max_value={2}, rgb='{3}'
                                    where record_id='{4}'",
                                    EscapeSql(label), minValue, maxValue, EscapeSql(rgb), EscapeSql(record_id));
                isSuccess = _dbHelper.ExecuteNonQuery(sqlCmd);
                // Like SaveColor, stops at the first failed update without undoing earlier ones,
                // and returns false for an empty list.
                if (!isSuccess)
                {
                    break;
                }
            }
            return isSuccess;
        }
        #endregion
    }
}
