/*
 * Downloads a server's patch index over HTTP and returns its lines, one patch file name per line.
 * The constructor fixes the base address that GetPatchFileList appends the index file name to, and
 * the https variant also sets a process-wide certificate policy. The class also holds a request
 * that is built lazily as a JSON POST on first use and filled by WriteRequest. Two helpers turn a
 * file into Base64 text and back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace RDMSSystemEngine.Classes
{
    public class UpdateManager
    {
        private string _url;

        private HttpWebRequest _httpRequest;

        private HttpWebRequest HttpRequest
        {
            get
            {
                // Cached after the first access, so every later use, including the length and body
                // set in WriteRequest, goes to the same request. The setter can replace or clear
                // it.
                if (_httpRequest != null)
                    return _httpRequest;

                _httpRequest = (HttpWebRequest)WebRequest.Create(_url);
                _httpRequest.Method = "POST";
                _httpRequest.AuthenticationLevel = System.Net.Security.AuthenticationLevel.MutualAuthRequested;
                _httpRequest.ContentType = "application/json";

                return _httpRequest;
            }
            set { _httpRequest = value; }
        }

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Initialize Object
        /// </summary>
        /// <param name="useHttps">TRUE - for https; FALSE - for http</param>
        /// <param name="url">"host.domain" for http ; "host.domain:port" for https</param>
        public UpdateManager(string url, bool useHttps = false)
        {
            _url = (useHttps ? "https://" : "http://") + url;
            // ServicePointManager is static, so this policy applies to all later web requests in
            // the process, not only to this instance.
            System.Net.ServicePointManager.CertificatePolicy = new TrustAllCertificatePolicy();
        }

        public UpdateManager(string url)
        {
            // Unlike the https constructor, this one leaves the process certificate policy
            // untouched.
            _url = "http://" + url;
        }

        public List<string> GetPatchFileList(bool isAdmin)
        {
            var patchFileNames = new List<string>();
            try
            {
                log.Info("Try get update List...");
                // GetTempFileName creates an empty file, so the download writes over an existing
                // path.
                var tempFile = Path.GetTempFileName();
                
                // download the index file
                var downloadSuccessfull = false;
                // A null proxy sends the download straight to the server, ignoring system proxy
                // settings.
                using (var httpWebClient = new WebClient { Proxy = null })
                {
                    try
                    {
                        // A failed download is swallowed, leaving the list empty rather than
                        // throwing.
                        httpWebClient.DownloadFile(_url + (isAdmin ? "/indexadmin.msp" : "/indexclient.msp"), tempFile);
                        downloadSuccessfull = true;
                    }
                    catch
                    {
                        // ignored
                    }
                }

                // Loading the check file
                if (downloadSuccessfull)
                {
                    using (var fileStream = File.OpenRead(tempFile))
                    {
                        // Byte order marks are honoured, with UTF-8 otherwise. Every line, blank
                        // ones too, becomes an entry.
                        using (var streamReader = new StreamReader(fileStream, Encoding.UTF8, true, 128))
                        {
                            String line;
                            while ((line = streamReader.ReadLine()) != null)
                            {
                                patchFileNames.Add(line);
                            }
                        }
                    }
                }

                // delete file
                File.Delete(tempFile);
            }
            catch (Exception ex)
            {
                log.Error(MethodBase.GetCurrentMethod().DeclaringType.Name, ex);
                // If reading fails part way, the names read so far are returned.
                return patchFileNames;
            }

            return patchFileNames;
        }

        void WriteRequest(String postData)
        {
            // ContentLength counts characters, which matches the bytes written for ASCII-only
            // text, since ASCII writes one byte per character.
            HttpRequest.ContentLength = postData.Length;
            var writeStream = new StreamWriter(HttpRequest.GetRequestStream(), Encoding.ASCII);
            writeStream.Write(postData);
            writeStream.Close();
        }

        string EncodeFileToBase64String(string inputFileName)
        {
            byte[] file;
            FileStream fileStream;

            try
            {
                // load file to fileStream
                fileStream = new FileStream(inputFileName, FileMode.Open, FileAccess.Read);
                // The whole file is held in memory. A missing or unreadable file is logged and
                // yields null.
                file = new byte[fileStream.Length];
                fileStream.Read(file, 0, (Int32)fileStream.Length);
                fileStream.Close();
            }
            catch (Exception ex)
            {
                log.Error(MethodBase.GetCurrentMethod().DeclaringType.Name, ex);
                return null;
            }


            try
            {
                return Convert.ToBase64String(file, 0, file.Length);
            }
            catch (Exception ex)
            {
                log.Error(MethodBase.GetCurrentMethod().DeclaringType.Name, ex);
                return null;
            }
        }

        bool WriteFileFromBase64String(string base64String, string outputFileName)
        {
            byte[] file;
            try
            {
                // Null or empty input writes nothing and returns false. Malformed Base64 is logged
                // and also returns false.
                if (!string.IsNullOrEmpty(base64String))
                    file = Convert.FromBase64String(base64String);
                else
                    return false;
            }

            catch (Exception ex)
            {
                log.Error(MethodBase.GetCurrentMethod().DeclaringType.Name, ex);
                return false;
            }

            // create a file so we can start writing to it
            FileStream fileStream;
            try
            {
                // FileMode.Create replaces an existing file of that name.
                fileStream = new FileStream(outputFileName, FileMode.Create, FileAccess.Write);
                fileStream.Write(file, 0, file.Length);
                fileStream.Close();

                return true;
            }
            catch (Exception ex)
            {
                log.Error(MethodBase.GetCurrentMethod().DeclaringType.Name, ex);
                return false;
            }
        }
    }

    public class TrustAllCertificatePolicy : System.Net.ICertificatePolicy
    {
        public TrustAllCertificatePolicy()
        {
        }

        public bool CheckValidationResult(ServicePoint sp, X509Certificate cert, WebRequest req, int problem)
        {
            // Accepts a certificate only when the reported problem code is zero.
            return problem == 0;
        }
    }
}
