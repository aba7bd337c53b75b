using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Net.NetworkInformation;
using System.Xml;
using System.Security.Cryptography;
using SharpBits.Base;

using updater.misc;

namespace updater
{
	/// <summary>
	/// Downloads a zip through BITS, extracts it into the caller's folder and reports TRANSFERRING,
	/// JOBCOMPLETE or ERROR through DownloadEvent. Downloads run one at a time across all
	/// instances.
	/// </summary>
	class DownloadMgr
	{
		
		// Define the events we publish
		public event NotifyMgrHandler DownloadEvent;
		/// <summary>
		/// DownloadEvent needs a subscriber before any download starts, because it is invoked
		/// without a null check.
		/// </summary>
		public delegate void NotifyMgrHandler(NotifyMgrArgs e);
		public class NotifyMgrArgs: EventArgs
		{
			public readonly DownloadMgrReturnCode statusCode;
			public readonly string localpath;
			public readonly ulong ByteTransferred;
			public NotifyMgrArgs(DownloadMgrReturnCode status, ulong progress, string path)
			{
				this.ByteTransferred = progress;
				this.statusCode = status;
				this.localpath = path;
			}
		}

		private static string ZipName = string.Empty;

		private object bitsJobLock = new object();
		private static SharpBits.Base.BitsManager bmanager = new SharpBits.Base.BitsManager();
		private string localZipName = string.Empty;
		private string localFolder = string.Empty;

		static ArrayList queuedJobs = new ArrayList();

		public class DownloadFileArgs
		{
			public readonly string url;
			public readonly string localpath;
			public DownloadFileArgs(string url, string localpath)
			{
				this.url = url;
				this.localpath = localpath;
			}
		}

		/// <summary>
		/// Represent the Download Manager to the outer world. Returns:<br/>
		/// 
		/// TRANSFERRING    = 0<br/>
		/// JOBCOMPLETE     = 1<br/>
		/// ERROR           = 2<br/>
		/// 
		/// </summary>
		public enum DownloadMgrReturnCode
		{
			TRANSFERRING,
			JOBCOMPLETE,
			ERROR
		}

		private static System.Threading.Mutex mut = new System.Threading.Mutex();

		private Guid referenceObj;
		/// <summary>
		/// Constructor
		/// </summary>
		public DownloadMgr()
		{
			referenceObj = Guid.NewGuid();
			LogtoFile.WriteLog("", (int)LogLevel.ERROR, "referenceObj: " + referenceObj.ToString(), "");
		}

		/// <summary>
		/// This method takes in a plain text string and returns the SHA1 hash code of it
		/// </summary>
		/// <param name="szInString">The text to hash</param>
		/// <returns>The hashcode of the string</returns>
        private string GetStringSHA1HashCode(string szInString)
		{
            // Returns 40 uppercase hex characters. ASCIIEncoding turns non-ASCII characters into
            // '?', so inputs that differ only in such characters get the same hash.
            ASCIIEncoding encoding = new ASCIIEncoding();
            byte[] message = encoding.GetBytes(szInString);
            HashAlgorithm hashing = HashAlgorithm.Create("SHA1");

            byte[] hashValue = hashing.ComputeHash(message);

            string result = string.Empty;
            foreach (byte hashByte in hashValue) {
                result += string.Format("{0:X2}", hashByte);
            }

			return result;

		}

		public int DownloadQueue(string url, string localpath)
		{

            // A return of 0 only means the work was queued, not that the download finished. -1
            // means nothing was queued.
            if (NetworkInterface.GetIsNetworkAvailable() == false)
            {
                return -1;
            }

			DownloadJob = new DownloadFileArgs(url, localpath); 
			lock (queuedJobs) 
			{
				queuedJobs.Add(DownloadJob);
				
			}

            try
            {
                // If the pool rejects the item, the same Worker runs on a dedicated thread
                // instead.
                ThreadPool.QueueUserWorkItem(new WaitCallback(Worker), DownloadJob);
            }
            catch (NotSupportedException e)
            { 
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, e.ToString(), "");
                
                // alternatively
                try
                {
                    Thread T = new Thread(new ParameterizedThreadStart(Worker));
                    T.Start(DownloadJob);
                }
                catch (Exception E)
                {
                    LogtoFile.WriteLog("", (int)LogLevel.ERROR, E.ToString(), "");
                    return -1;
                }
            }
            return 0;
		}
		private DownloadFileArgs DownloadJob;
		
		private void Worker(object obj)
		{

			// The mutex is static, so workers from every instance are serialized. It is held until
			// DownloadFile returns, which includes the whole MonitorRunJob polling loop.
			mut.WaitOne();

			// Each worker takes the job it was queued with, not the last one queued.
			DownloadFileArgs localJob = (DownloadFileArgs)obj;

			// Workers still waiting when CancelDownload clears queuedJobs find Count == 0 and skip
			// their download.
			if (queuedJobs.Count > 0 && localJob.url != string.Empty) { DownloadFile(localJob.url, localJob.localpath); }

			mut.ReleaseMutex();

		}

		private int DownloadFile(string url, string localpath)
		{
			//Lets build the name for the temp file so it can be a recognized by the WCM UI..
			//Lets do a sha1 hash to generate this unique identifier.
            string zipFileName = "ALU2_" + this.GetStringSHA1HashCode(UpdaterEnvironment.LastLoginUserName + url);
            // The hash name serves as both the BITS display name and the temp folder name, e.g.
            // <download dir>\BITS_tmp\ALU2_<40 hex>. The same user and URL therefore always map to
            // the same job and folder, which lets a later call find the job again.
            tempFolder = UpdaterEnvironment.LocalDownloadDirPath + "\\BITS_tmp";
            BITSTempFolder = tempFolder + "\\" + zipFileName;
            FpEXLocalFilePath = localpath + "\\fpex.xml";
            // Set before the first CallError, which deletes this download's own folder.
            localFolder = localpath + "\\";
         
            try
            {
                // 1) creat local bits_tmp/tmp.zip for downloading fixpack
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, "@DownloadFile System.IO.Directory.CreateDirectory(localpath);", "");
                System.IO.Directory.CreateDirectory(BITSTempFolder);
            }
            catch (Exception e)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, "@DownloadFile exception System.IO.Directory.CreateDirectory(localpath);", "");
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, e.ToString(), "DownloadFile()");
                this.CallError();
                return -1;
            }

            localZipName = BITSTempFolder + "\\tmp.zip";
            // The trailing backslash is added only after localZipName is built. From here on,
            // BITSTempFolder is used as a directory for GetFiles, UnZipTo and DirectoryCopy.
            BITSTempFolder = BITSTempFolder + @"\";
            
			SharpBits.Base.BitsJob dojob = null;
            object locker = bitsJobLock;
            bool mlocked =false;

            // check all jobs, if the job with same friendly name exists, mark as done job to return
            // if the job with friendly name exists and is suspended, resume the job
            // else create new one
            try
            {
                // Enter with the ref flag, so the finally block calls Exit only when the lock was
                // actually taken.
                Monitor.Enter(locker = bitsJobLock , ref mlocked);

				SharpBits.Base.BitsJobs myJobs = bmanager.EnumJobs();
				// An enumeration failure is only logged, so dojob stays null and a new job is
				// created.
				if(myJobs.Count > 0)
                {
					try
					{
						foreach (KeyValuePair<System.Guid , SharpBits.Base.BitsJob> pair in myJobs)
						{
							if (zipFileName == pair.Value.DisplayName)
							{
								dojob = pair.Value;
								break;
							}
						}
					}
					catch(Exception)
					{
						LogtoFile.WriteLog("", (int)LogLevel.ERROR, "BITS enumerate failed", "DownloadFile()");
					}
               }

				// A found job in any other state, such as Transferring, is neither resumed nor
				// recreated; it is only monitored.
				if (dojob != null	&&	dojob.State == JobState.Suspended)
				{
					// 3) If job is suspended, resume the job
					LogtoFile.WriteLog("", (int)LogLevel.ERROR, "BITS job state is Suspended", "DownloadFile()");
					dojob.Resume();
				}
				else if (dojob == null)
				{
					// If not exist localFolder, create new job
					if (System.IO.Directory.Exists(localpath))
					{
						// When localpath already there, check fpex.xml, if it is there, return
						if (File.Exists(FpEXLocalFilePath) == false)
						{
							// The folder exists but has no fpex.xml, so it counts as a broken
							// earlier download. CallError deletes the folder (localFolder equals
							// this path) and raises ERROR.
							LogtoFile.WriteLog("", (int)LogLevel.ERROR, FpEXLocalFilePath + "not exist!", "DownloadFile()");
							this.CallError();
							return -1;
						}
						else
						{
							// The folder with fpex.xml counts as a finished earlier download.
							// Nothing is fetched, and completion is reported with 0 bytes.
							DownloadEvent(new NotifyMgrArgs(DownloadMgrReturnCode.JOBCOMPLETE, 0, localpath));
							return 0;
						}
					}

					//Create a download job
					dojob = bmanager.CreateJob(zipFileName, JobType.Download);
					dojob.NotificationFlags = NotificationFlags.JobTransferred | NotificationFlags.JobErrorOccured;
					dojob.Priority = JobPriority.ForeGround;
					// Add a file to transfer
					dojob.AddFile(url, localZipName);
					//we will try toi download the file for 1 minute..
					dojob.NoProgressTimeout = 60;
					// Both values are in seconds. After a transient error, BITS waits at least 10
					// s between retries and gives up after 60 s without progress, which allows
					// roughly six retries.
					dojob.MinimumRetryDelay = 10;
					// Start the job
					dojob.Resume();
				}
            }

            finally
            {

                if (mlocked == true)
                {
                    // The lock is released before monitoring, so CancelDownload can take it
                    // between the one-second polls.
                    Monitor.Exit(locker);
                }
            }
			
			//monitor the job so we send events to notify the manager class
			//while the file is being transferred
            MonitorRunJob(dojob);
			
			return 0;
		}


        /// <summary>
        /// Returns the fpex.xml File entries as paths under localFolder. Any load or parse failure
        /// gives an empty array. With XmlResolver null, Load does not resolve external DTDs or
        /// entities.
        /// </summary>
        private string[] GetfpdFileList()
        {
            List<string> list = new List<string>();
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(FpEXLocalFilePath);
                XmlNodeList FileList = doc.SelectNodes("/FixpackExtension/Validation/Files/File");
                foreach (XmlNode node in FileList)
                {
                    list.Add(System.IO.Path.Combine(localFolder, node.InnerText));
                }
            }
            catch (Exception e)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, e.ToString(), "");
            }

            return list.ToArray();
        }
        private string FpEXLocalFilePath = string.Empty;
        /// <summary>
        /// Returns an empty string when the file can't be loaded or the Pattern node is absent; the
        /// null node's exception is caught.
        /// </summary>
        private string GetfpexPattern()
        {
            string pattern = string.Empty;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(FpEXLocalFilePath);
                pattern = doc.SelectSingleNode("/FixpackExtension/Validation/Pattern").InnerText;
            }
            catch (Exception e)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, e.ToString(), "");
            }
            return pattern;
        }

        private void MonitorRunJob(SharpBits.Base.BitsJob dojob)
        {
            while (checkJobState(dojob))
            {
                // Polls once a second and stops as soon as checkJobState returns false.
                Thread.Sleep(1000);
            }

        }

		private bool checkJobState(SharpBits.Base.BitsJob dojob)
		{
            bool check = false;
            string[] sTempFile;
            bool mlocked = false;

            object locker = bitsJobLock;

            try
            {
                Monitor.Enter(locker = bitsJobLock, ref mlocked);
                // Returning true means keep polling. Only Error and a Transferred job without its
                // temp file raise ERROR here.
                switch (dojob.State)
                {
                    case SharpBits.Base.JobState.Error:
                        dojob.Cancel();
                        this.CallError();
                        //break out, the job failed..
                        check = false;
                        break;

                    // BITS moves the job to Error once NoProgressTimeout expires; until then
                    // polling continues.
                    case SharpBits.Base.JobState.TransientError:
                        // Even in error state, keep running.
                        // because it might come back alive.
                        check = true;
                        break;

                    case SharpBits.Base.JobState.Queued:
                    case SharpBits.Base.JobState.Connecting:

                        //everything is ok, keep on monitoring the job..
                        check = true;
                        break;

                    case SharpBits.Base.JobState.Transferring:
                        //everything is ok, keep on monitoring the job..
                        if (dojob.Progress != null)
                        {
                            // BytesTransferred is the running total for the job, not a per-poll
                            // delta.
                            DownloadEvent(new NotifyMgrArgs(DownloadMgrReturnCode.TRANSFERRING, dojob.Progress.BytesTransferred, localFolder));
                        }
                        check = true;
                        break;
                    case SharpBits.Base.JobState.Transferred:
                        //the file has been transfered, finish the job..
						sTempFile = System.IO.Directory.GetFiles(BITSTempFolder, "*.tmp");
						// BITS keeps the unfinished download as a .tmp file in the destination
						// folder until Complete renames it. A Transferred job without that file
						// has nothing to commit.
						if (sTempFile.Length > 0)
						{
							//we are done here, close this bad boy..
							dojob.Complete();
							// Complete must come first, because tmp.zip exists only after it.
							ProcessFile(localZipName);
						}
						else
						{
							dojob.Cancel();
							LogtoFile.WriteLog("", (int)LogLevel.ERROR, "BITS temp file not exists, job canceled", "checkJobState()");
							this.CallError();
						}
                        check = false;

                        break;
                    // Every other state, including Suspended and Cancelled, ends monitoring
                    // without raising any event.
                    default:

                        check = false;
                        break;
                } // switch
			}
			finally
			{
                if (mlocked == true)
                {
                    Monitor.Exit(locker);
                }
			}
			return check;
		}//checkjobstate

        private string tempFolder = string.Empty;
        private string BITSTempFolder = string.Empty;
        /// <summary>
        /// Clears the whole queue before looking up the job, so even a call that returns -1 drops
        /// every pending download. Returns 0 only when a matching BITS job was found and canceled.
        /// </summary>
        public int CancelDownload(string url, string localpath)
        {
            queuedJobs.Clear();
            SharpBits.Base.BitsJob dojob = null;

            object locker = bitsJobLock;
            bool mlocked = false;

            string zipFileName = "ALU2_" + this.GetStringSHA1HashCode(UpdaterEnvironment.LastLoginUserName + url);

            try
            {
                Monitor.Enter(locker = bitsJobLock, ref mlocked);

                SharpBits.Base.BitsJobs myJobs = bmanager.EnumJobs();
                if (myJobs.Count > 0)
                {
                    try
                    {
                        foreach (KeyValuePair<System.Guid, SharpBits.Base.BitsJob> pair in myJobs)
                        {
                            if (zipFileName == pair.Value.DisplayName)
                            {
                                dojob = pair.Value;
                                break;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        LogtoFile.WriteLog("", (int)LogLevel.ERROR, "BITS enumerate failed", "CancelDownload");
                        return -1;
                    }
                }

                if (dojob != null)
                {
                    // If the job exists, cancel it
                    dojob.Cancel();

                    try
                    {
                        // A failed folder delete is ignored and the call still returns 0.
                        System.IO.Directory.Delete(localpath, true);
                    }
                    catch (Exception)
                    {

                    }
                    return 0;
                }
                
                LogtoFile.WriteLog("", 0, "BITS job not exists", "");
                return -1;
            }
            finally
            {
                if (mlocked == true)
                {
                    Monitor.Exit(locker);
                }
            }
        }

        /// <summary>
        /// Deletes localFolder recursively, ignoring failures, then reports ERROR with that path.
        /// </summary>
        private void CallError()
        {
            // Delete whole dir in Error
            try
            {
                System.IO.Directory.Delete(localFolder, true);
            }
            catch (Exception)
            {
            }
            DownloadEvent(new NotifyMgrArgs(DownloadMgrReturnCode.ERROR, 0, localFolder));
        }

        /// <summary>
        /// CopyTo is called with overwrite false, so any existing destination file throws
        /// IOException.
        /// </summary>
        private void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            DirectoryInfo[] dirs = dir.GetDirectories();

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: "+sourceDirName);
            }

            // If the destination directory doesn't exist, create it. 
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                file.CopyTo(temppath, false);
            }

            // If copying subdirectories, copy them and their contents to new location. 
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }

		/// <summary>
		/// Order: measure the zip, extract it to BITSTempFolder, delete the zip, replace
		/// localFolder with the extracted contents, remove the temp folder, then report
		/// JOBCOMPLETE.
		/// </summary>
		private void ProcessFile(string zipfile)
		{
			ZipName = zipfile;

			if (File.Exists(zipfile))
			{	//set the size of the file
				ulong fileLength =0;
				try
				{
					FileStream fs = new FileStream(zipfile, FileMode.Open);
					// The length is read before the zip is deleted. It is the byte count sent with
					// JOBCOMPLETE.
					fileLength = (ulong)fs.Length;
					fs.Close();
				}
				catch (Exception)
				{
					CallError();
					return;
				}
				//1) uncompress the file to a BIT temp folder
				try
				{
                    // Only ApplicationException is handled here; anything else propagates. The zip
                    // is deleted in either case.
                    UnZipper.UnZipTo(zipfile, BITSTempFolder);

				}
				catch(ApplicationException e)
				{
					CallError();
					LogtoFile.WriteLog("", (int)LogLevel.ERROR, e.ToString(), "");
					return;
				}
				finally
				{
					// Delete the BITS downloaded zip file after it's extracted
					File.Delete(zipfile);
				}
								
				//2) Move contents of BIT folder to local folder
				try
				{
                    // Creating the folder first keeps Delete from throwing on a missing folder.
                    // Deleting it then removes stale files, so DirectoryCopy's no-overwrite copies
                    // succeed.
                    System.IO.Directory.CreateDirectory(localFolder); // if it's not exist.
					System.IO.Directory.Delete (localFolder,true);
					DirectoryCopy (BITSTempFolder, localFolder,true);
				}
				catch (Exception e)
				{
					CallError();
					LogtoFile.WriteLog("", (int)LogLevel.ERROR, "Copy" + BITSTempFolder + "to" + localFolder + "failed!", "ProcessFile()");
					LogtoFile.WriteLog("", (int)LogLevel.ERROR, e.ToString(), "ProcessFile()");
					return;
				}

                // 3) Delete BIT temp folder
                try
                {
                    // A failure here is only logged, and completion is still reported.
                    System.IO.Directory.Delete(BITSTempFolder, true);
                }
                catch (Exception e)
                {
                    LogtoFile.WriteLog("", (int)LogLevel.ERROR, "Delete" + BITSTempFolder + "failed!", "ProcessFile()");
                    LogtoFile.WriteLog("", (int)LogLevel.ERROR, e.ToString(), "ProcessFile()");
                }
				DownloadEvent(new NotifyMgrArgs(DownloadMgrReturnCode.JOBCOMPLETE, fileLength, localFolder));
			}
			else
			{
				CallError();
				LogtoFile.WriteLog("", (int)LogLevel.ERROR, "File not exists", "");
			}
		}

	}// DownloadMgr
}// namespace updater
