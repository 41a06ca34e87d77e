// Part of the SQL Server stand-in: bridges, for SQLite, the T-SQL that the library's callers write.
// Small text rewrites outside string literals, and functions registered on the connection.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace ZHWYKJ.Database
{
    internal static class TSqlBridge
    {
        private const string Stored = "yyyy-MM-dd HH:mm:ss";
        private static readonly Regex Literal = new Regex("'(?:[^']|'')*'");
        private static readonly Regex DateText = new Regex(@"^\d{1,4}[-/.]\d{1,2}[-/.]\d{1,4}( \d{1,2}:\d{2}(:\d{2})?( ?[AaPp][Mm])?)?$");
        private static readonly Regex PlainInteger = new Regex(@"^(0|-?[1-9]\d{0,8})$");
        private static readonly Regex Top = new Regex(@"^\s*select\s+top\s+(\d+)\s", RegexOptions.IgnoreCase);
        private static readonly Regex ConvertCall = new Regex(@"\bconvert\s*\(\s*(varchar|decimal)\s*\(\s*(\d+)\s*(?:,\s*(\d+)\s*)?\)\s*,", RegexOptions.IgnoreCase);
        private static readonly string[][] CodeRewrites = new string[][]
        {
            new string[] { @"\bdelete\s+(?!from\b)", "delete from " },
            new string[] { @"\binsert\s+(?!into\b)", "insert into " },
            new string[] { @"\bint\s+identity\s*\(\s*\d+\s*,\s*\d+\s*\)\s+primary\s+key\b", "integer primary key autoincrement" },
            new string[] { @"\bDATEADD\s*\(\s*dd\s*,\s*DATEDIFF\s*\(\s*dd\s*,\s*0\s*,\s*([\w.\[\]]+)\s*\)\s*,\s*(-?\d+)\s*\)", "datetime(date($1),'$2 days')" },
            new string[] { @"\bDatename\s*\(\s*hour\s*,\s*([\w.\[\]]+)\s*\)", "cast(strftime('%H',$1) as numeric)" },
            new string[] { @"\bisnull\s*\(", "ifnull(" },
            new string[] { @"\blen\s*\(", "length(" },
            new string[] { @"\bleft\s*\(", "tsql_left(" },
            new string[] { @"\bright\s*\(", "tsql_right(" },
            new string[] { @"\bgetdate\s*\(\s*\)", "datetime('now','localtime')" }
        };

        /// <summary>
        /// DateTime values and date text are stored as 'yyyy-MM-dd HH:mm:ss', so that they compare as dates.
        /// </summary>
        public static object ParameterValue(object value)
        {
            DateTime date;
            if (value is DateTime)
            {
                // Fractions of a second are dropped here, while a SQL Server datetime keeps them.
                return ((DateTime)value).ToString(Stored, CultureInfo.InvariantCulture);
            }
            if (value is string && TryParseDate((string)value, false, out date))
            {
                return date.ToString(Stored, CultureInfo.InvariantCulture);
            }
            return value ?? DBNull.Value;
        }

        public static string Rewrite(string sql, IDictionary<string, object> parameters)
        {
            List<string> parts = new List<string>();
            int last = 0;
            foreach (Match m in Literal.Matches(sql))
            {
                parts.Add(sql.Substring(last, m.Index - last));
                parts.Add(m.Value);
                last = m.Index + m.Length;
            }
            parts.Add(sql.Substring(last));

            StringBuilder text = new StringBuilder();
            for (int i = 0; i < parts.Count; i++)
            {
                string part = parts[i];
                DateTime date;
                if (i % 2 == 1)
                {
                    // a date that string.Format wrote in the current culture
                    if (TryParseDate(part.Substring(1, part.Length - 2), true, out date))
                    {
                        part = "'" + date.ToString(Stored, CultureInfo.InvariantCulture) + "'";
                    }
                }
                else
                {
                    // + beside a string literal joins strings
                    if (i > 0) part = Regex.Replace(part, @"^(\s*)\+", "$1||");
                    if (i < parts.Count - 1) part = Regex.Replace(part, @"\+(\s*)$", "||$1");
                    foreach (string[] rewrite in CodeRewrites)
                    {
                        part = Regex.Replace(part, rewrite[0], rewrite[1], RegexOptions.IgnoreCase);
                    }
                    // a text parameter holding a plain integer compares with numbers as a number
                    foreach (KeyValuePair<string, object> p in parameters)
                    {
                        if (p.Value is string && PlainInteger.IsMatch((string)p.Value))
                        {
                            part = Regex.Replace(part, Regex.Escape(p.Key) + @"(?![\w@#$])", "cast(" + p.Key + " as numeric)");
                        }
                    }
                }
                text.Append(part);
            }
            sql = text.ToString();

            Match top = Top.Match(sql);
            if (top.Success)
            {
                sql = "select " + sql.Substring(top.Length).TrimEnd(' ', '\t', '\r', '\n', ';') + " limit " + top.Groups[1].Value;
            }
            return RewriteConvert(sql);
        }

        /// <summary>
        /// convert(varchar(n), x[, style]) keeps the first n characters of x as text (style 23 of a
        /// stored date is its first 10); convert(decimal(p,s), x) rounds x to s places.
        /// </summary>
        private static string RewriteConvert(string sql)
        {
            Match m;
            while ((m = ConvertCall.Match(sql)).Success)
            {
                int open = sql.IndexOf('(', m.Index);
                int close = Close(sql, open);
                string x = sql.Substring(m.Index + m.Length, close - m.Index - m.Length);
                string replacement;
                if (m.Groups[1].Value.ToLower() == "varchar")
                {
                    int comma = LastTopLevelComma(x);
                    // The style argument is dropped, so the result is always the first n
                    // characters of the stored text; SQL Server formats by style instead, so style
                    // 112, for example, gives a date without dashes there but a dashed prefix
                    // here.
                    if (comma >= 0) x = x.Substring(0, comma);
                    replacement = "substr(cast(" + x + " as text),1," + m.Groups[2].Value + ")";
                }
                else
                {
                    // The precision p is ignored, so a value too large for decimal(p,s) is rounded
                    // here rather than stopped by SQL Server's arithmetic overflow error.
                    replacement = "round(" + x + "," + (m.Groups[3].Success ? m.Groups[3].Value : "0") + ")";
                }
                sql = sql.Substring(0, m.Index) + replacement + sql.Substring(close + 1);
            }
            return sql;
        }

        private static int Close(string sql, int open)
        {
            int depth = 0;
            bool quoted = false;
            for (int i = open; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'') quoted = !quoted;
                else if (!quoted && c == '(') depth++;
                else if (!quoted && c == ')' && --depth == 0) return i;
            }
            throw new ArgumentException("Unbalanced parentheses: " + sql);
        }

        private static int LastTopLevelComma(string x)
        {
            int depth = 0, comma = -1;
            bool quoted = false;
            for (int i = 0; i < x.Length; i++)
            {
                char c = x[i];
                if (c == '\'') quoted = !quoted;
                else if (!quoted && c == '(') depth++;
                else if (!quoted && c == ')') depth--;
                else if (!quoted && c == ',' && depth == 0) comma = i;
            }
            return comma;
        }

        /// <summary>
        /// Parameters hold dates as yyyy-MM-dd[ HH:mm[:ss]]; literals also in the current culture.
        /// </summary>
        private static bool TryParseDate(string text, bool culture, out DateTime date)
        {
            date = DateTime.MinValue;
            return DateText.IsMatch(text) &&
                (DateTime.TryParseExact(text, new string[] { Stored, "yyyy-MM-dd HH:mm", "yyyy-MM-dd" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ||
                 culture && DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out date));
        }

        public static void RegisterFunctions()
        {
            SqliteFunction.RegisterFunction(typeof(LeftFunction));
            SqliteFunction.RegisterFunction(typeof(RightFunction));
            SqliteFunction.RegisterFunction(typeof(CharIndexFunction));
        }

        [SqliteFunction(Name = "tsql_left", Arguments = 2, FuncType = FunctionType.Scalar)]
        private class LeftFunction : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args[0] == null || args[0] is DBNull) return null;
                string s = Convert.ToString(args[0], CultureInfo.InvariantCulture);
                // A negative count gives an empty string here, where SQL Server's LEFT raises an
                // invalid length error.
                return s.Substring(0, Math.Max(0, Math.Min(Convert.ToInt32(args[1]), s.Length)));
            }
        }

        [SqliteFunction(Name = "tsql_right", Arguments = 2, FuncType = FunctionType.Scalar)]
        private class RightFunction : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args[0] == null || args[0] is DBNull) return null;
                string s = Convert.ToString(args[0], CultureInfo.InvariantCulture);
                // Likewise a negative count gives an empty string, where SQL Server's RIGHT raises
                // an error.
                return s.Substring(s.Length - Math.Max(0, Math.Min(Convert.ToInt32(args[1]), s.Length)));
            }
        }

        /// <summary>
        /// charindex(find, text[, start]): 1-based position of find in text, 0 where it is not there.
        /// </summary>
        [SqliteFunction(Name = "charindex", Arguments = -1, FuncType = FunctionType.Scalar)]
        private class CharIndexFunction : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args[0] == null || args[0] is DBNull || args[1] == null || args[1] is DBNull) return null;
                string find = Convert.ToString(args[0], CultureInfo.InvariantCulture);
                string text = Convert.ToString(args[1], CultureInfo.InvariantCulture);
                int start = args.Length > 2 ? Math.Max(Convert.ToInt32(args[2]) - 1, 0) : 0;
                if (find.Length == 0 || start > text.Length) return 0;
                return text.IndexOf(find, start, StringComparison.Ordinal) + 1;
            }
        }
    }
}
