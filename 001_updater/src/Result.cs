using System;

namespace updater
{
    /// <summary>
    /// Holds one download outcome for the UI. All fields are strings, including the return code
    /// ("0" Cancelled, "1" Update Successful, "2" Error), so they pass through without conversion.
    /// </summary>
    class Result
    {
        public string sObjId = String.Empty;
        public string sFixpackName = String.Empty;
        public string sGUID = String.Empty;
        public string sURL = String.Empty;
        public string sReturnedCode = String.Empty;
        public string sMessage = String.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ObjId">Id of the msgbox currently displayed. Used by the web backend for proper pmsg rendering</param>
        /// <param name="GUID">GUID of the currently downloaded fixpack</param>
        /// <param name="FixpackName">Fixpack Name</param>
        /// <param name="URL">URL of the server</param>
        /// <param name="ReturnCode">0=Cancelled 1=Update Successful 2=Error</param>
        /// <param name="Message">Error message, if any</param>
        public Result(string ObjId, string GUID, string FixpackName, string URL, string ReturnCode, string Message)
        {
            this.sObjId = ObjId;
            this.sGUID = GUID;
            this.sFixpackName = FixpackName;
            this.sURL = URL;
            this.sReturnedCode = ReturnCode;
            this.sMessage = Message;
        }
    }
}
