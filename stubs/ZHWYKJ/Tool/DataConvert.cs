// Stand-in for the maker's ZHWYKJ.Tool.DataConvert, which can't be had here: the conversions the
// library calls. A value that does not parse leaves the ref target as the caller set it.
using System;
using System.Data;
using System.Globalization;
using Newtonsoft.Json;

namespace ZHWYKJ.Tool
{
    public class DataConvert
    {
        /// <summary>
        /// NULL gives "", a DateTime gives "yyyy-MM-dd HH:mm:ss".
        /// </summary>
        public static bool ToString(object value, out string result)
        {
            if (value == null || value == DBNull.Value)
            {
                result = string.Empty;
            }
            else if (value is DateTime)
            {
                result = ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            }
            else
            {
                result = value.ToString();
            }
            return true;
        }

        public static bool ToDateTime(string value, string format, out DateTime result)
        {
            return DateTime.TryParseExact(value, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out result);
        }

        public static bool ToDouble(object value, int digits, ref double result)
        {
            double parsed;
            if (value == null || !double.TryParse(value.ToString(), out parsed))
            {
                return false;
            }
            result = Math.Round(parsed, digits);
            return true;
        }

        public static bool ToInt32(object value, ref int result)
        {
            int parsed;
            if (value == null || !int.TryParse(value.ToString(), out parsed))
            {
                return false;
            }
            result = parsed;
            return true;
        }

        public static string ToJson(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static DataTable JsonToDataTable(string json)
        {
            return JsonConvert.DeserializeObject<DataTable>(json);
        }
    }
}
