/*
 * Fields are filled once from the host's appSettings when the class is first used, and a missing
 * key leaves null; they are writable, so tests replace CMAFtp at run time.
 */
using System.Configuration;

namespace WebSite.Model
{
    /// <summary>
    /// 系统设置，读取宿主程序（网站Web.config）的appSettings
    /// </summary>
    public class SysSetting
    {
        public static string DbConnectionString = ConfigurationManager.AppSettings["DbConnectionString"];
        public static string SystemName = ConfigurationManager.AppSettings["SystemName"];
        public static string WebSiteUrl = ConfigurationManager.AppSettings["WebSiteUrl"];
        public static string WebSiteCity = ConfigurationManager.AppSettings["WebSiteCity"];
        public static string CMAStationNum = ConfigurationManager.AppSettings["CMAStationNum"];
        /// <summary>
        /// 产品FTP：地址;端口;账号;密码;路径
        /// </summary>
        public static string CMAFtp = ConfigurationManager.AppSettings["CMAFtp"];
    }
}
