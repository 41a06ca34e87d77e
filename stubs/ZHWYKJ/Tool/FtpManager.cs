// Stand-in for the maker's ZHWYKJ.Tool.FtpManager, which can't be had here: uploads a file by FTP
// (System.Net.FtpWebRequest) to ftp://address:port/path/.
using System;
using System.IO;
using System.Net;

namespace ZHWYKJ.Tool
{
    public class FtpManager
    {
        private readonly string _address;
        private readonly int _port;
        private readonly string _path;
        private readonly string _user;
        private readonly string _password;

        public FtpManager(string address, int port, string path, string user, string password)
        {
            _address = address;
            _port = port;
            _path = path;
            _user = user;
            _password = password;
        }

        /// <summary>
        /// True when the server took the file.
        /// </summary>
        public bool UploadFile(string file)
        {
            try
            {
                string folder = (_path ?? string.Empty).Trim('/', '\\');
                string uri = "ftp://" + _address + ":" + _port + "/" + (folder.Length > 0 ? folder + "/" : "") + Path.GetFileName(file);
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(uri);
                request.Method = WebRequestMethods.Ftp.UploadFile;
                request.Credentials = new NetworkCredential(_user, _password);
                request.UseBinary = true;
                byte[] content = File.ReadAllBytes(file);
                request.ContentLength = content.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(content, 0, content.Length);
                }
                using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                {
                    return response.StatusCode == FtpStatusCode.ClosingData || response.StatusCode == FtpStatusCode.FileActionOK;
                }
            }
            catch (Exception ex)
            {
                LogFile.AddErrorLog(ex);
                return false;
            }
        }
    }
}
