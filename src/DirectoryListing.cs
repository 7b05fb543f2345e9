namespace BuildDiff
{
    using System;
    using System.Collections.Generic;

    internal class DirectoryListing
    {
        #region Public Properties
        /// <summary>
        /// Full and relative sets are filled in step, so each relative path maps back through
        /// GetFullPath to the same root.
        /// </summary>
        public HashSet<string> FullPathFiles { get; set; }

        public HashSet<string> RelativePathFiles { get; set; }

        public HashSet<string> RPFFiles { get; set; }

        public HashSet<string> RelativeRPFFiles { get; set; }

        public string RootPath { get; set; }
        #endregion //Public Properties

        public DirectoryListing()
        {
            FullPathFiles = new HashSet<string>();
            RelativePathFiles = new HashSet<string>();
            RPFFiles = new HashSet<string>();
            RelativeRPFFiles = new HashSet<string>();
        }

        public void GenerateListing(string path)
        {
            RootPath = path;
            GenerateListingRecursive(path);
        }

        //Recursive Method to populate The list of files found in the 
        //directory and all subdirectories
        private void GenerateListingRecursive(string path)
        {
            // get all files in path
            string[] files = System.IO.Directory.GetFiles(path);

            // add them to the existing list
            foreach (string f in files)
            {
                FullPathFiles.Add(f);
                // The relative path is the full path with the root's characters removed, so it
                // keeps any leading separator, e.g. root "C:\a" and file "C:\a\x.rpf" give
                // "\x.rpf".
                RelativePathFiles.Add(f.Remove(0, RootPath.Length));
            }
            
            //Add a list of full path RPF files here
            string[] rpfFiles = System.IO.Directory.GetFiles(path, "*.rpf");
            // Archives are also in the general file set; this second scan keeps a separate set
            // holding only the .rpf files.
            foreach (string f in rpfFiles)
            {
                RPFFiles.Add(f);
                RelativeRPFFiles.Add(f.Remove(0, RootPath.Length));
            }


            // recursively get all files in subdirectories
            string[] subdirs = System.IO.Directory.GetDirectories(path);

            foreach (string d in subdirs)
            {
                // Depth-first over every subdirectory with no error handling, so an unreadable
                // folder aborts the whole listing.
                GenerateListingRecursive(d);
            }
        }
   

        /// <summary>
        /// Converts a full path with the root path into a relative path
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public string GetRelativePath(string path)
        {
            // The comparison is case sensitive and culture aware; a path that does not start with
            // the root is returned unchanged.
            if (path.StartsWith(RootPath))
            {
                return path.Remove(0, RootPath.Length);
            }
            
            return path; //Relative path started
        }

        public string GetFullPath(string path)
        {
            // Plain concatenation, which relies on the relative path keeping its leading
            // separator.
            return RootPath + path;
        }
        
    }
}
