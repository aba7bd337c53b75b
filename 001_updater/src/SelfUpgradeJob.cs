/*
 * Reads the self-upgrade description file fpex.xml from the self-upgrade folder at construction
 * and uses it to decide on and start a self-upgrade. The file gives a validation pattern, the
 * files to validate and a version; IsNeedSelfUpgrade compares that version with the running one,
 * and StartInstall hands the batch script, file list and pattern to Launcher.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;

namespace updater
{
	class SelfUpgradeJob
	{
		string[] includedFiles;
        uint selfupgradeversion;

        /// <summary>
        /// The file's existence is checked on each call, but the version was read in the
        /// constructor; a failed read leaves it 0, so no self-upgrade is reported against a current
        /// version of 0 or more.
        /// </summary>
        internal bool IsNeedSelfUpgrade()
        {
            if (File.Exists(Path.Combine(UpdaterEnvironment.SelfUpgradeDirPath, "fpex.xml")) && (selfupgradeversion > UpdaterEnvironment.DwordVersion))
            {
                return true;
            }

            return false;
        }

		string pattern = string.Empty;
		string executablePath = string.Empty;
		
        internal SelfUpgradeJob()
		{
			// get pattern
			pattern = GetSelfUpgradePattern();

			// get files that must be validated through CMS
			includedFiles = GetSelfUpgradeIncludedFiles();

			// get executable file
			executablePath = GetSelfUpgradeExecutablePath();

            selfupgradeversion = GetSelfUpgradeVersion();
		}

		/// <summary>
		/// Launch the new installer
		/// </summary>
		public bool StartInstall()
		{
			Launcher launcher = new Launcher();
			
            // The validation inputs and the true flag go to Launcher unchanged; only
            // INVOKESUCCEEDED counts as success.
            Launcher.LaunchErrorCode errcode = launcher.Launch( executablePath, includedFiles, pattern, true );
			
            if ( errcode != Launcher.LaunchErrorCode.INVOKESUCCEEDED )
			{
				return false;
			}

			return true;
		}

		#region Private methods

		private string[] GetSelfUpgradeIncludedFiles()
		{
			List<string> files = new List<string>();

			try
			{
				XmlDocument doc = new XmlDocument() { XmlResolver = null };
                doc.Load(Path.Combine(UpdaterEnvironment.SelfUpgradeDirPath, "fpex.xml"));

				XmlNodeList nodelist = doc.SelectNodes("/FixpackExtension/Validation/Files/File");

				foreach(XmlNode file in nodelist) 
				{
                    // Each listed name is joined to the self-upgrade folder, so entries are
                    // relative paths; on an error the names gathered so far are still returned.
                    files.Add(Path.Combine(UpdaterEnvironment.SelfUpgradeDirPath, file.InnerText));
				}
			}
			catch (Exception e)
			{
				misc.LogtoFile.WriteLog("", (int)misc.LogLevel.ERROR, e.ToString(), "");
			}

			return files.ToArray();
		}

		private string GetSelfUpgradePattern()
		{
			string str = string.Empty;

			try
			{
				XmlDocument doc = new XmlDocument() { XmlResolver = null };
				doc.Load(Path.Combine(UpdaterEnvironment.SelfUpgradeDirPath, "fpex.xml"));

				// A missing Pattern node throws on InnerText, and the empty default is kept.
				str = doc.SelectSingleNode("/FixpackExtension/Validation/Pattern").InnerText;
			}
			catch (Exception e)
			{
				misc.LogtoFile.WriteLog("", (int)misc.LogLevel.ERROR, e.ToString(), "");
			}

			return str;
		}

        private uint GetSelfUpgradeVersion()
        {
            uint version = 0;
            try
            {    string selfversion = string.Empty;
                 XmlDocument doc = new XmlDocument() { XmlResolver = null };
                 doc.Load(Path.Combine(UpdaterEnvironment.SelfUpgradeDirPath, "fpex.xml"));

                 selfversion = doc.SelectSingleNode("/FixpackExtension/SelfUpgrade/VERSION").InnerText;
                 // Surrounding whitespace is trimmed before parsing; a non-numeric, negative or
                 // too-large value throws and the version stays 0.
                 version = UInt32.Parse(selfversion.Trim());
            }
            catch (Exception e)
            {
                misc.LogtoFile.WriteLog("", (int)misc.LogLevel.ERROR, e.ToString(), "");
            }
            return version;
        }

		private string GetSelfUpgradeExecutablePath()
		{
			return Path.Combine(UpdaterEnvironment.SelfUpgradeDirPath, "FpInstall.bat");
		}

		#endregion
	}
}
