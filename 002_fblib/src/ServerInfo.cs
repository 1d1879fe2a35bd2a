/*
 * Reads FTP site entries from config.ini in the executable's directory, connects to a chosen site
 * by downloading its bios.ini into that directory, looks up a model and its version entries in
 * bios.ini by part number, and downloads a BIOS file from the site. ConnectServer must run first.
 * It stores the site's address, directory and credentials in static fields that
 * DownloadBiosFromInternet reads, and it writes the bios.ini that GetModelInfo parses. The static
 * fields are shared by every instance in the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using Interop.belrizo;

namespace fblib
{
    public class ServerInfo
    {
        /// <summary>
        /// Capacity of each INI read buffer; the API cuts off values longer than this.
        /// </summary>
        const int MAX_PATH = 255;
        /// <summary>
        /// Static, so values set by ConnectFtpServer on one instance are seen by all. They stay
        /// empty until ConnectServer has run.
        /// </summary>
        static string m_szAddress = String.Empty;  
        static string m_szDirectory = String.Empty;
        static string m_szUserName = String.Empty;  
        static string m_szPassword = String.Empty; 

        const string FB_CONFIG_INI_FILE = "config.ini";
        const string FB_BIOS_INI_FILE = "bios.ini";

        public ServerInfo()
        {
        }

        ~ServerInfo()
        {
        }

        /// <summary>
        /// szServerInfo gets the [SERVER] entries in key order, and iDefault the stored Default
        /// index or -1.
        /// </summary>
        public void GetServerInfo(out List<string> szServerInfo, out int iDefault)
        {
            GetServerInfoFromConfigIni(out szServerInfo, out iDefault);

            return;
        }

        public bool ConnectServer(int iServerSiteIndex)
        {
            // A negative index gives false without reading config.ini. Any failure during the
            // connect, such as a WebException, reaches the caller as an exception instead of
            // false.
            if (iServerSiteIndex < 0)
            {
                return false;
            }

            try
            {
                ConnectFtpServer(iServerSiteIndex);
            }
            catch (Exception)
            {
                throw;
            }

            return true;
        }

        public void GetModelInfo(string szPartNumber, out string szModel, out List<string> szModelVerInfo)
        {
            GetModelInfoFromBiosIni(szPartNumber, out szModel, out szModelVerInfo);
            return;
        }

        public void DownloadBiosFromInternet(string szPartNumber, int iServerSiteIndex)
        {
            RetrieveBiosFromInternet(szPartNumber, iServerSiteIndex);

            return;
        }

        private void GetCurrentPath(out string currPath)
        {
            currPath = System.AppDomain.CurrentDomain.BaseDirectory;  // 获取当前可执行文件所在路径
        }

        private void GetServerInfoFromConfigIni(out List<string> szServerInfo, out int iDefault)
        {
            int i = 0;
            string szPath = String.Empty;
            string szIndex = String.Empty;
            StringBuilder sb = new StringBuilder(MAX_PATH);
            List<string> SIList = new List<string>();

            GetCurrentPath(out szPath);

            szPath += FB_CONFIG_INI_FILE;

            // Reads [SERVER] keys 0, 1, 2 and so on, and stops at the first missing or empty key.
            // With keys 0, 1 and 3 present, only two sites are returned.
            while (true)
            {
                szIndex = i.ToString();

                NativeKernel32Api.GetPrivateProfileString("SERVER", szIndex, "", sb, MAX_PATH, szPath); 

                if (sb.Length == 0)
                {
                    break;
                }

                SIList.Add(sb.ToString());

                i++;

                szIndex = String.Empty;
            }

            //get the default server site.
            NativeKernel32Api.GetPrivateProfileString("SERVER", "Default", "", sb, MAX_PATH, szPath);
            if (sb.Length != 0)
            {
                // int.Parse throws if Default is not a number. A missing Default gives -1, which
                // ConnectServer would reject.
                i = int.Parse(sb.ToString());
            }
            else
            { 
                i = -1;
            }

            szServerInfo = SIList;
            iDefault = i;
        }

        private void RetrieveBiosFromInternet(string szPartNumber, int iServerSiteIndex)
        {
            string szPath = String.Empty;
            String szDownloadFileName = String.Empty;
            String szUriConnection = String.Empty;

            GetCurrentPath(out szPath);

            // Without an address and directory stored by ConnectServer, the method returns without
            // downloading or reporting anything.
            if (String.IsNullOrEmpty(m_szAddress) || String.IsNullOrEmpty(m_szDirectory))
            {
                return;
            }

            szDownloadFileName = szPartNumber.ToLower() + "." + iServerSiteIndex.ToString();

            szUriConnection = "ftp://" + m_szAddress + m_szDirectory + "//" + szDownloadFileName;

            Uri ftpUri = new Uri(szUriConnection);
            if (ftpUri.Scheme != Uri.UriSchemeFtp)
                return;

            FtpWebRequest reqFTP = (FtpWebRequest)FtpWebRequest.Create(szUriConnection);
            reqFTP.Method = WebRequestMethods.Ftp.DownloadFile;
            reqFTP.Credentials = new NetworkCredential(m_szUserName, m_szPassword);
            reqFTP.KeepAlive = true;
            reqFTP.UseBinary = true;
            reqFTP.Proxy = null;
            // Active mode, no proxy and binary transfer, the same settings ConnectFtpServer uses.
            reqFTP.UsePassive = false;

            try
            {
                using FtpWebResponse respFTP = (FtpWebResponse)reqFTP.GetResponse();
                using Stream respStream = respFTP.GetResponseStream();

                // FileMode.Create replaces any file of the same name in the base directory.
                using var fs = new FileStream(szPath + szDownloadFileName, FileMode.Create);
                int bs = 2048;
                byte[] buffer = new byte[bs];
                // Copies in 2048-byte chunks until Read returns 0 at the end of the stream.
                int readCount = respStream.Read(buffer, 0, bs);
                while (readCount > 0)
                {
                    fs.Write(buffer, 0, readCount);
                    readCount = respStream.Read(buffer, 0, bs);
                }
                fs.Close();

                respFTP.Close();
            }
            catch (WebException)
            {
                throw;
            }
        }

        private void ConnectFtpServer(int iServerSiteIndex)
        {
            string szLocalPath = String.Empty;
            string szFilePath = String.Empty;
            string szIndex = String.Empty;
            StringBuilder sbAddress = new StringBuilder(MAX_PATH);
            StringBuilder sbDirectory = new StringBuilder(MAX_PATH);
            StringBuilder sbUserName = new StringBuilder(MAX_PATH);
            StringBuilder sbPassword = new StringBuilder(MAX_PATH);

            GetCurrentPath(out szLocalPath);

            szFilePath = szLocalPath + FB_CONFIG_INI_FILE;

            szIndex = iServerSiteIndex.ToString();

            // The section name is the site index, for example [1] for site 1. A missing key reads
            // as an empty string.
            NativeKernel32Api.GetPrivateProfileString(szIndex, "Address", "", sbAddress, MAX_PATH, szFilePath);
            NativeKernel32Api.GetPrivateProfileString(szIndex, "Directory", "", sbDirectory, MAX_PATH, szFilePath);
            NativeKernel32Api.GetPrivateProfileString(szIndex, "Username", "", sbUserName, MAX_PATH, szFilePath);
            NativeKernel32Api.GetPrivateProfileString(szIndex, "Password", "", sbPassword, MAX_PATH, szFilePath);

            // The chosen site is stored as Default before any download, so it is kept even if the
            // transfer then fails.
            NativeKernel32Api.WritePrivateProfileString("SERVER", "Default", szIndex, szFilePath);

            //create the ftp connect
            m_szAddress = sbAddress.ToString();
            m_szDirectory = sbDirectory.ToString();
            m_szUserName = sbUserName.ToString();
            m_szPassword = sbPassword.ToString();
            // bios.ini is saved into the base directory, replacing any earlier copy, and
            // GetModelInfo reads that local file.
            string szUriConnection = "ftp://" + sbAddress.ToString() + sbDirectory.ToString() + "//" + FB_BIOS_INI_FILE;
            Uri ftpUri = new Uri(szUriConnection);
            if (ftpUri.Scheme != Uri.UriSchemeFtp)
                return;

            FtpWebRequest request = (FtpWebRequest)FtpWebRequest.Create(szUriConnection);
            request.Method = WebRequestMethods.Ftp.DownloadFile;
            request.Credentials = new NetworkCredential(sbUserName.ToString(), sbPassword.ToString());
            request.KeepAlive = true;
            request.UseBinary = true;
            request.Proxy = null;
            request.UsePassive = false;
            try
            {
                using FtpWebResponse respFTP = (FtpWebResponse)request.GetResponse();
                using Stream respStream = respFTP.GetResponseStream();

                using var fs = new FileStream(szLocalPath + FB_BIOS_INI_FILE, FileMode.Create);
                int bs = 2048;
                byte[] buffer = new byte[bs];
                int readCount = respStream.Read(buffer, 0, bs);
                while (readCount > 0)
                {
                    fs.Write(buffer, 0, readCount);
                    readCount = respStream.Read(buffer, 0, bs);
                }
                fs.Close();

                respFTP.Close();
            }
            catch (WebException)
            {
                throw;
            }
        }

        private void GetModelInfoFromBiosIni(string szPartNumber, out string szModel, out List<string> szModelVerInfo)
        {
            int i = 0;
            string szPath = String.Empty;
            string szIndex = String.Empty;
            StringBuilder sb = new StringBuilder(MAX_PATH);
            List<string> MVIList = new List<string>();

            GetCurrentPath(out szPath);

            szPath += FB_BIOS_INI_FILE;

            // The section is named by the part number exactly as given. NAME holds the model name,
            // and keys 0, 1, 2 and so on hold version entries, read until the first missing one.
            NativeKernel32Api.GetPrivateProfileString(szPartNumber, "NAME", "", sb, MAX_PATH, szPath);
            szModel = sb.ToString();

            while (true)
            {
                szIndex = i.ToString();

                NativeKernel32Api.GetPrivateProfileString(szPartNumber, szIndex, "", sb, MAX_PATH, szPath);

                if (sb.Length == 0)
                {
                    break;
                }

                MVIList.Add(sb.ToString());

                i++;

                szIndex = String.Empty;
            }

            // With no version entries, szModel is set to empty even if NAME was found, and the
            // list is null rather than empty, so callers must check for null.
            if (MVIList.Count() <= 0)
            {
                szModelVerInfo = null;
                szModel = String.Empty;
                return;
            }

            szModelVerInfo = MVIList;
        }
    }
}
