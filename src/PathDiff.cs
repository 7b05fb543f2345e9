/*
 * Compares two directory trees by their .rpf pack files: both trees are listed, packs are matched
 * by path relative to each root, and each pack present in both trees is opened so its entries can
 * be matched by a normalized internal name. Results go into one DiffResults for the pack paths
 * plus one DiffResults per shared pack, keyed by its relative path. ComparePaths drives the run:
 * it creates the report log, validates the inputs, builds both listings, compares, then writes a
 * summary, a pack file breakdown and a per-pack entry breakdown to the report log and shows the
 * summary in a message box.
 */
namespace BuildDiff
{
    using log4net;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class PathDiff
    {
        #region Public Properties
        public ILog ReportLog { get; set; }
        #endregion // Public Properties

        /// <summary>
        /// Returns false only when a directory does not exist; identical paths and completed
        /// comparisons both return true. ReportLog is created before validation, so the report file
        /// is set up even when the inputs are rejected.
        /// </summary>
        public bool ComparePaths(string path1, string path2)
        {
            //Create the ReportingLog
            ReportLog =
                BuildDiff.Log.CreateReportingLog(path1, path2);

            // validate params
            if (!System.IO.Directory.Exists(path1))
            {
                ShowErrorDialog("Invalid directory: " + path1);
                return false;
            }

            if (!System.IO.Directory.Exists(path2))
            {
                ShowErrorDialog("Invalid directory: " + path2);
                return false;
            }

            // Normalizing to absolute paths lets the equality check catch the same folder given in
            // two spellings, and gives each listing an absolute root to strip. string.Equals is
            // ordinal, so paths that differ only in letter case go on to a full comparison.
            string pathA = System.IO.Path.GetFullPath(path1);
            string pathB = System.IO.Path.GetFullPath(path2);

            if (pathA.Equals(pathB))
            {
                ShowErrorDialog("Paths are identical: " + pathA);
                return true; //No need to continue
            }

            // Each listing strips its own root, so entries from both trees share keys: with root
            // C:\a, the file C:\a\x\y.rpf is keyed as \x\y.rpf.
            DirectoryListing path1Listing = new DirectoryListing();
            path1Listing.GenerateListing(pathA);

            DirectoryListing path2Listing = new DirectoryListing();
            path2Listing.GenerateListing(pathB);

            RPFDiffResults rpfResults = CompareRPFFiles(path1Listing, path2Listing);

            // Reporting reads ReportLog, which was assigned at the start of this method.
            ProcessRPFFileResults(rpfResults, path1Listing, path2Listing);

            return true;
        }

        #region Reporting
        /// <summary>
        /// Builds a three-line summary of one DiffResults; the listings supply only their root
        /// paths for the labels.
        /// </summary>
        private string GetFileResultsSummary(DiffResults results,
            DirectoryListing path1, DirectoryListing path2)
        {
            var onlyInA = results.GetMatchingState(eDiffState.eOnlyInA);
            var onlyInB = results.GetMatchingState(eDiffState.eOnlyInB);
            var identical = results.GetMatchingState(eDiffState.eInBoth);

            string reportString = 
                identical.Count + " Files found in both paths \n" +
                onlyInA.Count + " Files found only in " + path1.RootPath + "\n" +
                onlyInB.Count + " Files found only in " + path2.RootPath;

            return reportString;
        }

        /// <summary>
        /// Sums the per-pack entry counts over every pack stored in RPFInternalDiffs. Packs that
        /// failed to open are not stored there and add nothing to these totals.
        /// </summary>
        private string GetRPFResultsSummary(
            RPFDiffResults results,
            DirectoryListing path1,
            DirectoryListing path2)
        {
            int onlyInA = 0;
            int onlyInB = 0;
            int identical = 0;

            foreach (var rpf in results.RPFInternalDiffs)
            {
                DiffResults rpfDiff = rpf.Value;

                var missing1 = rpfDiff.GetMatchingState(eDiffState.eOnlyInA);
                var missing2 = rpfDiff.GetMatchingState(eDiffState.eOnlyInB);
                var matching = rpfDiff.GetMatchingState(eDiffState.eInBoth);

                onlyInA += missing1.Count();
                onlyInB += missing2.Count();
                identical += matching.Count();
            }

            string reportString =
               identical + " Files found in RPFs matching in both paths \n" +
               onlyInA + " Files found only in " + path1.RootPath + "\n" +
               onlyInB + " Files found only in " + path2.RootPath;

            return reportString;
        }

        /// <summary>
        /// Sends detailed info on a comparison result back to the Log
        /// </summary>
        /// <param name="log">Reporting Log</param>
        /// <param name="rpfDiff">Comparison Object</param>
        /// <param name="reportType"></param>
        private void ReportDetails(
            ILog log,
            DiffResults rpfDiff,
            eDiffState reportType)
        {
            // Names are logged one per line, in the dictionary's enumeration order.
            var missingFrom = rpfDiff.GetMatchingState(reportType);
            foreach (string file in missingFrom)
            {
                log.Info(file);
            }
        }

        /// <summary>
        /// Sends detailed info on an RPF comparison result back to the Log
        /// </summary>
        /// <param name="log">Reporting Log</param>
        /// <param name="results">Comparison Object</param>
        /// <param name="path1"></param>
        /// <param name="path2"></param>
        private void ReportRPFDiffDetails(
            ILog log,
            RPFDiffResults results,
            DirectoryListing path1,
            DirectoryListing path2)
        {
            // Writes a section for each pack with at least one differing entry. For example, 3
            // entries only in A and 2 only in B give a header, "Total Diffs: 5", then each list
            // under its own count.
            log.Info("\n\n------------ Detailed RPF Breakdown ------------");
            foreach (var rpf in results.RPFInternalDiffs)
            {
                string rpfName = rpf.Key;
                DiffResults rpfDiff = rpf.Value;

                var missing1 = rpfDiff.GetMatchingState(eDiffState.eOnlyInA);
                var missing2 = rpfDiff.GetMatchingState(eDiffState.eOnlyInB);

                int missingCountForA = missing1.Count();
                int missingCountForB = missing2.Count();

                int totalMismatch = missingCountForA + missingCountForB;
                
                bool missingA = missing1.Count() > 0;
                bool missingB = missing2.Count() > 0;
                
                // Packs whose entries all match are left out of the breakdown entirely.
                if (!missingA && !missingB)
                    continue;

                log.Info("-- RPF: " + rpfName);
                log.Info("Total Diffs: " + totalMismatch + "\n");

                if (missingA)
                {
                    log.Info("Only in A: " + missingCountForA);
                    foreach (string file in missing1)
                    {
                        log.Info(file);
                    }

                    log.Info("");
                }

                if (missingB)
                {
                    log.Info("Only in B: " + missingCountForB);
                    foreach (string file in missing2)
                    {
                        log.Info(file);
                    }

                    log.Info("");
                }

                log.Info("");
                
            }
        }

        /// <summary>
        /// Shows the pack file summary in a message box titled "File Results" instead of writing it
        /// to the log.
        /// </summary>
        private void ProcessFileResults(DiffResults results, DirectoryListing path1, DirectoryListing path2)
        {
            string fileReportResult = GetFileResultsSummary(results, path1, path2);

            ShowErrorDialog(fileReportResult, "File Results");
        }

        /// <summary>
        /// Reports on Files that don't exist in both paths - anywhere.
        /// </summary>
        /// <param name="results"></param>
        /// <param name="path1"></param>
        /// <param name="path2"></param>
        private void ReportFileDiffDetails(
            ILog log,
            DiffResults results,
            DirectoryListing path1,
            DirectoryListing path2)
        {
            // Unlike the per-pack breakdown, this section always prints something: "Identical"
            // when no pack file is missing from either tree.
            log.Info("\n\n------------ Detailed File Breakdown ------------");

            var missing1 = results.GetMatchingState(eDiffState.eOnlyInA);
            var missing2 = results.GetMatchingState(eDiffState.eOnlyInB);

            int missingCountForA = missing1.Count();
            int missingCountForB = missing2.Count();

            int totalMismatch = missingCountForA + missingCountForB;

            bool missingA = missing1.Count() > 0;
            bool missingB = missing2.Count() > 0;

            if (!missingA && !missingB)
                log.Info("Identical");
            else
            {
                log.Info("Total Diffs: " + totalMismatch);
            }

            if (missingA)
            {
                log.Info("Only in A: " + missingCountForA);
                foreach (string file in missing1)
                {
                    log.Info(file);
                }
            }

            // With bool operands, & gives the same result as &&; the blank separator appears only
            // when both lists are printed.
            if (missingA & missingB)
                log.Info("\n");

            if (missingB)
            {
                log.Info("Only in B: " + missingCountForB);
                foreach (string file in missing2)
                {
                    log.Info(file);
                }
            }

        }


        /// <summary>
        /// Writes the whole report in a fixed order: the compared roots, the pack file summary, the
        /// summed entry summary, the pack file breakdown, then the per-pack breakdown. Both
        /// summaries are then repeated in a dialog.
        /// </summary>
        private void ProcessRPFFileResults(RPFDiffResults rpfResults, DirectoryListing path1, DirectoryListing path2)
        {
            var log = ReportLog;

            log.Info("------------ TLDR Summary ------------");

            log.Info("Compared paths:");
            log.Info("Path A: " + path1.RootPath);
            log.Info("Path B: " + path2.RootPath);

            log.Info("\n\nResults summary: ");

            log.Info("\nFile diffs:");
            string fileReportResult =
                GetFileResultsSummary(rpfResults.FileDiffResults, path1, path2);
            log.Info(fileReportResult);

            log.Info("\nRPF diffs:");
            string rpfReportString = GetRPFResultsSummary(rpfResults, path1, path2);
            log.Info(rpfReportString);

            ReportFileDiffDetails(log, rpfResults.FileDiffResults, path1, path2);

            ReportRPFDiffDetails(log, rpfResults, path1, path2);

            // The report logger is named after the appender's File value, so its name tells the
            // user where the report was written.
            ShowErrorDialog(fileReportResult 
                + "\n\n" 
                + rpfReportString
                + "\n\n Logged to file: " + ReportLog.Logger.Name, 
                "RPF Results");
        }
        #endregion // Reporting

        /// <summary>
        /// Pack file presence is compared first, using only the relative .rpf paths; other files in
        /// the trees play no part. Each pack found in both trees is then opened on both sides and
        /// its entries are diffed. Mismatched entries are added to CountMismatching across all
        /// packs.
        /// </summary>
        private RPFDiffResults CompareRPFFiles(
            DirectoryListing path1Listing, 
            DirectoryListing path2Listing)
        {
            RPFDiffResults ret = new RPFDiffResults();

            //Inital File-based comparison
            var fileDiffs = CompareFiles(path1Listing.RelativeRPFFiles, path2Listing.RelativeRPFFiles);

            ret.FileDiffResults = fileDiffs;

            //Look through the Files that are the same between both RPF Collections - they need to be tallied
            var sameFiles = fileDiffs.GetMatchingState(eDiffState.eInBoth);
            foreach(var rpfPath in sameFiles)
            {
                // Prefixing each root undoes the stripping done by the listing, giving the pack's
                // absolute path in each tree.
                string fullPath1 = path1Listing.GetFullPath(rpfPath);
                string fullPath2 = path2Listing.GetFullPath(rpfPath);
                
                PackFileModel model1 = new PackFileModel();
                // LoadPackFile throws FileNotFoundException, which is not caught here, if the file
                // is gone since the listing was built.
                bool loaded1 = model1.LoadPackFile(fullPath1);
                if (!loaded1)
                {
                    // A pack that fails to open is skipped: it gets no RPFInternalDiffs entry and
                    // adds nothing to CountMismatching.
                    Log.DebugLog.Error("Failed to open " + fullPath1 + " skipping comparison");
                    continue;
                }

                PackFileModel  model2 = new PackFileModel();
                bool loaded2 = model2.LoadPackFile(fullPath2);
                if (!loaded2)
                {
                    Log.DebugLog.Error("Failed to open " + fullPath2 + " skipping comparison");
                    // The first pack is already open and must be closed before this pack is
                    // skipped.
                    model1.UnloadPackFile();
                    continue;
                }

                try
                {
                    //Generate the diff for from path1 to path2
                    DiffResults internalRPFDiffResult = new DiffResults();
                    // The relative pack path is the key; it comes from a HashSet, so each shared
                    // pack is added at most once.
                    ret.RPFInternalDiffs.Add(rpfPath, internalRPFDiffResult);

                    //Check every file entry in path A, look for a match in path B
                    foreach (RSG.ManagedRage.PackEntry entry1 in model1.RPFdata.Entries)
                    {
                        DiffStatus status = new DiffStatus();

                        // Both sides key and look up entries by the same generated name, so the
                        // two archives are compared by that name.
                        string path = GeneratePackEntryFileName(entry1);
                        var entry2 = model2.RPFdata.FindEntry(path);
                    
                        if (entry2 == null)
                            status.DiffState = eDiffState.eOnlyInA;
                        else
                            status.DiffState = eDiffState.eInBoth;

                        // Dictionary.Add throws if two entries in A produce the same generated
                        // name.
                        internalRPFDiffResult.FileDiffs.Add(path, status);
                    }

                    //Now we need to find all the entries that are in path B but not A
                    foreach (RSG.ManagedRage.PackEntry entry2 in model2.RPFdata.Entries)
                    {
                        DiffStatus status = new DiffStatus();

                        string path = GeneratePackEntryFileName(entry2);
                        var entry1 = model1.RPFdata.FindEntry(path);

                        if (entry1 == null)
                        {
                            status.DiffState = eDiffState.eOnlyInB;
                            internalRPFDiffResult.FileDiffs.Add(path, status);
                        }
                    }

                    //Cycle through all the entries, update counts, show mismatches
                    var onlyInA = internalRPFDiffResult.GetMatchingState(eDiffState.eOnlyInA);
                    var onlyInB = internalRPFDiffResult.GetMatchingState(eDiffState.eOnlyInB);
                    var inBoth = internalRPFDiffResult.GetMatchingState(eDiffState.eInBoth);

                    // The debug log gets a per-pack message only on mismatch. For example, 10
                    // shared entries, 2 only in A and none in B give "10 Files found in both
                    // paths" followed by "2 Files found only in" and the A pack path.
                    if (onlyInA.Count() > 0 || onlyInB.Count() > 0)
                    {
                        string report = inBoth.Count + " Files found in both paths \n";

                        if(onlyInA.Count() > 0)
                        {
                            report += onlyInA.Count + " Files found only in " + fullPath1;

                            if (onlyInB.Count() > 0)
                            {
                                report += "\n";
                            }
                        }

                        if(onlyInB.Count() > 0)
                            report += onlyInB.Count + " Files found only in " + fullPath2;

                        Log.DebugLog.Debug("RPF contents mismatch: " + rpfPath + " \n" + report);
                    }

                    // CountMismatching is a running total over every compared pack, not a count of
                    // packs.
                    ret.CountMismatching += onlyInA.Count() + onlyInB.Count();
                }
                finally
                {
                    // Closing both packs here releases them even when the comparison throws.
                    model1.UnloadPackFile();
                    model2.UnloadPackFile();
                }
            }

            return ret;
        }

        private string GeneratePackEntryFileName(RSG.ManagedRage.PackEntry entry)
        {
            // An entry with an empty or whitespace Path is named by Name alone; otherwise Path and
            // Name are joined with a slash. For example, Path data\x and Name a.txt give
            // data/x/a.txt.
            string path;

            if (string.IsNullOrWhiteSpace(entry.Path))
                path = entry.Name;
            else
                path = string.Format("{0}/{1}", entry.Path, entry.Name);

            // Backslashes become slashes, so names built from either separator compare equal.
            path = path.Replace('\\', '/');

            return path;
        }
         
        /// <summary>
        /// There will be redundant extra data here since we need to track each item as it exists in three lists
        /// 1. Only in Path 1, 2/ Only in path 2, 3/ matching in both files
        /// No unique IDs are being taken over by MD5 or other hasing methods to keep the relative path table aligned 
        /// with the hash and local results returned.
        /// </summary>
        /// <param name="path1Files"></param>
        /// <param name="path2Files"></param>
        /// <returns></returns>
        private DiffResults CompareFiles(HashSet<string> path1Files, HashSet<string> path2Files)
        {
            //file path, seen in path1, seen in path2
            //Find everything in full comparisons
            DiffResults ret = new DiffResults();

            // First iteration over A, so we can particularly note items that exist only in A.
            foreach (string filePath in path1Files)
            {
                // The sets are built with the default comparer, which is case-sensitive, so \X.rpf
                // and \x.rpf count as two different files, one on each side.
                DiffStatus status = new DiffStatus();

                if (path2Files.Contains(filePath))
                {
                    status.DiffState = eDiffState.eInBoth;
                }
                else
                {
                    status.DiffState = eDiffState.eOnlyInA;
                }

                ret.FileDiffs.Add(filePath, status);
            }

            // Now iterate over B. Ignore any path elements. Anything not found in A but present in B must be added 
            // as only existing in B
            foreach (string filePath in path2Files)
            {
                // Names present in A already have an entry from the first loop; adding them again
                // would make Dictionary.Add throw.
                if (path1Files.Contains(filePath))
                    continue;

                DiffStatus status = new DiffStatus();

                status.DiffState = eDiffState.eOnlyInB;

                ret.FileDiffs.Add(filePath, status);
            }

            return ret;
        }

        private void ShowErrorDialog(string error)
        {
            // Called for result summaries as well as errors; this overload supplies the title
            // "Error".
            ShowErrorDialog(error, "Error");
        }

        private void ShowErrorDialog(string error, string title)
        {
            System.Windows.Forms.MessageBoxButtons buttons =
                System.Windows.Forms.MessageBoxButtons.OK;

            // MessageBox.Show is modal and blocks until the user closes the dialog.
            System.Windows.Forms.MessageBox.Show(error, title, buttons);
        }

    }
}
