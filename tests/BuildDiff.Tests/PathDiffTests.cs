/*
 * Runs PathDiff.ComparePaths end to end on fresh temp folders filled by RpfWriter and checks three
 * things: the result, the titles of the forms it opened, and the text it appended to the
 * ComparisonReport_*.txt files in the test binaries' folder. Compare is the shared harness: it
 * notes report lengths, closes forms from a timer so the call can return, and reads back only the
 * appended bytes.
 */
namespace BuildDiff.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using Xunit;

    /// <summary>
    /// Runs PathDiff.ComparePaths as Program does, closing each message box it shows.
    /// </summary>
    public class PathDiffTests
    {
        private static readonly string NL = Environment.NewLine;
        private static readonly string Sep = Path.DirectorySeparatorChar.ToString();

        /// <summary>
        /// Without this, log4net writes no report and the assertions have nothing to read; the
        /// static constructor runs it once.
        /// </summary>
        static PathDiffTests()
        {
            log4net.Config.BasicConfigurator.Configure();
        }

        private static string NewFolder(params string[] subfolders)
        {
            // A GUID name gives each call its own folder, so the tests do not share input files.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (string subfolder in subfolders)
            {
                Directory.CreateDirectory(Path.Combine(folder, subfolder));
            }

            return folder;
        }

        /// <summary>
        /// Compares the folders, returns the result, the title of the box shown and what the report gained.
        /// </summary>
        private static bool Compare(string pathA, string pathB, out string title, out string report)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Each existing report's length is kept so that the read-back seeks past earlier text
            // and returns only what this run appended; a report created during the run is read
            // from 0.
            var before = Directory.GetFiles(dir, "ComparisonReport_*.txt").ToDictionary(f => f, f => new FileInfo(f).Length);
            var titles = new List<string>();
            using (var timer = new Timer { Interval = 100 })
            {
                // The Windows Forms timer ticks on this thread, also inside a modal loop, and each
                // tick records and closes every open form. ToList copies the collection first
                // because closing a form removes it.
                timer.Tick += (s, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        titles.Add(form.Text);
                        form.Close();
                    }
                };
                timer.Start();
                bool result = new PathDiff().ComparePaths(pathA, pathB);
                title = string.Join("|", titles);
                report = "";
                foreach (string file in Directory.GetFiles(dir, "ComparisonReport_*.txt"))
                {
                    // FileShare.ReadWrite allows reading while the report may still be open for
                    // writing.
                    using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var reader = new StreamReader(stream))
                    {
                        stream.Seek(before.ContainsKey(file) ? before[file] : 0, SeekOrigin.Begin);
                        report += reader.ReadToEnd();
                    }
                }

                return result;
            }
        }

        [Fact]
        public void ComparesArchivesAndTheirEntries()
        {
            string a = NewFolder();
            string b = NewFolder("sub");
            // x.rpf is in both folders, sharing a.txt and dir/b.txt, with dir/sub/c.txt only in A
            // and dir/d.txt only in B; onlyA.rpf and sub/onlyB.rpf sit on one side each.
            RpfWriter.Write(Path.Combine(a, "x.rpf"), 0, "a.txt", "dir/b.txt", "dir/sub/c.txt");
            RpfWriter.Write(Path.Combine(a, "onlyA.rpf"), 0, "a.txt");
            RpfWriter.Write(Path.Combine(b, "x.rpf"), 0, "a.txt", "dir/b.txt", "dir/d.txt");
            RpfWriter.Write(Path.Combine(b, "sub", "onlyB.rpf"), 0, "a.txt");
            File.WriteAllText(Path.Combine(a, "n.txt"), "");
            File.WriteAllText(Path.Combine(b, "n.txt"), "");

            string title, report;
            Assert.True(Compare(a, b, out title, out report));

            Assert.Equal("RPF Results", title);
            // The summaries end lines with "\n" while the breakdowns below use
            // Environment.NewLine, so each assertion builds its text to match.
            Assert.Contains("1 Files found in both paths \n1 Files found only in " + a + "\n1 Files found only in " + b, report);
            Assert.Contains("2 Files found in RPFs matching in both paths \n1 Files found only in " + a + "\n1 Files found only in " + b, report);
            // Breakdown file paths are relative to each root and start with the separator; entry
            // paths inside an archive keep '/'.
            string files = report.Substring(report.IndexOf("Detailed File Breakdown"));
            Assert.Contains("Only in A: 1" + NL + Sep + "onlyA.rpf" + NL, files);
            Assert.Contains("Only in B: 1" + NL + Sep + "sub" + Sep + "onlyB.rpf" + NL, files);
            string rpfs = report.Substring(report.IndexOf("Detailed RPF Breakdown"));
            Assert.Contains("-- RPF: " + Sep + "x.rpf", rpfs);
            Assert.Contains("Only in A: 1" + NL + "dir/sub/c.txt" + NL, rpfs);
            Assert.Contains("Only in B: 1" + NL + "dir/d.txt" + NL, rpfs);
        }

        [Fact]
        public void RejectsMissingAndIdenticalFolders()
        {
            string a = NewFolder();
            string title, report;

            // A missing B gives an "Error" form and false; the same folder on both sides also
            // gives "Error" but returns true and appends nothing.
            Assert.False(Compare(a, Path.Combine(a, "missing"), out title, out report));
            Assert.Equal("Error", title);

            Assert.True(Compare(a, a, out title, out report));
            Assert.Equal("Error", title);
            Assert.Equal("", report);
        }

        [Fact]
        public void SkipsArchivesThatFailToOpenOnEitherSide()
        {
            string a = NewFolder();
            string b = NewFolder();
            // plain.rpf on A is not an RPF7, and locked.rpf on B has an encryption value that
            // Packfile.Load rejects. Neither archive opens on both sides, so both are expected to
            // stay out of the RPF breakdown.
            File.WriteAllText(Path.Combine(a, "plain.rpf"), "not a pack file");
            RpfWriter.Write(Path.Combine(b, "plain.rpf"), 0, "only.txt");
            RpfWriter.Write(Path.Combine(a, "locked.rpf"), 0, "only.txt");
            RpfWriter.Write(Path.Combine(b, "locked.rpf"), 0x0FFFFFF8, "other.txt");
            RpfWriter.Write(Path.Combine(a, "good.rpf"), 0, "a.txt");
            RpfWriter.Write(Path.Combine(b, "good.rpf"), 0, "b.txt");

            string title, report;
            Assert.True(Compare(a, b, out title, out report));

            Assert.Contains("-- RPF: " + Sep + "good.rpf", report);
            Assert.DoesNotContain("-- RPF: " + Sep + "plain.rpf", report);
            Assert.DoesNotContain("-- RPF: " + Sep + "locked.rpf", report);
            Assert.Contains("1 Files found only in " + a + "\n1 Files found only in " + b, report);
        }
    }
}
