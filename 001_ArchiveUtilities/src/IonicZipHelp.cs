/*
 * Packs and unpacks zip archives with the DotNetZip (Ionic.Zip) library. CreateZip gathers files
 * through DirExplore and streams each into a new archive under its path relative to the zipped
 * folder. UnZipFiles streams the entries back out under an output folder. ExtractDirectory pulls
 * entries from an open ZipFile by directory and file name, both allowing "*" wildcards.
 * UnPackBaseFiles extracts a database backup and a saved registry file into a work area.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Security.AccessControl;

using System.Linq;

// Ionic
using Ionic.Zip;

namespace ArchiveUtilities
{
    public class IonicZipHelp
    {       
        private const string REGISTRY_FILE = "savedRegistry.reg";
         
        /// <summary>
        /// Extracts every .bak entry in the archive's DBStore directory into workArea, overwriting
        /// existing files. It then extracts the registry file from the archive root using the
        /// library's default action for existing files. It always returns an empty string.
        /// </summary>
        static public string UnPackBaseFiles(ZipFile zip, string workArea)
        {
            // Extract Database .bak file
            zip.ExtractSelectedEntries("name = *.bak", "DBStore", workArea, ExtractExistingFileAction.OverwriteSilently);

            // Extract registry entries 
            string targetFile = String.Format("name = {0}", REGISTRY_FILE);
            zip.ExtractSelectedEntries(targetFile, "/", workArea);

            return String.Empty;
        }

        /// <summary>
        /// Extracts the entries whose directory matches source and whose file name matches filter,
        /// with "*" meaning any run of characters. A "c:\" drive prefix is dropped from source so
        /// it compares with the drive-less entry paths. A source with "*" is matched one segment at
        /// a time. Otherwise, recursive mode matches the source text as a directory prefix, and
        /// non-recursive mode lets the library select files in that directory only.
        /// </summary>
        static internal void ExtractDirectory(ZipFile zippedArchive, 
            string source, string destination, string filter,
            ExtractExistingFileAction mode, bool recursive)
        {
            string cleanSource = source.Replace("c:\\", "").Replace("C:\\", "");
            
            // Turns the glob into an anchored regex by escaping "." and turning "*" into ".*";
            // e.g. "*.log" becomes "^.*\.log$". Other characters stay regex syntax.
            Regex fileFilter = new Regex("^" + filter.Replace(".", "\\.").Replace("*", ".*") + "$");
            if (source.Contains('*'))
            {
                string[] arCmpSource = cleanSource.Split("\\/".ToCharArray());
                foreach (var file in zippedArchive)
                {
                    if (!file.IsDirectory)
                    {
                        string[] arDir = Path.GetDirectoryName(file.FileName).Split("\\/".ToCharArray());

                        bool validSourceDir = true;
                        // An entry with fewer directory levels than source can't match, while
                        // deeper ones can, because only the first levels are compared. Example:
                        // "Data\*" takes "Data/Run1/a.txt" but not "Data/a.txt".
                        if (arDir.Length >= arCmpSource.Length)
                        {
                            for (int pathIdx = 0; pathIdx < arCmpSource.Length; ++pathIdx)
                            {
                                // A wildcard segment is matched as its own glob, and a plain
                                // segment must be equal exactly, case included.
                                if (arCmpSource[pathIdx].Contains('*'))
                                {
                                    Regex dirMatch = new Regex("^" + arCmpSource[pathIdx].Replace(".", "\\.").Replace("*", ".*") + "$");
                                    if (dirMatch.IsMatch(arDir[pathIdx]))
                                        continue;
                                    validSourceDir = false;
                                    break;
                                }

                                if (arCmpSource[pathIdx] != arDir[pathIdx])
                                {
                                    validSourceDir = false;
                                    break;
                                }
                            }

                            if ( validSourceDir )
                                if (fileFilter.IsMatch(Path.GetFileName(file.FileName)))
                                {
                                    file.Extract(destination, mode);
                                }
                        }
                    }
                }
            }
            else if (recursive)
            {
                // The entry's directory text must start with the source text, which takes in every
                // subdirectory below it.
                foreach (var file in zippedArchive)
                {
                    string fileName = file.FileName;

                    // Match the file path
                    if (Path.GetDirectoryName(fileName).StartsWith(cleanSource))
                    {
                        if (fileFilter.IsMatch(Path.GetFileName(fileName)))
                        {
                            file.Extract(destination, mode);
                        }
                    }
                }
            }
            else
            {
                // The library's selection syntax needs the form "name = <pattern>".
                filter = "name = " + filter;
                zippedArchive.ExtractSelectedEntries(filter, cleanSource, destination, mode);
            }
        }

        /// <summary>
        /// Replaces any archive at zipFileName with the files under dirToZip that match fileFilter.
        /// Files that are both hidden and system, or that can't be read, are left out without
        /// error. allowWriteShare lets the code read files that are still open for writing
        /// elsewhere.
        /// </summary>
        public static void CreateZip(string zipFileName, string dirToZip, string fileFilter, bool includeSubs, bool allowWriteShare)
        {
            // turn pathLocal into an absolute path
            dirToZip = Path.GetFullPath(dirToZip);

            // Turn Zipfilename into an absolute path
            zipFileName = Path.GetFullPath(zipFileName);

            Stack<FileInfo> fileStack = DirExplore(dirToZip, includeSubs, fileFilter);

            if (File.Exists(zipFileName))
                File.Delete(zipFileName);

            using (ZipOutputStream create = new ZipOutputStream(File.Create(zipFileName)))
            {
                create.CompressionLevel = Ionic.Zlib.CompressionLevel.BestCompression;

                byte[] buffer;
                foreach (FileInfo item in fileStack)
                {

                    // Only files with both attributes are skipped; a file that is only hidden or
                    // only system is kept.
                    if ((File.GetAttributes(item.FullName) & (FileAttributes.Hidden | FileAttributes.System)) == (FileAttributes.Hidden | FileAttributes.System))
                    {
                        continue;
                    }

                    FileShare share = allowWriteShare?FileShare.ReadWrite:FileShare.Read;
                    try
                    {
                        using (FileStream stream = new FileStream(item.FullName, FileMode.Open, FileAccess.Read, share))
                        {
                            buffer = new byte[stream.Length];
                            stream.Read(buffer, 0, buffer.Length);
                        }
                    }
                    catch ( Exception )
                    {
                        // Silently continue - if it cannot be obtained, then move onto the next element
                        continue;
                    }

                    // The entry name is the path relative to dirToZip, with the folder and its
                    // separator removed; e.g. "C:\work" and "C:\work\sub\a.txt" give "sub\a.txt".
                    string zipEntryName = item.FullName.Remove(0, dirToZip.Length + 1);
                    // Each entry's creation time is the time of zipping, not the file's own time.
                    create.PutNextEntry(zipEntryName).CreationTime = DateTime.Now;
                    create.Write(buffer, 0, buffer.Length);
                }
            }
        }

        static char[] _spinnerChars = {'-','\\','|','/'};

        /// <summary>
        /// Collects matching files using an explicit stack of folders in place of recursion, and
        /// descends into subfolders only when includeSub is set. A folder that throws while being
        /// listed is skipped together with its subfolders. Enumerating the returned Stack yields
        /// the files in reverse order of discovery.
        /// </summary>
        private static Stack<FileInfo> DirExplore(string srcDirPath, bool includeSub, string filter)
        {
            try
            {
                Stack<DirectoryInfo> stackSubDirs = new Stack<DirectoryInfo>();
                Stack<FileInfo> fileStack = new Stack<FileInfo>();
                DirectoryInfo dirInfo = new DirectoryInfo(Path.GetFullPath(srcDirPath));
                stackSubDirs.Push(dirInfo);

                while (stackSubDirs.Count > 0)
                {
                    DirectoryInfo temp = stackSubDirs.Pop();

                    try
                    {
                        // Retrieve all files, fill the stack
                        foreach (FileInfo fi in temp.GetFiles(filter))
                        {
                            fileStack.Push(fi);
                        }

                        // include subs was specified?
                        if (includeSub)
                        {
                            foreach (DirectoryInfo di in temp.GetDirectories())
                            {
                                stackSubDirs.Push(di);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }

                return fileStack;
            }
            catch (Exception)
            {
                // Errors outside the per-folder loop, such as an invalid start path, reach the
                // caller.
                throw;
            }
        }

        /// <summary>
        /// Writes every file entry under outputFolder, keeping its relative path. Directory
        /// entries, which have no file name, and any entry whose name contains ".ini" are skipped.
        /// </summary>
        public static void UnZipFiles(string zipFileName, string outputFolder)
        {
            using (ZipInputStream inputZip = new ZipInputStream(File.OpenRead(zipFileName)))
            {
                ZipEntry ent;
                // The trailing separator stops the containment check from accepting a sibling
                // folder, such as "out2" for "out".
                string baseDir = Path.GetFullPath(outputFolder + "\\");

                while ((ent = inputZip.GetNextEntry()) != null)
                {
                    // Auto path creation
                    string directoryName = outputFolder;
                    string fileName = Path.GetFileName(ent.FileName);
                    if (!string.IsNullOrEmpty(directoryName))
                    {
                        Directory.CreateDirectory(directoryName);
                    }
                    if (!string.IsNullOrEmpty(fileName) && ent.FileName.IndexOf(".ini") < 0)
                    {
                        // A space right after a backslash is removed, so "out" plus " a.txt" gives
                        // "out\a.txt".
                        string fullName = (outputFolder + "\\" + ent.FileName).Replace("\\ ", "\\");

                        // Only entries that resolve inside the output folder are written
                        if (!Path.GetFullPath(fullName).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                            continue;

                        // Double-ended create dir
                        string fileDirNameFile = Path.GetDirectoryName(fullName);
                        // An entry in a subfolder needs that folder created before its file.
                        if (!Directory.Exists(fileDirNameFile))
                            Directory.CreateDirectory(fileDirNameFile);

                        // Read and write the file contents - In this case the output location is outputFolder ... basically resulting in a copy
                        using (FileStream outFile = File.Create(fullName))
                        {
                            int size = 2048;
                            byte[] data = new byte[2048];
                            // Read returns only the current entry's bytes and returns 0 at the
                            // entry's end, which ends the copy.
                            while (true)
                            {
                                size = inputZip.Read(data, 0, data.Length);
                                if (size > 0)
                                {
                                    outFile.Write(data, 0, size);
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
    } // Class closing brace
}
