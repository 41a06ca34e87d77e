/*
 * Static helpers for a web data layer that turn tables, paths, colors and element codes into
 * display-ready values. The color path runs in a fixed order: GetRgbTable loads the color bands
 * for an element code from the setting_color table, then GetRgb picks the band that holds a value,
 * and GetColor turns that band's "r,g,b" text into an HTML color through ConvertRgbToColor.
 * ConvertToUrl and CheckUrlFileExist work on the current web request and on remote URLs.
 * GetFileList feeds the four in-place sort helpers. No state is shared between calls apart from
 * the process-wide connection limit that CheckUrlFileExist sets.
 */
using System;
using System.Linq;
using System.Data;
using System.IO;
using System.Web;
using System.Text.RegularExpressions;
using System.Drawing;
using ZHWYKJ.Tool;
using ZHWYKJ.Database;
using System.Net;
using WebSite.Model;

namespace WebSite.DAL
{
    public class Utilities
    {
        /// <summary>
        /// 拷贝数据表
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static DataTable CopyDt(DataTable dt)
        {
            // Each column is added by name only, so every column of the copy holds strings
            // whatever its type in the source. If the source has no columns the result is an empty
            // table, even when the source has rows.
            DataTable dtTemp = new DataTable();
            if (dt.Columns.Count > 0)
            {
                int columnsCount = dt.Columns.Count;
                string[] arrFields = new string[columnsCount];
                for (int j = 0; j < columnsCount; j++)
                {
                    arrFields[j] = dt.Columns[j].ColumnName;
                    dtTemp.Columns.Add(arrFields[j]);
                }
                DataRow dr;
                string strValue;
                DateTime dateValue;
                foreach (DataRow row in dt.Rows)
                {
                    dr = dtTemp.NewRow();
                    for (int i = 0; i < columnsCount; i++)
                    {
                        strValue = string.Empty;
                        dateValue = new DateTime();
                        DataConvert.ToString(row[arrFields[i]], out strValue);
                        // Only DateTime columns with a non-empty value are round-tripped through
                        // the fixed "yyyy-MM-dd HH:mm:ss" pattern before being stored as text.
                        // Other columns keep the text that DataConvert produced.
                        if (dt.Columns[arrFields[i]].DataType == typeof(DateTime) && !string.IsNullOrEmpty(strValue))
                        {
                            DataConvert.ToDateTime(strValue, "yyyy-MM-dd HH:mm:ss", out dateValue);
                            DataConvert.ToString(dateValue, out strValue);
                        }
                        dr[arrFields[i]] = strValue;

                        strValue = string.Empty;
                    }
                    // Rows are appended in source order, so row k of the copy matches row k of the
                    // source.
                    dtTemp.Rows.Add(dr);
                }
            }
            return dtTemp;
        }

        /// <summary>
        /// 把物理路径变成url路径
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string ConvertToUrl(string filePath)
        {
            // This needs a live HttpContext, so it only works inside a request. The mapped
            // application root is the prefix removed from filePath below.
            string webSitePath = HttpContext.Current.Server.MapPath(HttpContext.Current.Request.ApplicationPath);
            // Replace removes every occurrence of the root text and compares case-sensitively. A
            // path that differs from the root only in letter case keeps its full physical prefix.
            string path = filePath.Replace(webSitePath, string.Empty);
            // Backslashes turn into "/", so "a\\b.png" under the root becomes WebSiteUrl + "/" +
            // "a/b.png".
            path = path.Replace("\\", "/");
            path = SysSetting.WebSiteUrl + "/" + path.TrimStart('/');
            return path;
        }
        #region 小组件方法
        /// <summary>
        /// DataTable切片
        /// </summary>
        /// <param name="dataTable"></param>
        /// <param name="strColumn"></param>
        /// <returns></returns>
        public static string DataTableColumnSplit(DataTable dataTable, string strColumn)
        {
            // Values are joined through ToString, so DBNull cells add an empty item between
            // commas. For example, rows 3, null, 5 give "3,,5". An empty table gives "", and an
            // unknown column name throws.
            object[] objArray = dataTable.AsEnumerable().Select(r => r[strColumn]).ToArray();
            return string.Join(",", objArray);
        }

        /// <summary>
        /// 提取某个text文本中的一段
        /// </summary>
        /// <param name="text"></param>
        /// <param name="start">从哪儿开始</param>
        /// <param name="end">到哪里结束</param>
        /// <returns></returns>
        public static string Substring(string text, string start, string end)
        {
            // start and end are inserted as regex patterns, not literal text, so characters such
            // as "[" must already be escaped. The lookbehind and lookahead keep both markers out
            // of the result, and the lazy quantifier stops at the first end after start. For
            // example, "a[b]c" with start "\\[" and end "\\]" yields "b".
            Regex regex = new Regex("(?<=(" + start + "))[.\\s\\S]*?(?=(" + end + "))", RegexOptions.Multiline | RegexOptions.Singleline);
            // When nothing matches, Match.Value is an empty string, so the caller gets "" rather
            // than null.
            var text2 = regex.Match(text).Value;
            return text2;
        }

        /// <summary>
        /// RGB转16进制
        /// </summary>
        /// <param name="rgb"></param>
        /// <returns></returns>
        public static string ConvertRgbToColor(string rgb)
        {
            // The input is "r,g,b" text. Items past the third are ignored. Fewer than three items,
            // non-numeric parts or values outside 0–255 throw here, and the exception is not
            // caught.
            int[] arr = Array.ConvertAll(rgb.Split(','), int.Parse);
            // ToHtml gives "#RRGGBB" for colors built by FromArgb. For example, "143,143,143"
            // becomes "#8F8F8F".
            string str = ColorTranslator.ToHtml(Color.FromArgb(arr[0], arr[1], arr[2]));
            return str;
        }

        /// <summary>
        /// 16进制转RGB
        /// </summary>
        /// <param name="color">#8f8f8f</param>
        /// <returns></returns>
        public static string ConvertColorToRgb(string color)
        {
            try
            {
                // An empty string and any failure in the try block, including null input, short
                // strings and non-hex digits, all fall back to white.
                if (color.Length == 0)
                {
                    return "255,255,255";
                }

                // The character at index 0 is skipped whatever it is, and each pair of hex digits
                // is read as one channel. For example, "#8f8f8f" gives 0x8f = 143 for all three
                // channels, so the result is "143,143,143".
                int r = int.Parse(color.Substring(1, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                int g = int.Parse(color.Substring(3, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                int b = int.Parse(color.Substring(5, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                var rgb = string.Format("{0},{1},{2}", r, g, b);
                return rgb;
            }
            catch (Exception)
            {
                return "255,255,255";
            }
        }

        /// <summary>
        /// 根据要素获取rgb数据
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static DataTable GetRgbTable(string element)
        {
            string type_name2 = string.Empty;
            // Several element codes share one color group. The case
            // "win_d_10mi_avg,win_s_10mi_avg" matches only that exact combined string. Codes not
            // listed fall to the default branch, and the query still runs.
            switch (element)
            {
                case "pm10_24h_aqi":
                case "pm25_24h_aqi":
                case "o3_8h_max_aqi":
                case "so2_24h_aqi":
                case "no2_24h_aqi":
                case "co_24h_aqi":
                case "pm10_1h_aqi":
                case "pm25_1h_aqi":
                case "o3_1h_aqi":
                case "so2_1h_aqi":
                case "no2_1h_aqi":
                case "co_1h_aqi":
                case "aqi":
                    type_name2 = "AQI等级";
                    break;
                case "pm10_1h_value":
                case "pm10_24h_value":
                    type_name2 = "PM10";
                    break;
                case "pm25_1h_value":
                case "pm25_24h_value":
                    type_name2 = "PM2.5";
                    break;
                case "o3_8h_max_value":
                    type_name2 = "臭氧8小时浓度";
                    break;
                case "o3_1h_value":
                    type_name2 = "臭氧1小时浓度";
                    break;
                case "so2_24h_value":
                    type_name2 = "二氧化硫24小时浓度";
                    break;
                case "so2_1h_value":
                    type_name2 = "二氧化硫1小时浓度";
                    break;
                case "no2_24h_value":
                    type_name2 = "二氧化氮24小时浓度";
                    break;
                case "no2_1h_value":
                    type_name2 = "二氧化氮1小时浓度";
                    break;
                case "co_24h_value":
                    type_name2 = "一氧化碳24小时浓度";
                    break;
                case "co_1h_value":
                    type_name2 = "一氧化碳1小时浓度";
                    break;
                case "prs_avg":
                case "prs_sea_avg":
                    type_name2 = "气压";
                    break;
                case "tem":
                case "tem_avg":
                    type_name2 = "气温";
                    break;
                case "rhu":
                case "rhu_avg":
                    type_name2 = "相对湿度";
                    break;
                case "win_s_2mi_avg":
                case "win_d_10mi_avg,win_s_10mi_avg":
                case "win_s_10mi_avg":
                    type_name2 = "风等级";
                    break;
                case "pre":
                case "pre_time_2020":
                    type_name2 = "降水";
                    break;
                case "vis_min":
                    type_name2 = "能见度";
                    break;
                default:
                    type_name2 = "";
                    break;
            }

            DBHelperSqlServer dbHelper = new DBHelperSqlServer(SysSetting.DbConnectionString, true);
            // The group name goes in as a parameter rather than being concatenated into the SQL.
            // The returned min_value, max_value and rgb columns are what GetRgb reads.
            string strSql = "select rgb,min_value,max_value,label_text from setting_color where type_name2=@type_name2";
            var @params = new System.Data.SqlClient.SqlParameter[]{
                new System.Data.SqlClient.SqlParameter("@type_name2", type_name2)
            };
            DataTable dt = dbHelper.ExecuteSelectCommand(strSql, @params);
            return dt;
        }

        /// <summary>
        /// 根据值域获取rgb
        /// </summary>
        /// <param name="dtRgb"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string GetRgb(DataTable dtRgb, double value)
        {
            // Exactly 999 and 9999 return white before any band is checked.
            if (value == 999 || value == 9999)
            {
                return "255,255,255";
            }
            string rgb = "255,255,255";
            for (int k = 0; k < dtRgb.Rows.Count; k++)
            {
                double min = 0, max = 0;
                DataConvert.ToDouble(dtRgb.Rows[k]["min_value"], 3, ref min);
                DataConvert.ToDouble(dtRgb.Rows[k]["max_value"], 3, ref max);
                // Bands are half-open, so a value counts when min < value ≤ max. With rows (0,50]
                // and (50,100], a value of 50 takes the first row's rgb and 50.1 takes the second.
                // The first matching row in table order wins, and a value matching no row, such as
                // 0 here, stays white.
                if (value > min && value <= max)
                {
                    rgb = dtRgb.Rows[k]["rgb"].ToString();
                    break;
                }
            }

            return rgb;
        }
        /// <summary>
        /// 根据值域获取颜色编码
        /// </summary>
        /// <param name="dtRgb"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string GetColor(DataTable dtRgb, double value)
        {
            // The rgb column must hold "r,g,b" text, because ConvertRgbToColor splits it on
            // commas. The white fallback comes back as "#FFFFFF".
            string rgb = GetRgb(dtRgb, value);
            string rgbColor = ConvertRgbToColor(rgb);
            return rgbColor;
        }

        /// <summary>
        /// 检查Url文件是否存在
        /// </summary>
        /// <param name="fileurl"></param>
        /// <returns></returns>
        public static bool CheckUrlFileExist(string fileurl)
        {
            bool flag = false;
            HttpWebRequest httpReq = null;
            HttpWebResponse httpResp = null;
            try
            {
                GC.Collect();
                // This sets the limit for every ServicePoint created afterwards in the process,
                // not just for this request.
                System.Net.ServicePointManager.DefaultConnectionLimit = 100;

                //Creating the HttpWebRequest
                httpReq = WebRequest.Create(fileurl) as HttpWebRequest;
                // Timeout is in milliseconds, so the request gives up after one second and ends in
                // the catch block.
                httpReq.Timeout = 1000;
                //Getting the Web Response.
                httpReq.KeepAlive = false;
                httpResp = httpReq.GetResponse() as HttpWebResponse;
                // A file counts as existing only if the response reports a positive length. A
                // response without a Content-Length header reports -1 and gives false.
                flag = httpResp.ContentLength > 0;
            }
            catch
            {
                flag = false;
            }
            finally
            {
                //Closing the response if it is not null.
                //Note: It is important to close response, otherwise 
                //any further calls to server will be blocked. 
                if (httpResp != null)
                {
                    httpResp.Close();
                    httpResp = null;
                }
                if (httpReq != null)
                {
                    // Abort runs after the response is closed and releases the request even when
                    // GetResponse threw.
                    httpReq.Abort();
                    httpReq = null;
                }
            }

            return flag;
        }

        /// <summary>
        /// 获取要素名称（DataTable的列名）
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static string GetFieldName(string element)
        {
            string fieldName = string.Empty;
            // These labels are a separate lookup from GetRgbTable, so a code can have a color
            // group but no label, or the reverse. For example, "prs_sea_avg" has a color group but
            // returns an empty label here.
            switch (element)
            {
                case "win_s_2mi_avg":
                case "win_s_avg_2mi":
                    fieldName = "风速";
                    break;
                case "win_d_2mi_avg":
                case "win_d_avg_2mi":
                    fieldName = "风向";
                    break;
                case "tem_avg":
                case "tem":
                    fieldName = "温度";
                    break;
                case "pre_time_2020":
                case "pre":
                    fieldName = "降水";
                    break;
                case "rhu_avg":
                case "rhu":
                    fieldName = "相对湿度";
                    break;

                case "vis_min":
                    fieldName = "能见度";
                    break;
                case "prs_avg":
                case "prs":
                    fieldName = "气压";
                    break;

                case "aqi":
                    fieldName = "AQI";
                    break;
                case "pm10_1h_value":
                case "pm10_24h_value":
                    fieldName = "PM₁₀";
                    break;
                case "pm25_1h_value":
                case "pm25_24h_value":
                    fieldName = "PM₂.₅";
                    break;
                case "o3_8h_max_value":
                case "o3_8h_value":
                    fieldName = "O₃8H";
                    break;
                case "o3_1h_max_value":
                case "o3_1h_value":
                    fieldName = "O₃";
                    break;
                case "so2_1h_value":
                case "so2_24h_value":
                    fieldName = "SO₂";
                    break;
                case "no2_1h_value":
                case "no2_24h_value":
                    fieldName = "NO₂";
                    break;
                case "co_1h_value":
                case "co_24h_value":
                    fieldName = "CO";
                    break;
                default:
                    break;
            }


            return fieldName;
        }
        #endregion

        #region 文件排序
        /// <summary>
        /// 取得文件列表
        /// </summary>
        /// <param name="dir"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public static FileInfo[] GetFileList(string dir, string filter)
        {
            FileInfo[] allFile = new FileInfo[] { };
            // A missing directory yields an empty array instead of an exception, so callers can
            // sort and loop over the result without checks.
            if (!Directory.Exists(dir))
            {
                return allFile;
            }
            DirectoryInfo d = new DirectoryInfo(dir);
            // filter is a search pattern such as "*.png", and the array order is not guaranteed,
            // which is why the sort helpers below exist.
            allFile = d.GetFiles(filter);
            return allFile;
        }



        /// <summary>
        /// 按文件名升序
        /// </summary>
        /// <param name="arrFi"></param>
        public static void SortAsFileNameASC(ref FileInfo[] arrFi)
        {
            // Array.Sort reorders the caller's array in place, and a null array throws.
            // string.CompareTo compares with the current culture, not by number, so "img10" sorts
            // before "img2".
            Array.Sort(arrFi, delegate (FileInfo x, FileInfo y)
            {
                return x.Name.CompareTo(y.Name);
            });
        }

        /// <summary>
        /// 按文件名降序
        /// </summary>
        /// <param name="arrFi"></param>
        public static void SortAsFileNameDESC(ref FileInfo[] arrFi)
        {
            // The arguments are swapped against the ascending version, which reverses the order
            // without a second pass.
            Array.Sort(arrFi, delegate (FileInfo x, FileInfo y)
            {
                return y.Name.CompareTo(x.Name);
            });
        }
        /// <summary>
        /// 按文件创建时间降序
        /// </summary>
        /// <param name="arrFi"></param>
        public static void SortAsFileCreationTimeDESC(ref FileInfo[] arrFi)
        {
            Array.Sort(arrFi, delegate (FileInfo x, FileInfo y)
            {
                // Array.Sort is not stable, so files with equal creation times may come out in any
                // relative order.
                return y.CreationTime.CompareTo(x.CreationTime);
            });
        }
        /// <summary>
        /// 按文件创建时间升序
        /// </summary>
        /// <param name="arrFi"></param>
        public static void SortAsFileCreationTimeASC(ref FileInfo[] arrFi)
        {
            Array.Sort(arrFi, delegate (FileInfo x, FileInfo y)
            {
                // CreationTime is read from the FileInfo as loaded or last refreshed, so later
                // changes on disk are not seen during the sort.
                return x.CreationTime.CompareTo(y.CreationTime);
            });
        }
        #endregion
    }
}
