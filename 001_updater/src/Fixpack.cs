/*
 * Plain property bag for one update package: an id, a selection flag, display strings, an
 * InstallStatus code and paths to the status and result images.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace updater
{
   internal class Fixpack
    {
        public string ObjId { get; set; }
        public bool Select { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public string Reboot { get; set; }
        public string Size { get; set; }
        public string Status { get; set; }
        public InstallStatus StatusCode{ get; set; }
        public string Description { get; set; }
        public string StatusImg { get; set; }
        public string ResultImg { get; set; }
    }
}
