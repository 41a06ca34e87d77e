/*
 * Exercises ProductService against a seeded database and local servers. The constructor adds one
 * user of the current system and two product types, which the product rows later refer to as ids 1
 * and 2. The forecast-file and publishing tests start Python FTP or SMTP servers through
 * LocalServer, point the service at their ports, then check both the files that arrive and the
 * rows written; the rest call static helpers with known and unknown names.
 */
using System;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Configuration;
using WebSite.Model;
using Xunit;
using ZHWYKJ.WebForm;

namespace WebSite.DAL.Tests
{
    public class ProductServiceTests : DbTest
    {
        private readonly ProductService _service = new ProductService();
        private static readonly DateTime Run = new DateTime(2026, 12, 1, 8, 0, 0);
        private static readonly string[] AllHours = { "3", "6", "9", "12", "15", "18", "21", "24", "30", "36", "42", "48", "54", "60", "66", "72" };

        public ProductServiceTests()
        {
            Insert("user_info", "user_id,user_name,user_real_name,system", "130200x0001", "zhang", "张三", SysSetting.SystemName);
            Insert("product_type", "type_name2", "城市精细化预报");
            Insert("product_type", "type_name2", "空气质量预报");
        }

        private static void Correction(string station, int hour, int aqi, string aqiClass)
        {
            // Corrections are stored at 20:00 of the run day, although Run itself is 08:00.
            Insert("envi_forecast_user_edit_data_temp", "station_num,forecast_date,forecast_hour,aqi,aqi_class,primary_pol,o3_value,user_id",
                station, Run.ToString("yyyy-MM-dd 20:00:00"), hour, aqi, aqiClass, "PM2.5", 80, "130200x0001");
        }

        private bool Save(string type, out string msg)
        {
            msg = null;
            return _service.SaveForecastEdit("130200x0001", Run.ToString("yyyy-MM-dd"), type, Run, ref msg);
        }

        [Fact]
        public void SaveForecastEditPublishesTheProductFileAndStoresTheCorrections()
        {
            string site = SiteRequest.Start();
            string ftpRoot = SiteRequest.NewFolder();
            // The FTP login's root is ftpRoot, and the product must land in its cma folder, the
            // path field of CMAFtp set below.
            Directory.CreateDirectory(Path.Combine(ftpRoot, "cma"));
            const string station = "station_num,lon,lat,altitude,is_forecast_edit";
            Insert("meto_surf_aws_info", station, "54534", 118.1, 39.6, 20, 1);
            Insert("meto_surf_aws_info", station, "54535", 118.0, 39.5, 5, 1);
            Insert("meto_surf_aws_info", station, "54536", 118.2, 39.8, 30, 0);
            foreach (string s in new[] { "54534", "54535" })
            {
                // Hour 48 of 54535 has no model row, so its line in the file must come from the
                // correction.
                foreach (string hour in AllHours.Where(h => s != "54535" || h != "48"))
                {
                    Insert("envi_forecast_cma_hour_data", "station_num,forecast_date,forecast_hour,aqi,primary_pol,o3_value", s, Run.Date.AddHours(20), int.Parse(hour), 40, "O3", 90);
                }
                foreach (int hour in new[] { 24, 48, 72 })
                {
                    Correction(s, hour, 160, "中度污染");
                }
            }
            // A stale edit of 999 for 54534 at hour 24; the saved rows below hold only 160 there,
            // so saving replaces earlier edits of the same run.
            Insert("envi_forecast_user_edit_data", "station_num,forecast_date,forecast_hour,aqi,user_id", "54534", Run.Date.AddHours(20), 24, 999, "130200x0001");
            string msg;
            // pyftpdlib listens on the port LocalServer puts in {0}; -w grants the write access an
            // upload needs, -d sets the root and -u and -P the only login.
            using (LocalServer ftp = new LocalServer("-m pyftpdlib -i 127.0.0.1 -p {0} -w -d " + ftpRoot + " -u cma -P secret"))
            {
                // CMAFtp takes address;port;account;password;path and is set here because the port
                // comes from the running server.
                SysSetting.CMAFtp = "127.0.0.1;" + ftp.Port + ";cma;secret;cma";
                Assert.True(Save("CMA", out msg), msg);
            }
            string name = "Z_SEVP_C_BEXN_20261201080000_P_MSP3_QH-MO_ENVAQFC_AIR_L88_QH_202612012000_00000-07200.TXT";
            Assert.True(File.Exists(Path.Combine(site, "hjqx_file/Products", name)));
            string[] lines = File.ReadAllLines(Path.Combine(ftpRoot, "cma", name));
            // Two stations with data times sixteen hours gives 32 station lines, plus one more.
            Assert.Equal(33, lines.Length);
            // 54534's 3-hour line holds the model's O3, 40 and 90 with level 1; 54535's 48-hour
            // line holds the correction's PM2.5, 160 and 80 with level 4, and longitude 118.0 is
            // written as 118.
            Assert.Contains("54534 118.1 39.6 20 1 O3 40 90      3", lines);
            Assert.Contains("54535 118 39.5 5 4 PM2.5 160 80      48", lines);
            DataTable saved = Select("select station_num,forecast_hour,aqi from envi_forecast_user_edit_data where user_id=@p0 order by station_num,forecast_hour", "130200x0001");
            Assert.Equal(new[] { "54534|24|160", "54534|48|160", "54534|72|160", "54535|24|160", "54535|48|160", "54535|72|160" },
                saved.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)));
        }

        [Fact]
        public void SaveForecastEditStopsWithoutAllCorrectionsOrForAnUnknownModel()
        {
            string msg;
            Assert.False(Save("CMA", out msg));
            Assert.Equal("请对预报进行订正后再入库", msg);
            Correction("54534", 24, 160, "中度污染");
            Correction("54534", 72, 160, "中度污染");
            // With hours 24 and 72 corrected, the message names the missing hour, 48.
            Assert.False(Save("CMA", out msg));
            Assert.Equal("请对48预报时次进行订正后再入库", msg);
            // The unknown model is reported although hour 48 is still missing, so the model is
            // checked before the hours.
            Assert.False(Save("unknown", out msg));
            Assert.Equal("暂无该模式", msg);
        }

        [Fact]
        public void ModelAndFolderNames()
        {
            string hour = null;
            Assert.Equal("envi_forecast_cma_day_data", ProductService.DingZhengYuBaoTableName("CMA", ref hour));
            // hour is passed by ref and overwritten: 00 for CMA, 20 for an unknown model, whose
            // table name is empty.
            Assert.Equal("00", hour);
            Assert.Equal("", ProductService.DingZhengYuBaoTableName("unknown", ref hour));
            Assert.Equal("20", hour);
            // rmaps-chem maps to rmaps, while a name with no mapping comes back as given.
            Assert.Equal("rmaps", ProductService.GetKQZLMoShiFolder("rmaps-chem"));
            Assert.Equal("Other", ProductService.GetKQZLMoShiFolder("Other"));
            int worldHour = 0;
            Assert.Equal("envi_forecast_cma_hour_data", ProductService.GetKQZLMoShiTableHour(new DateTime(2021, 12, 29), "CMA", ref worldHour));
            // For CMA the offset is 0 on the first of two consecutive days and -20 on the next, so
            // it depends on the date given; RMAPS-CHEM gives -8.
            Assert.Equal(0, worldHour);
            Assert.Equal("envi_forecast_cma_day_data", ProductService.GetKQZLMoShiTableDay(new DateTime(2021, 12, 30), "CMA", ref worldHour));
            Assert.Equal(-20, worldHour);
            Assert.Equal("envi_forecast_rmapschem_hour_data", ProductService.GetKQZLMoShiTableHour(DateTime.Now, "RMAPS-CHEM", ref worldHour));
            Assert.Equal(-8, worldHour);
        }

        [Fact]
        public void ForecastImagePathsAndPeriods()
        {
            DateTime time = new DateTime(2020, 10, 6, 20, 0, 0);
            // The path is the year, the run time as yyyyMMddHH, the element folder and a file
            // named by run time and three-digit hour, so 6 becomes 006; an unknown element leaves
            // the folder empty, giving //.
            Assert.Equal("/2020/2020100620/AQI/2020100620_006.png", ProductService.GetForecastKQZLImageUrl("AQI", time, 6));
            Assert.Equal("/2020/2020100620/Mlh_24hur/2020100620_120_Mlh_day.png", ProductService.GetForecastHJCSImageUrl("混合层高度(24h)", time, 120));
            Assert.Equal("/2020/2020100620//2020100620_006.png", ProductService.GetForecastHJCSImageUrl("unknown", time, 6));
            Assert.Equal(24, ProductService.GetForecastHJCSShiduan("通风量(24h)"));
            // A 24-hour element gives a 24-hour period; an unknown one falls back to 6.
            Assert.Equal(6, ProductService.GetForecastHJCSShiduan("unknown"));
        }

        [Fact]
        public void AqiValueToClassByInclusiveUpperBounds()
        {
            Assert.Equal(new[] { "优", "优", "良", "重度污染", "严重污染", "" },
                new[] { -1, 50, 51, 300, 500, 501 }.Select(ProductService.ConvertToAQILevelClass));
        }

        [Fact]
        public void CityFolderStationAndElementFolder()
        {
            string path = "none", station = "none";
            ProductService.GetProductCityInfo("丰南区气象局", ref path, ref station);
            Assert.Equal(new[] { "fengnan", "0315047" }, new[] { path, station });
            // An unknown unit leaves both ref values as they were, here the previous call's folder
            // and station.
            ProductService.GetProductCityInfo("unknown", ref path, ref station);
            Assert.Equal(new[] { "fengnan", "0315047" }, new[] { path, station });
            Assert.Equal("RH", ProductService.GetElementDir("相对湿度"));
            Assert.Equal("", ProductService.GetElementDir("unknown"));
        }

        [Fact]
        public void ProductListOfAUnitWithinTheDates()
        {
            const string columns = "product_type_id,product_unit,product_name,source_file_path,show_file_path,make_person,make_date";
            Insert("product_list", columns, 1, "唐山市气象局", "p1", "/f/p1.doc", "f/p1.pdf", "张三", "2026-12-01");
            Insert("product_list", columns, 1, "唐山市气象局", "p2", "/f/p2.doc", "f/p2.pdf", "张三", "2026-12-03");
            Insert("product_list", columns, 1, "唐山市气象局", "p3", "/f/p3.doc", "f/p3.pdf", "张三", "2026-12-05");
            Insert("product_list", columns, 1, "丰南区气象局", "p4", "/f/p4.doc", "f/p4.pdf", "张三", "2026-12-03");
            Insert("product_list", columns, 2, "唐山市气象局", "p5", "/f/p5.doc", "f/p5.pdf", "张三", "2026-12-03");
            // Only type-1 rows of the unit count and both end days are included: p2 and p1 come
            // back, newest first, while p3 is after the range, p4 another unit and p5 another
            // type; show_file_path is joined to the site's address.
            DataTable dt = _service.GetProductList("城市精细化预报", "2026-12-01", "2026-12-03", "唐山市气象局");
            Assert.Equal(new[] { "p2|http://localhost/site/f/p2.pdf", "p1|http://localhost/site/f/p1.pdf" },
                dt.Rows.Cast<DataRow>().Select(r => r["产品名称"] + "|" + r["pdf路径"]));
            // Empty dates drop the date filter, leaving the unit's three type-1 rows.
            Assert.Equal(3, _service.GetProductList("城市精细化预报", "", "", "唐山市气象局").Rows.Count);
        }

        [Fact]
        public void SaveProductInfoInsertsThenUpdatesTheSameDayAndUnit()
        {
            string id = null;
            Assert.True(_service.SaveProductInfo("城市精细化预报", "2026-12-01", "/f/a.doc", "130200x0001", "唐山市气象局", "f/a.pdf", ref id));
            Assert.True(_service.SaveProductInfo("城市精细化预报", "2026-12-02", "/f/b.doc", "130200x0001", "唐山市气象局", "f/b.pdf", ref id));
            Assert.Equal("2", id);
            // A second save for the same day and unit updates record 1 rather than adding a row,
            // and ref id gives the record touched.
            Assert.True(_service.SaveProductInfo("城市精细化预报", "2026-12-01", "/f/c.doc", "130200x0001", "唐山市气象局", "f/c.pdf", ref id));
            Assert.Equal("1", id);
            DataTable dt = Select("select record_id,product_name,make_person from product_list order by record_id");
            // The product name is the file name without extension, and make_person is the user's
            // real name, not the id.
            Assert.Equal(new[] { "1|c|张三", "2|b|张三" }, dt.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)));
        }

        [Fact]
        public void StandardJuageExistsIsTrueForANewDocument()
        {
            Insert("standard_document", "file_type1,file_name", "国家标准", "GB3095.pdf");
            // False when a document of that type and file name is already stored, true for a new
            // one.
            Assert.False(ProductService.StandardJuageExists("国家标准", "GB3095.pdf"));
            Assert.True(ProductService.StandardJuageExists("国家标准", "HJ633.pdf"));
        }

        private static string Product(bool withFile)
        {
            // Each call uses a new folder; the file is written only when withFile is true, so
            // Product(false) points its row at a missing file.
            string file = Path.Combine(SiteRequest.NewFolder(), "城市预报.txt");
            if (withFile) File.WriteAllText(file, "24小时预报");
            Insert("product_list", "product_type_id,product_name,source_file_path,show_file_path", 1, "城市预报", file, "f/城市预报.pdf");
            return Select("select max(record_id) from product_list").Rows[0][0].ToString();
        }

        private static string[] Records()
        {
            return Select("select state,name from product_send_record").Rows.Cast<DataRow>().Select(r => r[0] + "|" + r[1]).ToArray();
        }

        [Fact]
        public void EmailPublishSendsTheProductAsAttachment()
        {
            string maildir = SiteRequest.NewFolder();
            // tmp, new and cur are the subfolders of a Maildir, where aiosmtpd's Mailbox handler
            // stores each message.
            foreach (string sub in new[] { "tmp", "new", "cur" }) Directory.CreateDirectory(Path.Combine(maildir, sub));
            Insert("product_email", "email_id,email_name,email_address,department", 1, "市环保局", "hbj@example.com", "唐山市气象局");
            // Only address 1 is chosen below, so this second entry must receive nothing.
            Insert("product_email", "email_id,email_name,email_address,department", 2, "其他", "other@example.com", "唐山市气象局");
            Insert("product_email_send", "email_address,email_password,department", "qxj@example.com", "code", "唐山市气象局");
            string id = Product(true), msg = null;
            using (LocalServer smtp = new LocalServer("-m aiosmtpd -n -l 127.0.0.1:{0} -c aiosmtpd.handlers.Mailbox " + maildir))
            {
                // The test's own config file gets the local server's SMTP port and is saved, so
                // the service's mail goes there.
                var config = ConfigurationManager.OpenMappedExeConfiguration(
                    new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile }, ConfigurationUserLevel.None);
                ((SmtpSection)config.GetSection("system.net/mailSettings/smtp")).Network.Port = smtp.Port;
                config.Save();
                Assert.True(_service.ProuductEmailPublic("130200x0001", "唐山市气象局", new[] { "1" }, id, ref msg), msg);
            }
            string mail = File.ReadAllText(Directory.GetFiles(Path.Combine(maildir, "new")).Single());
            Assert.Contains("To: hbj@example.com", mail);
            // The attachment carries the file's UTF-8 bytes in base64.
            Assert.Contains(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("24小时预报")), mail);
            Assert.Equal(new[] { "发送成功|邮件:市环保局 地址:hbj@example.com" }, Records());
        }

        [Fact]
        public void DiskPublishCopiesTheProductIntoTheMappedFolder()
        {
            string share = SiteRequest.NewFolder();
            string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs"));
            // net.exe on PATH: the stand-in, behind a slow wrapper that logs each call once it ends
            string net = SiteRequest.NewFolder(), log = Path.Combine(net, "net.log");
            // The script sleeps half a second and logs its arguments only afterwards, so the log
            // holds both lines when the publish returns only if the service waited for each
            // net.exe call to end.
            File.WriteAllText(Path.Combine(net, "net.exe"), "#!/bin/sh\nsleep 0.5\necho \"$@\" >> " + log + "\nexec " + stubs + "/net.exe \"$@\"\n");
            // chmod and the : separator in PATH make this test need a Unix-like system.
            Process.Start("chmod", "+x " + Path.Combine(net, "net.exe")).WaitForExit();
            Environment.SetEnvironmentVariable("PATH", net + ":" + Environment.GetEnvironmentVariable("PATH"));
            Insert("product_disk", "disk_id,disk_name,user_name,user_password,disk_address,department", 1, "共享盘", "user", "pw", share, "唐山市气象局");
            string id = Product(true), msg = null;
            Assert.True(_service.ProuductDiskPublic("130200x0001", "唐山市气象局", new[] { "1" }, id, ref msg), msg);
            Assert.Equal("24小时预报", File.ReadAllText(Path.Combine(share, "城市预报.txt")));
            Assert.Equal(new[] { "发送成功|磁盘映射:共享盘 地址:" + share }, Records());
            string[] calls = File.ReadAllLines(log);
            Assert.Equal(2, calls.Length);
            Assert.EndsWith(": /delete", calls[1]);
        }

        [Fact]
        public void FtpPublishUploadsTheProduct()
        {
            string ftpRoot = SiteRequest.NewFolder();
            Directory.CreateDirectory(Path.Combine(ftpRoot, "products"));
            string id = Product(true), msg = null;
            using (LocalServer ftp = new LocalServer("-m pyftpdlib -i 127.0.0.1 -p {0} -w -d " + ftpRoot + " -u up -P secret"))
            {
                // The FTP row is inserted inside the using so it can carry the running server's
                // port; ftp_path names the products folder made under ftpRoot.
                Insert("product_ftp", "ftp_id,ftp_name,ftp_address,ftp_path,ftp_port,user_name,user_password,department", 1, "省局", "127.0.0.1", "products", ftp.Port, "up", "secret", "唐山市气象局");
                Assert.True(_service.ProuductFtpPublic("130200x0001", "唐山市气象局", new[] { "1" }, id, ref msg), msg);
            }
            Assert.Equal("24小时预报", File.ReadAllText(Path.Combine(ftpRoot, "products", "城市预报.txt")));
            Assert.Equal(new[] { "文件上传FTP成功|ftp:省局 地址:products" }, Records());
        }

        [Fact]
        public void PublishStopsForAMissingFileOrParameter()
        {
            // This FTP row has no user name or password, yet the missing file is what stops the
            // publish.
            Insert("product_ftp", "ftp_id,ftp_name,ftp_address,ftp_path,ftp_port,department", 1, "省局", "127.0.0.1", "products", 21, "唐山市气象局");
            string id = Product(false), msg = null;
            Assert.False(_service.ProuductFtpPublic("130200x0001", "唐山市气象局", new[] { "1" }, id, ref msg));
            Assert.Equal("文件不存在！", msg);
            Assert.Equal(new[] { "文件不存在|邮件发送" }, Records());
            Assert.False(_service.ProuductEmailPublic("130200x0001", "", new[] { "1" }, id, ref msg));
            // An empty department counts as a missing parameter, reported with the second entry of
            // CodeResult.ERROR_PARAM_MISS.
            Assert.Equal(CodeResult.ERROR_PARAM_MISS[1], msg);
        }
    }
}
