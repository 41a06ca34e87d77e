/*
 * Checks Utilities helpers that need no database. Colours, DataTable copying and text cutting are
 * tested on values built in place, file listing and sorting on files written to a new temp folder
 * with set times, and URL conversion after SiteRequest.Start has made that folder the site root.
 * CheckUrlFileExist is tried against an HttpListener on a free loopback port that answers one path
 * with 200 and all others with 404.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Xunit;

namespace WebSite.DAL.Tests
{
    public class UtilitiesTests
    {
        [Fact]
        public void ColourTextConvertsBothWays()
        {
            // Each component becomes two upper-case hex digits, 143 being 8F; the reverse accepts
            // lower case.
            Assert.Equal("#8F8F8F", Utilities.ConvertRgbToColor("143,143,143"));
            Assert.Equal("143,143,143", Utilities.ConvertColorToRgb("#8f8f8f"));
            // Empty or too short input gives white instead of an exception.
            Assert.Equal("255,255,255", Utilities.ConvertColorToRgb(""));
            Assert.Equal("255,255,255", Utilities.ConvertColorToRgb("#8f"));
        }

        [Fact]
        public void CopyDtGivesTextCellsWithDatesInStoredForm()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("n", typeof(int));
            dt.Columns.Add("d", typeof(DateTime));
            dt.Rows.Add(3, new DateTime(2026, 12, 1, 20, 0, 0));
            dt.Rows.Add(DBNull.Value, DBNull.Value);
            DataTable copy = Utilities.CopyDt(dt);
            // Every column of the copy is text: the DateTime in yyyy-MM-dd HH:mm:ss form and
            // DBNull as the empty string.
            Assert.Equal(typeof(string), copy.Columns["n"].DataType);
            Assert.Equal(new object[] { "3", "2026-12-01 20:00:00" }, copy.Rows[0].ItemArray);
            Assert.Equal(new object[] { "", "" }, copy.Rows[1].ItemArray);
            Assert.Empty(Utilities.CopyDt(new DataTable()).Columns);
        }

        [Fact]
        public void ColumnSplitAndSubstringCutText()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("v");
            dt.Rows.Add("1");
            dt.Rows.Add(DBNull.Value);
            dt.Rows.Add("3");
            // The DBNull cell leaves an empty slot between the commas.
            Assert.Equal("1,,3", Utilities.DataTableColumnSplit(dt, "v"));
            // The text between the first start marker and the next end marker, newlines kept; with
            // no end marker the result is empty.
            Assert.Equal("x\ny", Utilities.Substring("<a>x\ny</a><a>z</a>", "<a>", "</a>"));
            Assert.Equal("", Utilities.Substring("<a>x", "<a>", "</a>"));
        }

        [Fact]
        public void GetFieldNameGivesTheDisplayName()
        {
            Assert.Equal("温度", Utilities.GetFieldName("tem"));
            Assert.Equal("PM₂.₅", Utilities.GetFieldName("pm25_24h_value"));
            // Unknown names give an empty string.
            Assert.Equal("", Utilities.GetFieldName("unknown"));
        }

        [Fact]
        public void FileListSortsByNameAndCreationTime()
        {
            string dir = SiteRequest.NewFolder();
            string[] names = { "b.png", "9.png", "a.png", "10.png", "x.txt" };
            for (int i = 0; i < names.Length; i++)
            {
                string file = Path.Combine(dir, names[i]);
                File.WriteAllText(file, names[i]);
                // Mono on Linux takes a file's creation time from its times on disk
                File.SetCreationTime(file, new DateTime(2026, 1, 1).AddHours(i));
                File.SetLastWriteTime(file, new DateTime(2026, 1, 1).AddHours(i));
            }
            // The *.png filter leaves out x.txt.
            FileInfo[] files = Utilities.GetFileList(dir, "*.png");
            Utilities.SortAsFileNameASC(ref files);
            // Names compare as plain strings, so 10.png sorts before 9.png and digits before
            // letters.
            Assert.Equal(new[] { "10.png", "9.png", "a.png", "b.png" }, files.Select(f => f.Name));
            Utilities.SortAsFileNameDESC(ref files);
            Assert.Equal(new[] { "b.png", "a.png", "9.png", "10.png" }, files.Select(f => f.Name));
            Utilities.SortAsFileCreationTimeASC(ref files);
            // Creation order follows the hours set above: b at 0, 9 at 1, a at 2, 10 at 3.
            Assert.Equal(new[] { "b.png", "9.png", "a.png", "10.png" }, files.Select(f => f.Name));
            Utilities.SortAsFileCreationTimeDESC(ref files);
            Assert.Equal(new[] { "10.png", "a.png", "9.png", "b.png" }, files.Select(f => f.Name));
            // A missing folder gives an empty list rather than an exception.
            Assert.Empty(Utilities.GetFileList(Path.Combine(dir, "missing"), "*.png"));
        }

        [Fact]
        public void ConvertToUrlTurnsAPathUnderTheSiteIntoItsUrl()
        {
            string site = SiteRequest.Start();
            // The part after the site folder, its backslash turned into a slash, becomes the URL
            // path under the site.
            Assert.Equal("http://localhost/site/hjqx_file/a.png", Utilities.ConvertToUrl(site + "/hjqx_file\\a.png"));
        }

        [Fact]
        public void CheckUrlFileExistAsksTheServer()
        {
            using (HttpListener listener = new HttpListener())
            {
                int port = LocalServer.FreePort();
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext context;
                        // GetContext throws once the listener is disposed at the end of the using
                        // block, which ends the loop.
                        try { context = listener.GetContext(); } catch (Exception) { return; }
                        byte[] body = context.Request.Url.AbsolutePath == "/a.png" ? new byte[] { 1, 2, 3 } : new byte[0];
                        context.Response.StatusCode = body.Length > 0 ? 200 : 404;
                        context.Response.ContentLength64 = body.Length;
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                });
                // A 200 answer counts as an existing file and a 404 as missing.
                Assert.True(Utilities.CheckUrlFileExist("http://127.0.0.1:" + port + "/a.png"));
                Assert.False(Utilities.CheckUrlFileExist("http://127.0.0.1:" + port + "/b.png"));
            }
        }
    }
}
