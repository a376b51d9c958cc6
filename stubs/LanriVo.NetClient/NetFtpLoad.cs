// Working replacement for the maker's NetFtpLoad: input "ftp://host:port/path/file;user;password;localFile"
// downloads the file over one kept-alive connection of this handler's own, which Close ends.
using System;
using System.IO;
using System.Net;

namespace LanriVo.NetClient
{
    public class NetFtpLoad
    {
        private readonly string connectionGroup = Guid.NewGuid().ToString();
        private Uri server;
        private string returnResult = string.Empty;

        public string ReturnResult
        {
            get { return returnResult; }
        }

        public int Start(string input)
        {
            string[] inp = input.Split(new char[] { ';' });
            if (inp.Length < 4) return 0;
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(inp[0]);
            request.Method = WebRequestMethods.Ftp.DownloadFile;
            request.Credentials = new NetworkCredential(inp[1], inp[2]);
            request.KeepAlive = true;
            request.ConnectionGroupName = connectionGroup;
            using (WebResponse response = request.GetResponse())
            using (Stream source = response.GetResponseStream())
            using (FileStream target = File.Create(inp[3]))
            {
                source.CopyTo(target);
            }
            server = request.RequestUri;
            returnResult = inp[3];
            return 1;
        }

        public int Close()
        {
            if (server != null) ServicePointManager.FindServicePoint(server).CloseConnectionGroup(connectionGroup);
            server = null;
            return 1;
        }
    }
}
