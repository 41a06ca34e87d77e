/*
 * Steps run in a fixed order, each needing the one before: the database is rebuilt from schema.sql
 * before any service writes, the login query finds the user only because AddUserInfo stored it
 * just before, and GetColor reads back the scale that SaveColor wrote under the same two names.
 */
using System;
using System.Data;
using System.IO;
using WebSite.DAL;
using WebSite.Model;
using ZHWYKJ.Database;

namespace Example
{
    /// <summary>
    /// The library's example: the host's part (settings in App.config, a database made from
    /// src/schema.sql), then a user registers and logs in, and a colour scale is saved and read.
    /// </summary>
    public class Program
    {
        public static void Main()
        {
            // File.Delete raises no error when the file is absent, so the first run needs no
            // special case.
            File.Delete("example.db");
            string schema = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql"));
            new DBHelperSqlServer(SysSetting.DbConnectionString, true).ExecuteNonQuery(schema);

            UserService users = new UserService();
            users.AddUserInfo("130200", new UserInfo { UserName = "zhang", UserPassword = "secret", UserRealName = "张三" });
            DataTable user = users.GetUserInfo("zhang", "secret");
            // Rows[0] raises an IndexOutOfRangeException if the name and password match no user.
            Console.WriteLine("logged in: {0} {1}, organisation level {2}", user.Rows[0]["user_id"], user.Rows[0]["user_real_name"], user.Rows[0]["org"]);

            SettingService settings = new SettingService();
            settings.SaveColor("空气质量", "AQI等级",
                "{\"label_text\":\"优\",\"min_value\":\"0\",\"max_value\":\"50\",\"rgb\":\"#00e400\"},{\"label_text\":\"良\",\"min_value\":\"50\",\"max_value\":\"100\",\"rgb\":\"#ffff00\"}");
            Console.WriteLine("scales: " + settings.GetColorType());
            foreach (DataRow row in settings.GetColor("空气质量", "AQI等级").Rows)
            {
                Console.WriteLine("  {0} ({1}, {2}]: {3}", row["label_text"], row["min_value"], row["max_value"], row["rgb"]);
            }
            Console.WriteLine("AQI 75 is coloured " + Utilities.GetColor(Utilities.GetRgbTable("aqi"), 75));
        }
    }
}
