using System;

namespace updater
{
    /// <summary>
    /// Data in history data list model.
    /// </summary>
    class HistoryData
    {
        /// <summary>
        /// Name of update item.
        /// </summary>
        public string Name { get; set; }

        public string Version { get; set; }

        /// <summary>
        /// Kept as text, so sorting on this field orders characters, not dates.
        /// </summary>
        public string InstallDate { get; set; }

        /// <summary>
        /// reboot mode, "yes" or "no"
        /// </summary>
        public string Reboot { get; set; }
    }
}
