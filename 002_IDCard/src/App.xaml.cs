/*
 * Starts the WPF application only when no other copy holds the named mutex, then picks a UI
 * language from the user's default Windows UI language and loads the matching resource dictionary.
 * OnStartup calls SingleInstance first and shuts down a second copy before any resources load.
 * Otherwise GetSupportedLangID turns the Windows language ID into a short code that names a
 * MUI/<code>.xaml dictionary, and Arabic also switches the start window. Failures during language
 * setup are logged through LogtoFile and fall back to English.
 */
using IDCard.misc;
using System;
using System.Runtime.InteropServices;
using System.Windows;
namespace IDCard
{
    // <summary>
    // Interaction logic for App.xaml
    // </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Returns the LANGID of the current user's UI language, whose low bits hold the primary
        /// language that the mapping below tests.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern UInt16 GetUserDefaultUILanguage();

        /// <summary>
        /// Name of the system-wide mutex that marks a running instance; every copy of the app must
        /// use the same string.
        /// </summary>
        private const string INSTANCEMUTEXGUID = "{1B1F4FB2-C2D3-46CC-BBE5-05DF283A7029}";
        /// <summary>
        /// Held in a field so the object, whose finalizer releases the mutex, stays reachable while
        /// the application runs.
        /// </summary>
        private SingleInstance singleInstance;

        /// <summary>
        /// Maps the user's UI language to a resource code, and returns "EN" for unlisted languages
        /// or when the API call throws.
        /// </summary>
        private static string GetSupportedLangID()
        {
            string sLangID = "EN";
            
            try
            {
                UInt16 uiLangID = GetUserDefaultUILanguage();
                // Keeps the low byte so regional variants share one code, e.g. 0x0409 and 0x0809
                // both become 0x09 and map to "EN".
                UInt16 languageId = (UInt16)(uiLangID & 0xFF);
                // Chinese is the one case that also looks at the full ID: 0x0804 (or bare 0x0004)
                // gives "ZH-CHS", while 0x0404 shares low byte 0x04 and gives "ZH-CHT".
                if (languageId == 0x09)
                { sLangID = "EN"; }
                else if (languageId == 0x12)
                { sLangID = "KO"; }
                else if (languageId == 0x01)
                { sLangID = "AR"; }
                else if (languageId == 0x02)
                { sLangID = "BG"; }
                else if (languageId == 0x04)
                { if ((uiLangID == 0x0004) || (uiLangID == 0x0804)) { sLangID = "ZH-CHS"; } else { sLangID = "ZH-CHT"; } }
                else if (languageId == 0x05)
                { sLangID = "CS"; }
                else if (languageId == 0x06)
                { sLangID = "DA"; }
                else if (languageId == 0x07)
                { sLangID = "DE"; }
                else if (languageId == 0x08)
                { sLangID = "EL"; }
                else if (languageId == 0x0A)
                { sLangID = "ES"; }
                else if (languageId == 0x0B)
                { sLangID = "FI"; }
                else if (languageId == 0x0C)
                { sLangID = "FR"; }
                else if (languageId == 0x0E)
                { sLangID = "HU"; }
                else if (languageId == 0x10)
                { sLangID = "IT"; }
                else if (languageId == 0x11)
                { sLangID = "JA"; }
                else if (languageId == 0x13)
                { sLangID = "NL"; }
                else if (languageId == 0x14)
                { sLangID = "NO"; }
                else if (languageId == 0x15)
                { sLangID = "PL"; }
                else if (languageId == 0x16)
                { sLangID = "PT"; }
                else if (languageId == 0x18)
                { sLangID = "RO"; }
                else if (languageId == 0x19)
                { sLangID = "RU"; }
                else if (languageId == 0x1A)
                { sLangID = "HR"; }
                else if (languageId == 0x1B)
                { sLangID = "SK"; }
                else if (languageId == 0x1D)
                { sLangID = "SV"; }
                else if (languageId == 0x1F)
                { sLangID = "TR"; }
                else if (languageId == 0x24)
                { sLangID = "SL"; }
                else if (languageId == 0x1E)
                { sLangID = "TH"; }
                else
                { sLangID = "EN"; }
            }
            catch (Exception ex)
            {
                // sLangID keeps its "EN" starting value here, so a failing call still yields a
                // usable dictionary name.
                LogtoFile.WriteLog("", (Int32)LogtoFile.LogLevel.Ex, ex.ToString(), "");
            }


            return sLangID;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            
            // Runs first so a second instance exits without loading resources or showing a window.
            if(!SingleInstance())
            {
                this.Shutdown();
                return;
            }
            
            // Declared outside the try so the catch can log which code was being loaded.
            string sLangID = null;
            try
            {
                sLangID = GetSupportedLangID();
                // Arabic gets its own start window, ARBWindow.xaml, in place of the default
                // StartupUri.
                if (sLangID.ToLower() == "ar".ToLower())
                {
                    this.StartupUri = new Uri("ARBWindow.xaml", UriKind.Relative);
                }

                // Replaces the application's resources with the dictionary named by the code, e.g.
                // "KO" loads MUI/KO.xaml from the IDCard assembly; a dictionary that cannot be
                // loaded throws into the catch.
                Application.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/" + sLangID + ".xaml");
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog("", (Int32)LogtoFile.LogLevel.Ex, "MUI: " + sLangID, "");
                LogtoFile.WriteLog("", (Int32)LogtoFile.LogLevel.Ex, ex.ToString(), "");
                // Falls back to the English dictionary so the UI still has its strings.
                Application.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/en.xaml");
            }
        }

        /// <summary>
        /// Check for application single instance
        /// </summary>
        private bool SingleInstance()
        {
            // The constructor creates or opens the mutex; IsSingleInstance is true only when this
            // process created it.
            singleInstance = new SingleInstance(INSTANCEMUTEXGUID);
            if (!singleInstance.IsSingleInstance)
            {
                return false;
            }
            return true;
        }
    }
}
