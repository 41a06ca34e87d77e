/*
 * Test scaffolding shared by the DAL tests. DbTest deletes the database file and rebuilds it from
 * schema.sql before every test, then offers parameterised insert and select helpers; SiteRequest
 * points the ASP.NET application paths and HttpContext.Current at a new temp folder; LocalServer
 * starts python3 on a free loopback port and waits until it accepts connections. Parallel runs are
 * disabled because all tests share one database file and process-wide state.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using WebSite.Model;
using Xunit;
using ZHWYKJ.Database;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WebSite.DAL.Tests
{
    /// <summary>
    /// The test database: made anew from src/schema.sql for each test, rows put in with parameters.
    /// </summary>
    public abstract class DbTest
    {
        /// <summary>
        /// The database file is the text between the first and second '=' of the connection string;
        /// deleting a missing file is not an error, and the schema then runs as one batch from the
        /// output folder.
        /// </summary>
        protected DbTest()
        {
            File.Delete(SysSetting.DbConnectionString.Split('=')[1]);
            Assert.True(Helper().ExecuteNonQuery(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql"))));
        }

        private static DBHelperSqlServer Helper()
        {
            return new DBHelperSqlServer(SysSetting.DbConnectionString, true);
        }

        private static SqlParameter[] Parameters(object[] values)
        {
            // Values become @p0, @p1 and so on by position, and null becomes DBNull.Value so it is
            // written as SQL NULL.
            return values.Select((v, i) => new SqlParameter("@p" + i, v ?? DBNull.Value)).ToArray();
        }

        protected static void Insert(string table, string columns, params object[] values)
        {
            // The placeholders match the names Parameters gives, so columns must name exactly as
            // many columns as there are values, in the same order.
            string names = string.Join(",", values.Select((v, i) => "@p" + i));
            Assert.True(Helper().ExecuteNonQuery("insert into " + table + "(" + columns + ") values(" + names + ")", Parameters(values)));
        }

        protected static DataTable Select(string sql, params object[] values)
        {
            // The SQL refers to its arguments as @p0, @p1 and so on, in order.
            return Helper().ExecuteSelectCommand(sql, Parameters(values));
        }
    }

    /// <summary>
    /// The site's part in a request: the application paths and HttpContext.Current over a folder.
    /// </summary>
    public class SiteRequest : SimpleWorkerRequest
    {
        private readonly string _folder;

        /// <summary>
        /// A request for default.aspx with no query, its output discarded.
        /// </summary>
        private SiteRequest(string folder) : base("default.aspx", "", TextWriter.Null)
        {
            _folder = folder;
        }

        public override string MapPath(string path)
        {
            // Leading '~' and '/' are dropped before joining, so ~/hjqx_file maps to the folder's
            // hjqx_file.
            return _folder + "/" + path.TrimStart('~', '/');
        }

        public static string Start()
        {
            // the site reads its settings at its start; System.Web then takes over the config system
            GC.KeepAlive(SysSetting.DbConnectionString);
            string folder = NewFolder();
            // The site root is set as virtual path / over the new folder before the context is
            // created from the request.
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", folder);
            HttpContext.Current = new HttpContext(new SiteRequest(folder));
            return folder;
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "dal-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }

    /// <summary>
    /// A server from Debian's packages, run on a free port of 127.0.0.1 for one test.
    /// </summary>
    public sealed class LocalServer : IDisposable
    {
        private readonly Process _process;
        public readonly int Port;

        /// <param name="arguments">python3 arguments, {0} standing for the port</param>
        public LocalServer(string arguments)
        {
            Port = FreePort();
            _process = Process.Start(new ProcessStartInfo("/usr/bin/python3", string.Format(arguments, Port))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            // Output and error are read asynchronously so python3 never blocks on a full pipe.
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            // Tries a TCP connection up to 100 times 100 ms apart, about ten seconds, returning at
            // the first success and closing the probe at once.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", Port)) return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new TimeoutException("server did not start: " + arguments);
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free port, which is read back before the listener
            // stops so the caller can bind it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            _process.Kill();
            // Waits at most five seconds for the killed process to exit.
            _process.WaitForExit(5000);
        }
    }
}
