/*
 * Rows are collected from any thread under a lock. SendReport takes a snapshot of them, empties
 * the queue and hands the snapshot to a thread-pool worker. The worker builds one Report element
 * carrying the device's SN, Model and Version, with one Result child per row, and posts it as
 * UTF-8 XML to the configured report path; a failure there is only logged. Rows added after a
 * snapshot wait for the next SendReport call.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using updater.misc;

namespace updater
{
    /// <summary>
    /// Queues result rows and posts them to the report service. It never blocks or throws into
    /// its callers.
    /// </summary>
    internal class Report
    {
        /// <summary>
        /// AddFPToResult and SendReport both take this list's lock, because rows can be added while
        /// a send is taking its snapshot.
        /// </summary>
        private readonly List<Result> results = new List<Result>();

        public void AddFPToResult(Result result)
        {
            lock (results)
            {
                results.Add(result);
            }
        }

        /// <summary>
        /// Posts the queued rows in the background and empties the queue.
        /// </summary>
        public void SendReport()
        {
            Result[] rows;
            lock (results)
            {
                // Copying and clearing inside one lock means a row added at the same time lands in
                // this batch or the next one, never in both and never in neither.
                rows = results.ToArray();
                results.Clear();
            }
            // An empty queue posts nothing, so no report is ever sent with only the device
            // attributes.
            if (rows.Length == 0)
                return;
            ThreadPool.QueueUserWorkItem(delegate { Post(rows); });
        }

        private static void Post(Result[] rows)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                XmlElement root = doc.CreateElement("Report");
                root.SetAttribute("SN", UpdaterEnvironment.SN);
                root.SetAttribute("Model", UpdaterEnvironment.Model);
                root.SetAttribute("Version", UpdaterEnvironment.Version);
                doc.AppendChild(root);
                foreach (Result row in rows)
                {
                    XmlElement element = doc.CreateElement("Result");
                    element.SetAttribute("ObjId", row.sObjId);
                    element.SetAttribute("GUID", row.sGUID);
                    element.SetAttribute("Name", row.sFixpackName);
                    element.SetAttribute("URL", row.sURL);
                    element.SetAttribute("ReturnCode", row.sReturnedCode);
                    element.SetAttribute("Message", row.sMessage);
                    root.AppendChild(element);
                }
                using (WebClient client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = "text/xml; charset=utf-8";
                    client.UploadData(UpdaterEnvironment.ReportRemotePath, Encoding.UTF8.GetBytes(doc.OuterXml));
                }
            }
            catch (Exception e)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, e.ToString(), "SendReport()");
            }
        }
    }
}
