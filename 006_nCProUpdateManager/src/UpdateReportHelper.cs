/*
 * Collects what an update installed and writes it out as a comma-separated text file.
 * UpdateReportHelper holds the one UpdateReport for the process. Callers add ReportItem entries
 * and set ReportVersion while the update runs, then call Export to write everything out. Export
 * returns false with Error set instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace nCProUpdateManager
{
    /// <summary>
    /// Keeps the report of what an update installed; one for the process, like the worker.
    /// </summary>
    public class UpdateReportHelper
    {
        /// <summary>
        /// Lazy creates the instance on first use, thread-safely by default, and the private
        /// constructor stops any other instance from being created.
        /// </summary>
        private static readonly Lazy<UpdateReportHelper> lazy = new Lazy<UpdateReportHelper>(() => new UpdateReportHelper());
        public static UpdateReportHelper Instance { get { return lazy.Value; } }

        public UpdateReport UpdaterReport { get; } = new UpdateReport();

        private UpdateReportHelper() { }
    }

    /// <summary>
    /// The items installed, and the version the update brought when it succeeded.
    /// </summary>
    public class UpdateReport
    {
        private const string FileName = "UpdateReport.txt";
        /// <summary>
        /// Kept in insertion order, which is the order in which Export writes the rows.
        /// </summary>
        private readonly List<ReportItem> m_Items = new List<ReportItem>();

        public string ReportVersion { get; set; }
        /// <summary>
        /// Null until an Export fails; a later successful Export does not clear it.
        /// </summary>
        public string Error { get; private set; }

        public void AddItem(ReportItem item)
        {
            m_Items.Add(item);
        }

        /// <summary>
        /// Writes UpdateReport.txt into the folder, creating it; false with Error on failure.
        /// </summary>
        public bool Export(string folder)
        {
            try
            {
                Directory.CreateDirectory(folder);
                // false overwrites any earlier report in the folder rather than appending to it.
                using (TextWriter writer = new StreamWriter(Path.Combine(folder, FileName), false))
                {
                    // The file holds a timestamped header, then a Version line only when one is
                    // set, then the column headings, then one row per item. Each row uses the enum
                    // name as its Type, for example MSI, name, version.
                    writer.WriteLine("Update Report, {0:yyyyMMdd HH:mm:ss}", DateTime.Now);
                    if (!string.IsNullOrEmpty(ReportVersion))
                        writer.WriteLine("Version, {0}", ReportVersion);
                    writer.WriteLine("Type, Name, Version");
                    foreach (ReportItem item in m_Items)
                        writer.WriteLine("{0}, {1}, {2}", item.Type, item.Name, item.Version);
                }
                return true;
            }
            catch (Exception ex)
            {
                Error = "Report export exception: " + ex.Message;
                return false;
            }
        }
    }

    public class ReportItem
    {
        public enum ReportItemType
        {
            MSI,
            KB,
            WDAC
        }

        public ReportItem(string name, string version, ReportItemType type)
        {
            Name = name;
            Version = version;
            Type = type;
        }

        public string Name { get; private set; }
        public string Version { get; private set; }
        public ReportItemType Type { get; private set; }
    }
}
