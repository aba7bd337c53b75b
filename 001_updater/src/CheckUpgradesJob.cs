/*
 * Runs one upgrade check on a background thread and waits for every item's diagnostic before
 * marking the job done. Worker asks GetDriverXML for the manifest difference, and the EventParse
 * callback filters that set against packages in the updater meta file, stores it in workingUpgrade
 * and starts a diagnostic per item. A Barrier joins the worker, the callback and one extra
 * participant per running diagnostic, so the phase ends only after each diagnostic reports back.
 * Cancel or a failed check cancels the shared token to release the barrier waits, and jobDone is
 * set when the worker leaves.
 */
using System;
using System.Threading;
using System.Collections;
using System.Xml;
using System.IO;

namespace updater
{
	class CheckUpgradesJob
	{
		/// <summary>
		/// Replaced by the filtered manifest in GetManifestCallBack; ItemDiagnoseCompleted then
		/// removes items whose diagnostic did not end with SUCCESSGOOD.
		/// </summary>
		Upgrade workingUpgrade;

		string remotePath;
		string localPath;

		Barrier checkUpgradesBarrier;
		CancellationTokenSource checkUpgradesCancellationTokenSource;
		/// <summary>
		/// Object IDs of items whose diagnostic was started, read by Cancel to reach each item;
		/// guarded by locking the list itself.
		/// </summary>
		ArrayList downloadJobs;

		// deal with check cancel status
		ManualResetEventSlim isCancel;
		ManualResetEventSlim jobDone;

		internal Upgrade WorkingUpgrade
		{
			get
			{
				return workingUpgrade;
			}
		}

		internal ManualResetEventSlim IsCancel
		{
			get
			{
				return isCancel;
			}
		}

		internal ManualResetEventSlim JobDone
		{
			get
			{
				return jobDone;
			}
		}

		// constructor
		internal CheckUpgradesJob( string remoteManifestPath, string localManifestPath )
		{
			remotePath = remoteManifestPath;
			localPath = localManifestPath;

			jobDone = new ManualResetEventSlim( false );
			isCancel = new ManualResetEventSlim( false );

			// the barrier has two participants
			// 1. backgrond checker thread callback(synced with background checker thread)
			// 2. worker thread's processing(child of background checker thread)
			checkUpgradesBarrier = new Barrier( 2 );
			// One token is shared by every barrier wait here; once it is cancelled, a waiting or
			// later SignalAndWait throws OperationCanceledException instead of blocking.
			checkUpgradesCancellationTokenSource = new CancellationTokenSource();

			workingUpgrade = new Upgrade();

			downloadJobs = new ArrayList();
		}

		internal void Start()
		{
			try
			{
				// Falls back to a dedicated thread only when the pool throws
				// NotSupportedException.
				ThreadPool.QueueUserWorkItem( new WaitCallback( Worker ) );
			}
			catch ( NotSupportedException e )
			{
				updater.misc.LogtoFile.WriteLog( "", (int)updater.misc.LogLevel.ERROR, e.ToString(), "" );

				try
				{
					new Thread( new ParameterizedThreadStart( Worker ) ).Start();
				}
				catch ( Exception ee )
				{
					updater.misc.LogtoFile.WriteLog( "", (int)updater.misc.LogLevel.ERROR, ee.ToString(), "" );
				}
			}
		}

		internal void Cancel()
		{
			// cancel all items' diagnostic
			lock ( downloadJobs )
			{
				foreach ( string downloadJob in downloadJobs )
				{
					UpgradeItem upgradeItem;
					lock ( workingUpgrade )
					{
						upgradeItem = (UpgradeItem) workingUpgrade[ downloadJob ];
					}

					if ( upgradeItem != null )
					{
						upgradeItem.CancelDiagnostic();
					}
				}
			}

			isCancel.Set();

			// Only while the worker is still running: the cancel wakes its SignalAndWait, which
			// throws, is logged, and then sets jobDone. WaitOne returns at once because the cancel
			// sets the token's handle.
			if (checkUpgradesBarrier != null && !jobDone.IsSet)
			{
				try
				{
					checkUpgradesCancellationTokenSource.Cancel();
					checkUpgradesCancellationTokenSource.Token.WaitHandle.WaitOne();
				}
				catch ( Exception e )
				{
					updater.misc.LogtoFile.WriteLog( "", (int)updater.misc.LogLevel.ERROR, e.ToString(), "" );
				}
			}
		}

		void Worker( object obj )
		{
			GetDriverXML driverXMLGetter = new GetDriverXML();
			driverXMLGetter.EventParse += new GetDriverXML.GetAndParseXMLHandler( GetManifestCallBack );

			updater.misc.LogtoFile.WriteLog( "", (int)updater.misc.LogLevel.ERROR, "rdy to call CheckForUpdate()", "" );
			// On -1 the token is cancelled, so the SignalAndWait below throws at once instead of
			// waiting for the callback's signal.
			if ( driverXMLGetter.CheckForUpdate( remotePath, localPath ) == -1 )
			{
				updater.misc.LogtoFile.WriteLog( "", (int)updater.misc.LogLevel.ERROR, "CheckForUpdate() return -1", "" );
				try
				{
					checkUpgradesCancellationTokenSource.Cancel();
					checkUpgradesCancellationTokenSource.Token.WaitHandle.WaitOne();
				}
				catch ( Exception e )
				{
					updater.misc.LogtoFile.WriteLog( "", (int)updater.misc.LogLevel.ERROR, e.ToString(), "" );
				}
			}
			updater.misc.LogtoFile.WriteLog( "", (int)updater.misc.LogLevel.ERROR, "CheckForUpdate() ok, wait callback", "" );

			try
			{
				// competing to signaling the barrier with the callback function of doCheck()
				// its main logic operation is dependent on the number of participants
				checkUpgradesBarrier.SignalAndWait( checkUpgradesCancellationTokenSource.Token );
			}
			catch (Exception e)
			{
				updater.misc.LogtoFile.WriteLog( "", (int)updater.misc.LogLevel.ERROR, e.ToString(), "" );
			}
			finally
			{
				jobDone.Set();
			}
		}

		/// <summary>
		/// Returns the Msg attribute of AlririoMsg in the local manifest, or "?SN=" when the file
		/// or node is missing, the value is empty or has no "?", or loading fails. A missing Msg
		/// attribute throws into the empty catch and keeps the default.
		/// </summary>
		private string GetAlririoMsg()
		{
			string headerAlririoMsg = "?SN=";
			if ( File.Exists( UpdaterEnvironment.FpManifestLocalPath ) == false )
			{
				return headerAlririoMsg;
			}
			XmlDocument doc = new XmlDocument() { XmlResolver = null };

			try
			{
				doc.Load( UpdaterEnvironment.FpManifestLocalPath );
				XmlNode AlririoMSGNode = doc.SelectSingleNode( "/AlririoLiveUpdate/AlririoMsg" );
				if ( AlririoMSGNode != null )
				{
					XmlAttribute attr = AlririoMSGNode.Attributes[ "Msg" ];
					if ( attr.Value != string.Empty && attr.Value.Contains( "?" ) )
					{
						headerAlririoMsg = attr.Value;
					}
				}
			}
			catch ( Exception )
			{
			}

			return headerAlririoMsg;
		}

		void GetManifestCallBack( GetDriverXML.GetAndParseXMLArgs e )
		{
			// On a nonzero error code the token is cancelled before signalling, so both this wait
			// and the worker's end with OperationCanceledException rather than blocking.
			if ( e.errCode != 0 )
			{
				UpdaterEnvironment.IsLastCheckStatusGood = false;

				updater.misc.LogtoFile.WriteLog( "", (int)updater.misc.LogLevel.ERROR, "Error: " + e.errCode.ToString(), "" );

				try
				{
					checkUpgradesCancellationTokenSource.Cancel();
					checkUpgradesCancellationTokenSource.Token.WaitHandle.WaitOne();
					checkUpgradesBarrier.SignalAndWait( checkUpgradesCancellationTokenSource.Token );
				}
				catch ( Exception ee )
				{
					updater.misc.LogtoFile.WriteLog( "", (int)updater.misc.LogLevel.ERROR, ee.ToString(), "" );
				}

				return;
			}
			if ( UpdaterEnvironment.IsFUBDLRDone == false )
			{
				UpdaterEnvironment.IsFUBDLRDone = true;
			}
			UpdaterEnvironment.HeaderAlririoMsg = GetAlririoMsg();

			Upgrade manifestUpgrade = e.alDiffItem;

			UpdaterEnvironment.XmlMutex.WaitOne();

			XmlNodeList postLists = null;
			var uploaderUpgradeItems = new System.Collections.Generic.List< UpgradeItem >();
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.Load( UpdaterEnvironment.UpdaterMetaFilePath );
				postLists = doc.SelectNodes( "/updater2/packages/node" );
			}
			catch ( Exception ex )
			{
				updater.misc.LogtoFile.WriteLog( "", (int)updater.misc.LogLevel.ERROR, ex.ToString(), "" );
			}

			UpdaterEnvironment.XmlMutex.ReleaseMutex();

			try
			{
				// If the load failed, postLists is null and this foreach throws into the catch,
				// leaving the list empty so no manifest item is filtered; a node without objId
				// also ends the loop there.
				foreach ( XmlNode node in postLists )
				{
					var item = new UpgradeItem( node.Attributes[ "objId" ].Value );

					uploaderUpgradeItems.Add( item );
				}
			}
			catch ( Exception ex )
			{
				updater.misc.LogtoFile.WriteLog( "", (int)updater.misc.LogLevel.ERROR, ex.ToString(), "" );
			}

			// Drops a manifest item when an installed or post-state package has the same Guid
			// under a different ObjectId. Removing inside this foreach works because Upgrade's
			// enumerator walks a copy of its entries.
			foreach ( DictionaryEntry pair in manifestUpgrade )
			{
				var manifestUpgradeItem = (UpgradeItem) pair.Value;
				foreach ( var uploaderUpgradeItem in uploaderUpgradeItems )
				{
					if ( uploaderUpgradeItem.FPStatus == UpgradeItem.FixpackStatus.INSTALLED || uploaderUpgradeItem.FPStatus == UpgradeItem.FixpackStatus.POST )
					{
						if ( manifestUpgradeItem.ObjectId != uploaderUpgradeItem.ObjectId && manifestUpgradeItem.Guid == uploaderUpgradeItem.Guid )
						{
							manifestUpgrade.Remove( pair.Key );
							break;
						}
					}
				}
			}

			workingUpgrade = manifestUpgrade;
			foreach ( DictionaryEntry item in workingUpgrade )
			{
				UpgradeItem upgradeItem = (UpgradeItem) item.Value;
				// let a new participant to join the barrier when a download is sent
				// command host to wait for this download
				checkUpgradesBarrier.AddParticipant();

				// The participant is added and the handler attached before Diagnostic starts, so a
				// completion raised during Diagnostic removes a participant that already exists.
				upgradeItem.DiagnoseCompleted += ItemDiagnoseCompleted;

				lock (downloadJobs)
				{
					downloadJobs.Add( upgradeItem.ObjectId );
				}

				upgradeItem.Diagnostic();
			}

			try
			{
				// This is the callback's own participant; it returns once the worker has signalled
				// and every item participant has been removed.
				checkUpgradesBarrier.SignalAndWait( checkUpgradesCancellationTokenSource.Token );
			}
			catch (Exception ex)
			{
				updater.misc.LogtoFile.WriteLog( "", (int)updater.misc.LogLevel.ERROR, ex.ToString(), "" );
			}
		}

		/// <summary>
		/// Any result other than SUCCESSGOOD removes the item, but only FAILED marks the last check
		/// bad. The participant is removed on every result, which lets the barrier phase finish.
		/// </summary>
		void ItemDiagnoseCompleted( UpgradeItem.DiagnoseCompletedEventArgs e )
		{
			updater.misc.LogtoFile.WriteLog( "", (int)updater.misc.LogLevel.ERROR, "item: " + e.ObjId, "" );
			if ( e.ErrorCode != UpgradeItem.DiagnoseErrorCode.SUCCESSGOOD )
			{
				if ( e.ErrorCode == UpgradeItem.DiagnoseErrorCode.FAILED )
				{
					UpdaterEnvironment.IsLastCheckStatusGood = false;
				}

				lock ( workingUpgrade )
				{
					workingUpgrade.Remove( e.ObjId );
				}
			}

			checkUpgradesBarrier.RemoveParticipant();
		}
	}
}
