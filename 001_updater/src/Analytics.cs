using System;
using System.Collections.Specialized;
using System.Net;
using System.Threading;
using updater.misc;

namespace updater
{
    /// <summary>
    /// Sends analytics event hits. It never blocks or throws into its callers.
    /// </summary>
    class Analytics
    {
        private static readonly string clientId = Guid.NewGuid().ToString();

        /// <summary>
        /// Sends one event hit to host for account, with keyDim as its custom dimension.
        /// </summary>
        public void ALUGAReport(string category, string action, string label, string keyDim, string host, string account)
        {
            NameValueCollection hit = new NameValueCollection
            {
                { "v", "1" }, { "tid", account }, { "cid", clientId }, { "t", "event" },
                { "ec", category }, { "ea", action }, { "el", label }, { "cd1", keyDim }
            };
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    using (WebClient client = new WebClient())
                    {
                        client.UploadValues("http://" + host + "/collect", hit);
                    }
                }
                catch (Exception e)
                {
                    LogtoFile.WriteLog("", (int)LogLevel.ERROR, e.ToString(), "ALUGAReport()");
                }
            });
        }
    }
}
