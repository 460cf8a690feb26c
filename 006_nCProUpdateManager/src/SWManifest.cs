using System.Collections.Generic;

namespace nCProUpdateManager
{
    /// <summary>
    /// The update package's manifest (SWManifest_DA.json or SWManifest_PS.json): its version and
    /// its stages, each installed in one run, with a reboot between them.
    /// </summary>
    public class SWManifest
    {
        public string Version { get; set; }
        public List<UpdateStage> Stage { get; set; } = new List<UpdateStage>();
    }

    public class UpdateStage
    {
        public List<UpdateFile> FileList { get; set; } = new List<UpdateFile>();
    }

    /// <summary>
    /// One file of a stage: an MSI, an OS update (.msu) or a WDAC policy (.enforce, .audit).
    /// Removable "yes" lets a failed update roll it back.
    /// </summary>
    public class UpdateFile
    {
        public string FileName { get; set; }
        public string Version { get; set; }
        public string DisplayName { get; set; }
        public string Removable { get; set; }
    }
}
