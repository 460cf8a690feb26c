using System.IO;

namespace nCProUpdateManager
{
    class InstallerSettings
    {
        /// <summary>
        /// Installation from USB, network or Hard Disk
        /// </summary>
        public bool InstallFromUSB { get; set; } = true;

        /// <summary>
        /// Gets or Sets Installer Path
        /// </summary>
        public string InstallerPath { get; set; }
    }
}
