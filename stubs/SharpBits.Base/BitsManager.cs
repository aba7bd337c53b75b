// Stand-in for Windows' Background Intelligent Transfer Service (BITS) and the SharpBITS wrapper
// library, which can't be had here. It keeps only what DownloadMgr calls, and it does real HTTP
// downloads on a background thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

namespace SharpBits.Base
{
    public enum JobState { Queued, Connecting, Transferring, Suspended, Error, TransientError, Transferred, Acknowledged, Cancelled }

    public enum JobType { Download }

    public enum JobPriority { ForeGround }

    [Flags]
    public enum NotificationFlags { JobTransferred = 1, JobErrorOccured = 2 }

    public class JobProgress
    {
        public ulong BytesTransferred { get; internal set; }
    }

    /// <summary>
    /// The jobs that are not yet completed or cancelled, by their id.
    /// </summary>
    public class BitsJobs : Dictionary<Guid, BitsJob>
    {
    }

    /// <summary>
    /// Like the BITS service, every manager sees the same jobs.
    /// </summary>
    public class BitsManager
    {
        private static readonly List<BitsJob> jobs = new List<BitsJob>();

        public BitsJobs EnumJobs()
        {
            BitsJobs result = new BitsJobs();
            lock (jobs)
            {
                jobs.RemoveAll(job => job.State == JobState.Acknowledged || job.State == JobState.Cancelled);
                foreach (BitsJob job in jobs)
                {
                    result.Add(job.JobId, job);
                }
            }
            return result;
        }

        public BitsJob CreateJob(string displayName, JobType jobType)
        {
            BitsJob job = new BitsJob(displayName);
            lock (jobs)
            {
                jobs.Add(job);
            }
            return job;
        }
    }

    /// <summary>
    /// A one-file download job. Resume downloads into a BIT*.tmp file in the local file's folder,
    /// and Complete renames it to the local name.
    /// </summary>
    public class BitsJob
    {
        private readonly object sync = new object();
        private string url;
        private string localPath;
        private string tempPath;
        private HttpWebRequest request;
        private volatile JobState state = JobState.Suspended;

        internal BitsJob(string displayName)
        {
            JobId = Guid.NewGuid();
            DisplayName = displayName;
            Progress = new JobProgress();
        }

        public Guid JobId { get; private set; }
        public string DisplayName { get; private set; }
        public JobState State { get { return state; } }
        public JobProgress Progress { get; private set; }
        public NotificationFlags NotificationFlags { get; set; }
        public JobPriority Priority { get; set; }
        /// <summary>Seconds without progress before the transfer fails.</summary>
        public uint NoProgressTimeout { get; set; }
        public uint MinimumRetryDelay { get; set; }

        public void AddFile(string remoteUrl, string localName)
        {
            url = remoteUrl;
            localPath = localName;
            tempPath = Path.Combine(Path.GetDirectoryName(localName), "BIT" + JobId.ToString("N").Substring(0, 8).ToUpperInvariant() + ".tmp");
        }

        public void Resume()
        {
            lock (sync)
            {
                if (state != JobState.Suspended && state != JobState.TransientError)
                    return;
                state = JobState.Queued;
            }
            new Thread(Transfer) { IsBackground = true }.Start();
        }

        private void Transfer()
        {
            try
            {
                state = JobState.Connecting;
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                if (NoProgressTimeout > 0)
                {
                    req.Timeout = req.ReadWriteTimeout = (int)NoProgressTimeout * 1000;
                }
                lock (sync)
                {
                    if (state == JobState.Cancelled) return;
                    request = req;
                }
                using (WebResponse response = req.GetResponse())
                using (Stream input = response.GetResponseStream())
                using (FileStream output = new FileStream(tempPath, FileMode.Create, FileAccess.Write))
                {
                    state = JobState.Transferring;
                    byte[] buffer = new byte[81920];
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        if (state == JobState.Cancelled) return;
                        output.Write(buffer, 0, read);
                        Progress.BytesTransferred += (ulong)read;
                    }
                }
                lock (sync)
                {
                    if (state != JobState.Cancelled) state = JobState.Transferred;
                }
            }
            catch (Exception)
            {
                lock (sync)
                {
                    if (state != JobState.Cancelled) state = JobState.Error;
                }
            }
        }

        /// <summary>
        /// Hands the downloaded file over under its local name and ends the job.
        /// </summary>
        public void Complete()
        {
            lock (sync)
            {
                if (state != JobState.Transferred)
                    throw new InvalidOperationException("The job has not transferred its file.");
                if (File.Exists(localPath)) File.Delete(localPath);
                File.Move(tempPath, localPath);
                state = JobState.Acknowledged;
            }
        }

        /// <summary>
        /// Stops the transfer and removes the temp file.
        /// </summary>
        public void Cancel()
        {
            lock (sync)
            {
                state = JobState.Cancelled;
                if (request != null) request.Abort();
            }
            try
            {
                if (tempPath != null && File.Exists(tempPath)) File.Delete(tempPath);
            }
            catch (IOException)
            {
            }
        }
    }
}
