// 替身: TriL.Astraea 的 FtpClient (FTP 客户端), 交给框架的 FtpWebRequest 完成.
// 成功时状态为 FtpStatusCode.CommandOK.
using System;
using System.IO;
using System.Net;

namespace TriL.Astraea
{
    /// <summary>
    /// FTP 客户端
    /// </summary>
    public class FtpClient
    {
        private readonly string root;
        private readonly NetworkCredential credential;

        public FtpClient(string host, string port, string userName, string password)
        {
            root = string.Format("ftp://{0}:{1}/", host, port);
            credential = new NetworkCredential(userName, password);
        }

        /// <summary>
        /// 逐级建立远程文件夹 (已存在的不算错误)
        /// </summary>
        public void MakeDir(string remoteDirectory, out FtpStatusCode status, out string response)
        {
            status = FtpStatusCode.CommandOK;
            response = string.Empty;
            string path = string.Empty;
            foreach (string part in RemotePath(remoteDirectory).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                path += part + "/";
                FtpWebRequest request = CreateRequest(path, WebRequestMethods.Ftp.MakeDirectory);
                try
                {
                    using (FtpWebResponse reply = (FtpWebResponse)request.GetResponse())
                    {
                        response = reply.StatusDescription;
                    }
                }
                catch (WebException e) when (e.Response is FtpWebResponse reply)
                {
                    status = reply.StatusCode;
                    response = reply.StatusDescription;
                }
            }
        }

        /// <summary>
        /// 上传文件; transferred 为已传的字节数
        /// </summary>
        public void Upload(FileInfo file, string remoteFile, ref long transferred, out FtpStatusCode status, out string response)
        {
            FtpWebRequest request = CreateRequest(RemotePath(remoteFile), WebRequestMethods.Ftp.UploadFile);
            try
            {
                using (FileStream input = file.OpenRead())
                using (Stream output = request.GetRequestStream())
                {
                    byte[] buffer = new byte[8192];
                    int n;
                    while ((n = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, n);
                        transferred += n;
                    }
                }
                using (FtpWebResponse reply = (FtpWebResponse)request.GetResponse())
                {
                    status = FtpStatusCode.CommandOK;
                    response = reply.StatusDescription;
                }
            }
            catch (WebException e)
            {
                status = (e.Response as FtpWebResponse)?.StatusCode ?? FtpStatusCode.Undefined;
                response = e.Message;
            }
        }

        /// <summary>
        /// 每个请求各自连接, 无需关闭
        /// </summary>
        public void Close()
        {
        }

        private static string RemotePath(string path)
        {
            return (path ?? string.Empty).Replace('\\', '/').TrimStart('/');
        }

        private FtpWebRequest CreateRequest(string path, string method)
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(root + path);
            request.Method = method;
            request.Credentials = credential;
            request.UseBinary = true;
            request.KeepAlive = false;
            return request;
        }
    }
}
