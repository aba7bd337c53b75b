/*
 * Fetches an update description over HTTP and turns it into an Upgrade list, which is delivered
 * through the EventParse event. CheckForUpdate hashes the local XML copy, or an empty string when
 * there is no copy. It builds randomised, hash-suffixed User-Agent and Alririo values and hands
 * them to GetPlatformInfo, which starts an asynchronous GET carrying a RequestState with the local
 * path. RespCallback then reads the ALURC response header: for 0 or 2 it reads the body, unzips it
 * if it is gzip-encoded and overwrites the local file; for 1 it rereads the existing local file.
 * The text is loaded as XML, and ParseXML turns each child of the Application element into an
 * UpgradeItem; handled failures report code -1 through the same event.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Security.Cryptography;
using System.Xml;
using System.IO.Compression;
using System.Globalization;
using updater.misc;
namespace updater
{
    class GetDriverXML
    {
        /// <summary>
        /// Payload of EventParse: errCode 0 with the parsed Upgrade on success, or -1 with a null
        /// Upgrade on every failure path in this class.
        /// </summary>
        public class GetAndParseXMLArgs : EventArgs
        {
            public readonly Upgrade alDiffItem;
            public readonly int errCode;
            public GetAndParseXMLArgs(int err, Upgrade result)
            {
                alDiffItem = result;
                errCode = err;
            }
        }
        /// <summary>
        /// Per-instance lock taken around SaveToFile in the callback, so two responses handled by
        /// the same object do not write the local file at once; separate instances do not share it.
        /// </summary>
        private Object thisLock = new Object();
        /// <summary>
        /// Static, so the last decoded response text is shared by every GetDriverXML instance; it
        /// is overwritten on each successful body read and then copied into the callback's local
        /// szXmlText.
        /// </summary>
        private static string result_str = string.Empty;
        private static System.Globalization.CultureInfo stCultureInfo_enUS = new CultureInfo("en-US", false);

        public delegate void GetAndParseXMLHandler(GetAndParseXMLArgs e);
        /// <summary>
        /// Raised from RespCallback or SaveToFile on the thread that completes the web request, not
        /// the caller's thread; it is invoked without a null check, so a handler must be attached
        /// before CheckForUpdate runs.
        /// </summary>
        public event GetAndParseXMLHandler EventParse;

        /// <summary>
        /// Sent as the RT header and as the first characters of the Alririo value; GetPlatformInfo
        /// appends the SN query only when RT is "1".
        /// </summary>
        public const string szClientVersion = "1";
        /// <summary>
        /// Largest number of bytes requested by each Read call in ReadAllBytesFromStream.
        /// </summary>
        private const int buffer_size = 100;


        // retval=0 http get info success.
        // retval=-1 http get info failed.
        // retval=-3 szUserAgent or szAlririo is empty.
        public int CheckForUpdate(string URL, string LocalPath)
        {            
            string _szCurrentVersion = string.Empty;
            string _szXmlFileHash = string.Empty;
            string _szErrMsg = string.Empty;
            string _szReSeq = string.Empty;

            // The hash of the current local copy is embedded in the Alririo header, so the request
            // carries a fingerprint of the XML already on disk; it is 40 uppercase hex characters
            // in either branch.
            if (System.IO.File.Exists(LocalPath) == true)
            {
                GetFileSHA1HashCode(LocalPath, ref _szXmlFileHash);
            }
            else //if file not exist, then treat as file is empty
            {
                // Hashing "" yields the same 20-byte shape as a real file hash, which keeps the
                // length of Alririo fixed.
                byte[] Code = GetStringSHA1HashCode("");
                // Formats each of the 20 hash bytes as two uppercase hex digits, the same layout
                // that GetFileSHA1HashCode produces.
                for (int i = 0; i < Code.Length; ++i)
                {
                    _szXmlFileHash += string.Format("{0:X2}", Code[i]);
                }
            }
            // Both header values are rebuilt with fresh random parts on each call, so successive
            // requests generally carry different strings.
            string _szUserAgent = BuildStr_UserAgent(UpdaterEnvironment.Version);
            string _szAlririo = BuildStr_Alririo(_szXmlFileHash, UpdaterEnvironment.SN, szClientVersion);
            if (_szUserAgent == string.Empty || _szAlririo == string.Empty)
            {
                LogtoFile.WriteLog(string.Empty, 0, "szUserAgent or szAlririo is empty.", string.Empty);
                return -3;
            }
            //0,success; otherwise, means HTTP GET failed.
            return GetPlatformInfo(URL, _szUserAgent, _szAlririo, UpdaterEnvironment.SN ,szClientVersion, LocalPath,UpdaterEnvironment.FUBDLR,out _szErrMsg, out _szReSeq);
        }

        /// <summary>
        /// Builds version + "_1" + 8 random hex digits + 10 hex digits taken from the SHA1 of that
        /// same prefix followed by the fixed "*ALU" suffix. For example, a version V with random
        /// values 0x1A2B and 0x03C4 gives V_11A2B03C4 followed by 10 hash digits, 20 characters
        /// longer than V.
        /// </summary>
        private string BuildStr_UserAgent(string _szCurrentVersion)
        {
            // A version without the ALU prefix is replaced by UpdaterEnvironment.Version, which is
            // also the value CheckForUpdate passes in.
            if (_szCurrentVersion.StartsWith("ALU") == false)
            {
                _szCurrentVersion = UpdaterEnvironment.Version;
            }
            // Random.Next(65535) returns 0 to 65534, and X4 pads each value to exactly four hex
            // digits, so the random part is always 8 characters.
            Random random = new Random();
            int maxValue = 65535; //get max value from 16bit  
            String szFirstDigit = string.Format("{0:X4}", random.Next(maxValue));//generate first random digit
            String szSecondDigit = string.Format("{0:X4}", random.Next(maxValue));//generate second random digit
            String szRamdomContent = szFirstDigit + szSecondDigit;
            byte[] hash = GetStringSHA1HashCode(_szCurrentVersion + "_1" + szRamdomContent + "*ALU");
            string newstr = string.Empty;
            // Only the first 5 of the 20 hash bytes are kept, which gives 10 hex characters.
            for (int i = 0; i < 5; i++)
            {
                newstr = newstr + string.Format("{0:X2}", hash[i]);
            }

            string szUserAgent = _szCurrentVersion + "_1" + szRamdomContent + newstr;
            return szUserAgent;
        }
        /// <summary>
        /// The result is client version + local file hash + 7 random hex digits + 10 hex digits
        /// from a SHA1 over those parts plus SN and RT; SN and RT go into the hash but not into the
        /// text. With szClientVersion "1" and a 40-character file hash, the value is 1 + 40 + 7 +
        /// 10 = 58 characters.
        /// </summary>
        private string BuildStr_Alririo(string _szXmlFileHash, string _szSN, string _szRT)
        {
            string szAlririo = string.Empty;
            Random random = new Random();
            int maxValue = 65535; //get max value from 16bit  
            string szFirstDigit = string.Format("{0:X4}", random.Next(maxValue));//generate first random digit
            string szSecondDigit = string.Format("{0:X4}", random.Next(maxValue));//generate second random digit
            string szRamdomContent = szFirstDigit + szSecondDigit;   //product 8byte ramdom content
            // Dropping the first character leaves 7 of the 8 random hex digits; the hash below is
            // computed over the shortened string, so the hash and the output must stay in step.
            szRamdomContent = szRamdomContent.Substring(1);
            byte[] hash = GetStringSHA1HashCode(szClientVersion + _szXmlFileHash + szRamdomContent + _szSN + _szRT);
            string newstr = string.Empty;
            for (int i = 0; i < 5; i++)
            {
                newstr = newstr + string.Format("{0:X2}", hash[i]);
            }
            szAlririo = szClientVersion + _szXmlFileHash + szRamdomContent + newstr;
            return szAlririo;
        }

        /// <summary>
        /// Streams the whole file through SHA1 and writes 40 uppercase hex characters into
        /// szHashCode; it returns true whenever it returns, and open or read errors propagate to
        /// the caller as exceptions.
        /// </summary>
        private bool GetFileSHA1HashCode(string szFilename, ref string szHashCode)
        {
            FileStream file = new FileStream(szFilename, FileMode.Open, FileAccess.Read);
            HashAlgorithm algorithm = HashAlgorithm.Create("SHA1");
            byte[] hash = algorithm.ComputeHash(file);
            szHashCode = string.Empty;
            foreach (byte aChar in hash)
            {
                szHashCode += String.Format("{0:X2}", aChar);
            }
            file.Close();
            return true;
        }

        /// <summary>
        /// Encodes with ASCII, so any non-ASCII character is hashed as '?' and different non-ASCII
        /// inputs can give the same hash.
        /// </summary>
        private byte[] GetStringSHA1HashCode(string szInString)
        {
            System.Text.ASCIIEncoding AE = new ASCIIEncoding();
            byte[] bytes = AE.GetBytes(szInString);
            HashAlgorithm algorithm = HashAlgorithm.Create("SHA1");
            byte[] hash = algorithm.ComputeHash(bytes);
            return hash;
        }

        /// <summary>
        /// Configures and starts an asynchronous GET. It returns 0 once BeginGetResponse has been
        /// issued, or -1 if setup or the start failed; the response is handled in RespCallback with
        /// a RequestState that carries the request and the local XML path.
        /// </summary>
        private int GetPlatformInfo(string _szUrl, string _szUserAgent, string _szAlririo, string _szSN, string _szReqType,string _szLocalXmlInfoPath,string _FUBDLR, out string _szErrMsg, out string _szReSeq)
        {
            string szUAComment = string.Empty;
            // SN goes into the query only for RT "1" and a URL that has no query yet. For example,
            // with RT "1" a URL ending in /list becomes /list?SN=<serial>, while a URL already
            // containing '?' is used unchanged.
            if (_szReqType != null && !_szUrl.Contains("?") && _szReqType == "1")
                szUAComment = "?SN=" + _szSN ;
            Uri uri;
            if (szUAComment != string.Empty)
                uri = new Uri(_szUrl + szUAComment);
            else
                uri = new Uri(_szUrl);
            _szErrMsg = string.Empty;
            _szReSeq = string.Empty;
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(uri);
                                               
                                
                //keep a reference to this req
                RequestState rsRequestState = new RequestState();
                // The callback receives only this object, so the local path must be stored here
                // for the callback to know where to save or read the XML.
                rsRequestState.Request = req;
                rsRequestState._szLocalPath = _szLocalXmlInfoPath;

                // set the User Agent header
                req.UserAgent = _szUserAgent;

                // set the headers
                req.Headers.Set("Alririo", _szAlririo);
                // SN and RT are also sent as headers, even when SN is already in the query string.
                req.Headers.Set("SN", _szSN);
                req.Headers.Set("RT", _szReqType);

                LogtoFile.WriteLog(string.Empty, 0, "Alririo: " + _szAlririo, "GetPlatformInfo()");
                LogtoFile.WriteLog(string.Empty, 0, "SN: " + _szSN , "GetPlatformInfo()");
                LogtoFile.WriteLog(string.Empty, 0, "RT: " + _szReqType, "GetPlatformInfo()");

                //SEND FUB
                if (_szUrl.IndexOf("ALU_APP") == -1)
                {
                    try
                    {
                        if (_FUBDLR != string.Empty)
                        {
                            req.Headers.Set("FUBDLR", _FUBDLR);
                        }
                    }
                    catch (Exception e)
                    {
                        LogtoFile.WriteLog(string.Empty, 0, "build FUBDLR failed: " + e.ToString(), string.Empty);
                        return -1;
                    }
                }

                req.KeepAlive = true;
                req.Headers.Set("Pragma", "no-cache");
                req.Timeout = 30000; //30Seconds
                req.Method = "GET";

                //start the asynchronous request
                LogtoFile.WriteLog(string.Empty, (int)LogLevel.ERROR, "call BeginGetResponse", "GetPlatformInfo()");
                // Returns at once; RespCallback runs when the response or an error becomes
                // available, possibly on another thread.
                req.BeginGetResponse(new AsyncCallback(RespCallback), rsRequestState);

                return 0; //success
            }
            catch (WebException ex)
            {
                // Exceptions here come from request creation, header setup or starting the call;
                // EventParse is not raised, so the caller learns of the failure only from -1.
                LogtoFile.WriteLog("exception: ", (int)LogLevel.ERROR, ex.ToString(), "GetPlatformInfo()");
                return -1; //fail
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog("exception: ", (int)LogLevel.ERROR, ex.ToString(), "GetPlatformInfo()");
                return -1; //fail
            }


        }



        /// <summary>
        /// Completes the request; each handled outcome ends in exactly one EventParse call: -1 for
        /// failures, raised here or inside SaveToFile, or 0 with the parsed Upgrade on success.
        /// </summary>
        private void RespCallback(IAsyncResult ar)
        {
            LogtoFile.WriteLog(string.Empty, (int)LogLevel.ERROR, "Enter RespCallback", "RespCallback()");
            RequestState rs = null;
            // Declared outside the try so the WebException handler can close a response that was
            // obtained before the error.
            HttpWebResponse resp = null; 
            Stream responseStream = null;
            WebRequest req;
            try
            {
                //grab the custom state object
                rs = (RequestState)(ar.AsyncState);
                req = (WebRequest)(rs.Request);
                // EndGetResponse rethrows transport errors and HTTP error statuses as
                // WebException, so the catch below handles most failures.
                resp = (HttpWebResponse)req.EndGetResponse(ar);
                responseStream = resp.GetResponseStream();

                rs.ResponseStream = responseStream;

            }
            catch (WebException e)
            {
                if(resp != null) resp.Close();
                // For a protocol error the response travels on the exception; it is closed here to
                // release the connection.
                if (e.Response != null) e.Response.Close();
                LogtoFile.WriteLog(string.Empty, (int)LogLevel.ERROR, e.ToString(), "RespCallback()");
                EventParse(new GetAndParseXMLArgs(-1, null));
                return;
            }


            // Success statuses other than 200 that did not throw, such as 204, are rejected here.
            int status = (int)resp.StatusCode;

            if (status != (int)HttpStatusCode.OK)
            {
                LogtoFile.WriteLog(string.Empty, (int)LogLevel.ERROR, "Http error. HttpReturnCode.." + status, "RespCallback()");
                EventParse(new GetAndParseXMLArgs(-1, null));
                responseStream.Close();
            }
            else
            {
                // First-boot reporting runs only when FUBDLR is set and the local path contains
                // fp.xml, and it happens before the body or ALURC is checked.
                if (UpdaterEnvironment.FUBDLR != string.Empty && rs._szLocalPath.Contains("fp.xml")) 
                {
                    Analytics analytics = new Analytics();
                    analytics.ALUGAReport("FUB", UpdaterEnvironment.Model, "Count", UpdaterEnvironment.GAKeyDim, UpdaterEnvironment.GAShost, UpdaterEnvironment.GASaccount);
                    Report report = new Report();
                    report.AddFPToResult(new Result(string.Empty, string.Empty, "User behavior", string.Empty, "0", "Send FUB at the first boot"));
                    report.SendReport();
                }

                string szXmlText = string.Empty;
                string _szErrXmlText = string.Empty;

                string _szXmlInfoPath = rs._szLocalPath;


                // ALURC decides where the XML comes from: a missing or unknown value fails, 0 or 2
                // take the body, and 1 rereads the local file.
                if (resp.Headers.Get("ALURC") == null)
                {
                    responseStream.Close();
                    LogtoFile.WriteLog(string.Empty, (int)LogLevel.ERROR, "ALURC is null ", "RespCallback()");
                    EventParse(new GetAndParseXMLArgs(-1, null));    
                    return;
                }
                else if (resp.Headers["ALURC"] == "0" || resp.Headers["ALURC"] == "2")
                {

                    // ContentLength is -1 when the server sends no length; that value passes this
                    // check and the stream is read to its end, so only an explicit zero length
                    // fails.
                    int length = (int)resp.ContentLength;
                    if (length == 0)
                    {
                        responseStream.Close();
                        LogtoFile.WriteLog(string.Empty, (int)LogLevel.ERROR, "No content", "RespCallback()");
                        EventParse(new GetAndParseXMLArgs(-1, null));
                        return;
                    }
                    else //has update,perform update
                    {

                        Encoding encoder = System.Text.Encoding.UTF8;
                        byte[] bytes;
                        try
                        {
                            // Reads the compressed or plain body fully into memory before any
                            // decoding.
                            bytes = ReadStreamToEnd(responseStream);
                        }
                        catch (System.Exception e)
                        {
                            responseStream.Close();
                            LogtoFile.WriteLog(string.Empty, (int)LogLevel.ERROR, e.ToString(), "RespCallback()");
                            EventParse(new GetAndParseXMLArgs(-1, null));
                            return;
                        }

                        // Only an encoding value equal to gzip in any letter case is decompressed;
                        // any other value, including an empty one, is decoded as plain UTF-8.
                        if (resp.ContentEncoding.ToLower(stCultureInfo_enUS) == "gzip")
                        {
                            //gzip
                            try
                            {
                                MemoryStream ms = new MemoryStream(bytes);
                                GZipStream gzip = new GZipStream(ms, CompressionMode.Decompress);

                                byte[] un_bytes = ReadStreamToEnd(gzip);
                                gzip.Close();
                                // A leading UTF-8 byte order mark is skipped when the first two
                                // bytes are EF BB. For example, 10 decompressed bytes starting EF
                                // BB BF decode the 7 bytes from index 3 onward.
                                if (un_bytes.Length >= 3 && un_bytes[0] == 0xEF && un_bytes[1] == 0xBB)
                                {
                                    int len = un_bytes.Length - 3;
                                    result_str = encoder.GetString(un_bytes, 3, len);
                                }
                                else
                                    result_str = encoder.GetString(un_bytes);
                                szXmlText = result_str;
                                responseStream.Close();
                                lock (thisLock)
                                {
                                    // Overwrites the local copy that the next CheckForUpdate
                                    // hashes into Alririo, and that an ALURC 1 response rereads.
                                    if (!SaveToFile(szXmlText, _szXmlInfoPath)) { return; }
                                }
                            }
                            catch (System.Exception e)
                            {
                                // Covers invalid gzip data and any exception that escapes the
                                // save.
                                responseStream.Close();
                                LogtoFile.WriteLog(string.Empty, (int)LogLevel.ERROR, e.ToString(), "RespCallback()");
                                EventParse(new GetAndParseXMLArgs(-1, null));
                                return;
                            }
                        }
                        else
                        {
                            LogtoFile.WriteLog(string.Empty, (int)LogLevel.ERROR, "not gzip file", "RespCallback()");
                            // Decoding as UTF-8 replaces invalid byte sequences instead of
                            // throwing, so a body that is not UTF-8 still reaches the XML parser.
                            szXmlText = result_str = encoder.GetString(bytes);
                            responseStream.Close();
                            lock (thisLock)
                            {
                                if (!SaveToFile(szXmlText, _szXmlInfoPath)) { return; }
                            }
                        }
                    }
                }
                else if (resp.Headers["ALURC"] == "1") //read the local file
                {
                    // The body is ignored for ALURC 1; the XML saved by an earlier response at the
                    // same path is parsed instead, so this fails when no earlier copy exists.
                    responseStream.Close();
                    /*read the local file*/
                    string cPath = _szXmlInfoPath;
                    if (!System.IO.File.Exists(cPath))
                    {
                        LogtoFile.WriteLog(string.Empty, (int)LogLevel.ERROR, "File not exists", "RespCallback()");
                        EventParse(new GetAndParseXMLArgs(-1, null));
                        return;
                    }
                    FileStream fs = null;
                    StreamReader sr = null;
                    try
                    {
                        fs = new FileStream(cPath, FileMode.Open, FileAccess.Read);
                        // StreamReader honours a byte order mark and otherwise reads UTF-8, which
                        // matches how SaveToFile writes the file.
                        sr = new StreamReader(fs);
                        szXmlText = sr.ReadToEnd();
                    }
                    catch
                    {
                        LogtoFile.WriteLog(string.Empty, (int)LogLevel.ERROR, "Read file failed", "RespCallback()");
                        szXmlText = string.Empty;
                        EventParse(new GetAndParseXMLArgs(-1, null));
                        return;
                    }
                    finally
                    {
                        if (sr != null) sr.Close();
                        if (fs != null) fs.Close();
                    }
                }
                else //other error
                {
                    // Any other ALURC value is logged and reported as a failure.
                    String err = resp.Headers["ALURC"].ToString();
                    LogtoFile.WriteLog(string.Empty, (int)LogLevel.ERROR, "ALURC: "+err, "RespCallback()");
                    responseStream.Close();
                    EventParse(new GetAndParseXMLArgs(-1, null));
                    return;
                }
                // Reached from all three successful sources; empty text, such as an empty saved
                // file, is reported as a failure.
                if (szXmlText == string.Empty)
                {
                    LogtoFile.WriteLog(string.Empty, (int)LogLevel.ERROR, "The file is empty", "RespCallback()");
                    EventParse(new GetAndParseXMLArgs(-1, null));
                    return;
                }
                // Leading and trailing NUL characters are removed before parsing, because
                // XmlDocument rejects them as invalid XML characters.
                char[] delimiter1 = new char[] { '\0' };
	            szXmlText = szXmlText.Trim(delimiter1);
                
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the downloaded text
                // are not fetched.
                xmlDoc.XmlResolver = null;
                try
                {
	                xmlDoc.LoadXml(szXmlText);
                }
                catch (XmlException e)
                {
                    LogtoFile.WriteLog(string.Empty, (int)LogLevel.ERROR, "Load XML failed: " + e, "RespCallback()");
                    EventParse(new GetAndParseXMLArgs(-1, null));
                    return;
                }



                // Only the first Application element directly under the root is used, and each of
                // its children becomes one UpgradeItem.
                XmlElement root = xmlDoc.DocumentElement;
                System.Xml.XmlNode items_node = root.SelectSingleNode("Application");
                // Created empty and filled by ParseXML before being handed to subscribers with
                // code 0.
                Upgrade alDiffItem = new Upgrade(null);
                ParseXML(ref alDiffItem, ref items_node);
                EventParse(new GetAndParseXMLArgs(0, alDiffItem));
                return;
            }
        }

        /// <summary>
        /// Reads a fixed set of attributes from each child of the Application node and adds one
        /// UpgradeItem per child to alDiffItem, keyed by ObjID; a missing attribute becomes an
        /// empty string. Both parameters are passed by ref, but neither is reassigned.
        /// </summary>
        private void ParseXML(ref Upgrade alDiffItem, ref System.Xml.XmlNode oNode_Items)
        {

            for (int i = 0; i < oNode_Items.ChildNodes.Count; i++)
            {
                // Declared in the loop, so an attribute that an item leaves out is empty rather
                // than the previous item's value.
                string szObjID = string.Empty;
                string szFileID = string.Empty;
                string szVersion = string.Empty;
                string szInstallFile = string.Empty;
                string szSize = string.Empty;
                string szReboot = string.Empty;
                string szClass = string.Empty;
                string szName = string.Empty;
                string szExecuteCmd = string.Empty;
                string szPublisher = string.Empty;
                string szDescription = string.Empty;
                string szGUID = string.Empty;
                string szInstallType = string.Empty;
                string szHID = string.Empty;
                string szSSID = string.Empty;
                string szOS = string.Empty;
                string szRO = string.Empty;
                string szCountry = string.Empty;
                string szR6 = string.Empty;
                string szR7 = string.Empty;
                string szR8 = string.Empty;
                string szR9 = string.Empty;
                string szServiceTag = string.Empty;
                XmlNode oNode_Item = oNode_Items.ChildNodes[i];
                if (oNode_Item.Attributes["ObjID"] != null)
                {
                    szObjID = oNode_Item.Attributes["ObjID"].Value.Trim();
                }
                if (oNode_Item.Attributes["FileID"] != null)
                {
                    szFileID = oNode_Item.Attributes["FileID"].Value.Trim();
                }
                if (oNode_Item.Attributes["Class"] != null)
                {
                    szClass = oNode_Item.Attributes["Class"].Value.Trim();
                }
                if (oNode_Item.Attributes["Version"] != null)
                {
                    szVersion = oNode_Item.Attributes["Version"].Value.Trim();
                }
                if (oNode_Item.Attributes["Publisher"] != null)
                {
                    szPublisher = oNode_Item.Attributes["Publisher"].Value.Trim();
                }
                if (oNode_Item.Attributes["GUID"] != null)
                {
                    szGUID = oNode_Item.Attributes["GUID"].Value.Trim();
                }
                if (oNode_Item.Attributes["InstallFile"] != null)
                {
                    szInstallFile = oNode_Item.Attributes["InstallFile"].Value.Trim();
                }
                if (oNode_Item.Attributes["FileSize"] != null)
                {
                    szSize = oNode_Item.Attributes["FileSize"].Value.Trim();
                }
                // ExecuteCmd and Reboot keep their surrounding whitespace; every other attribute
                // is trimmed.
                if (oNode_Item.Attributes["ExecuteCmd"] != null)
                {
                    szExecuteCmd = oNode_Item.Attributes["ExecuteCmd"].Value;
                }
                if (oNode_Item.Attributes["Reboot"] != null)
                {
                    szReboot = oNode_Item.Attributes["Reboot"].Value;
                }
                if (oNode_Item.Attributes["Description"] != null)
                {
                    szDescription = oNode_Item.Attributes["Description"].Value.Trim();
                }
                if (oNode_Item.Attributes["Name"] != null)
                {
                    szName = oNode_Item.Attributes["Name"].Value.Trim();
                }
                if (oNode_Item.Attributes["InstallType"] != null)
                {
                    szInstallType = oNode_Item.Attributes["InstallType"].Value.Trim();
                }
                if (oNode_Item.Attributes["RO"] != null)
                {
                    szRO = oNode_Item.Attributes["RO"].Value.Trim();
                }
                // The numbered attributes map to fields as follows: R2 country, R3 HID, R4 SSID,
                // R5 OS, RA service tag, while R6 to R9 pass through under their own names.
                if (oNode_Item.Attributes["R2"] != null)
                {
                    szCountry = oNode_Item.Attributes["R2"].Value.Trim();
                }
                if (oNode_Item.Attributes["R3"] != null)
                {
                    szHID = oNode_Item.Attributes["R3"].Value.Trim();
                }
                if (oNode_Item.Attributes["R4"] != null)
                {
                    szSSID = oNode_Item.Attributes["R4"].Value.Trim();
                }
                if (oNode_Item.Attributes["R5"] != null)
                {
                    szOS = oNode_Item.Attributes["R5"].Value.Trim();
                }
                if (oNode_Item.Attributes["R6"] != null)
                {
                    szR6 = oNode_Item.Attributes["R6"].Value.Trim();
                }
                if (oNode_Item.Attributes["R7"] != null)
                {
                    szR7 = oNode_Item.Attributes["R7"].Value.Trim();
                }
                if (oNode_Item.Attributes["R8"] != null)
                {
                    szR8 = oNode_Item.Attributes["R8"].Value.Trim();
                }
                if (oNode_Item.Attributes["R9"] != null)
                {
                    szR9 = oNode_Item.Attributes["R9"].Value.Trim();
                }
                if (oNode_Item.Attributes["RA"] != null)
                {
                    szServiceTag = oNode_Item.Attributes["RA"].Value.Trim();
                }
                // Every argument is a positional string, so the order must match the UpgradeItem
                // constructor; the service tag follows RO here even though it is read last.
                UpgradeItem item = new UpgradeItem(szObjID,
                                    szFileID,
                                    szVersion,
                                    szInstallFile,
                                    szSize,
                                    szReboot,
                                    szClass,
                                    szName,
                                    szExecuteCmd,
                                    szPublisher,
                                    szDescription,
                                    szGUID,
                                    szInstallType,
                                    szRO,
                                    szServiceTag,
                                    szCountry,
                                    szHID,
                                    szSSID,
                                    szOS,
                                    szR6,
                                    szR7,
                                    szR8,
                                    szR9);

                {
                    // Items are added in document order with ObjID as the key, which is empty when
                    // the attribute is missing.
                    alDiffItem.Add(szObjID, item);
                }


            }
            return;
        }

        /// <summary>
        /// Returns false when the file was not saved; the failure has then been raised already.
        /// </summary>
        private bool SaveToFile(string Data, string path)
        {

            // NUL characters at either end are trimmed before writing, the same trim RespCallback
            // applies before parsing.
            char[] delimiter1 = new char[] { '\0' };
            Data = Data.Trim(delimiter1);

            try
            {
                // CreateText creates or truncates the file and writes UTF-8; exceptions from
                // opening the file go to the outer handlers, and write errors go to the inner
                // ones.
                StreamWriter fileWriter = System.IO.File.CreateText(path);
                try
                {
                    fileWriter.Write(Data);
                }
                catch (ObjectDisposedException e)
                {
                    // Closing here and again in finally does no harm, because closing an already
                    // closed writer does nothing.
                    if (fileWriter != null) fileWriter.Close();
                    LogtoFile.WriteLog(string.Empty, (int)LogLevel.ERROR, e.ToString(), "SaveToFile()");
                    EventParse(new GetAndParseXMLArgs(-1, null));
                    return false;
                }
                catch (NotSupportedException e)
                {
                    if (fileWriter != null) fileWriter.Close();
                    LogtoFile.WriteLog(string.Empty, (int)LogLevel.ERROR, e.ToString(), "SaveToFile()");
                    EventParse(new GetAndParseXMLArgs(-1, null));
                    return false;
                }
                catch (IOException e)
                {
                    if (fileWriter != null) fileWriter.Close();
                    LogtoFile.WriteLog(string.Empty, (int)LogLevel.ERROR, e.ToString(), "SaveToFile()");
                    EventParse(new GetAndParseXMLArgs(-1, null));
                    return false;
                }
                finally
                {
                    if (fileWriter != null) fileWriter.Close();
                }
                return true;
            }
            catch (UnauthorizedAccessException e)
            {
                // Each catch clause for a more specific exception must precede the clause for its
                // base type: ArgumentNullException before ArgumentException, and
                // PathTooLongException and DirectoryNotFoundException before IOException.
                // Otherwise the catch chain does not compile.
                LogtoFile.WriteLog(string.Empty, (int)LogLevel.ERROR, e.ToString(), "SaveToFile()");
                EventParse(new GetAndParseXMLArgs(-1, null));
            }
            catch (ArgumentNullException e)
            {
                LogtoFile.WriteLog(string.Empty, (int)LogLevel.ERROR, e.ToString(), "SaveToFile()");
                EventParse(new GetAndParseXMLArgs(-1, null));
            }
            catch (ArgumentException e)
            {
                LogtoFile.WriteLog(string.Empty, (int)LogLevel.ERROR, e.ToString(), "SaveToFile()");
                EventParse(new GetAndParseXMLArgs(-1, null));
            }
            catch (PathTooLongException e)
            {
                LogtoFile.WriteLog(string.Empty, (int)LogLevel.ERROR, e.ToString(), "SaveToFile()");
                EventParse(new GetAndParseXMLArgs(-1, null));
            }
            catch (DirectoryNotFoundException e)
            {
                LogtoFile.WriteLog(string.Empty, (int)LogLevel.ERROR, e.ToString(), "SaveToFile()");
                EventParse(new GetAndParseXMLArgs(-1, null));
            }
            catch (IOException e)
            {
                LogtoFile.WriteLog(string.Empty, (int)LogLevel.ERROR, e.ToString(), "SaveToFile()");
                EventParse(new GetAndParseXMLArgs(-1, null));
            }
            catch (NotSupportedException e)
            {
                LogtoFile.WriteLog(string.Empty, (int)LogLevel.ERROR, e.ToString(), "SaveToFile()");
                EventParse(new GetAndParseXMLArgs(-1, null));
            }
            // Reached only after one of the outer catches, each of which has already raised
            // EventParse with -1.
            return false;
        }

        /// <summary>
        /// Sets each element to an empty string; a null array throws inside the try, and the
        /// exception is swallowed, leaving SA null.
        /// </summary>
        private void InitStringArray(ref string[] SA)
        {
            try
            {
                for (int i = 0; i < SA.Length; i++)
                {
                    SA[i] = string.Empty;
                }
            }
            catch (System.Exception)
            {
            }
        }


        /// <summary>
        /// Fills buffer in reads of at most 100 bytes and returns the total read. Once the buffer
        /// is full the requested count drops to 0, Read returns 0 and the loop ends, so at most
        /// buffer.Length bytes are read. For example, a 250-byte buffer over a longer stream is
        /// filled by reads of 100, 100 and 50.
        /// </summary>
        int ReadAllBytesFromStream(Stream stream, byte[] buffer)
        {
            int ii = 0;
            int count = 0;
            while (true)
            {
                int n = stream.Read(buffer, ii, Math.Min(buffer_size, buffer.Length - ii));
                // End of the stream?
                if (n == 0)
                {
                    break;
                }
                ii += n;
                count += n;
            }
            return count;
        }

        /// <summary>
        /// Copies the rest of the stream into memory and returns it as one array; an empty stream
        /// gives an empty array.
        /// </summary>
        private byte[] ReadStreamToEnd(Stream stream)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

                
        /// <summary>
        /// Carries the request and the local XML path from GetPlatformInfo to RespCallback as the
        /// AsyncState; RespCallback also stores the response stream in it.
        /// </summary>
        public class RequestState
        {
            // This class stores the request state of the request.

            const int BufferSize = 1024;
            public StringBuilder RequestData;
            public StringBuilder _szErrMsg;
            public string _szLocalPath;
            public byte[] BufferRead;
            public WebRequest Request;
            public Stream ResponseStream;
            public Decoder StreamDecode = System.Text.Encoding.UTF8.GetDecoder();


            /// <summary>
            /// Allocates a 1024-byte buffer and empty builders; GetPlatformInfo sets the request
            /// and the path after construction.
            /// </summary>
            public RequestState()
            {
                BufferRead = new byte[BufferSize];
                RequestData = new StringBuilder(string.Empty);
                _szErrMsg = new StringBuilder(string.Empty);
                _szLocalPath = string.Empty;
                Request = null;
                ResponseStream = null;
            }
        }


    }
}
