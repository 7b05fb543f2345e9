/*
 * Holds one packfile: LoadPackFile opens it and records success in Loaded, and UnloadPackFile
 * closes and drops it. UnloadPackFile calls Close on RPFdata, so it must follow a LoadPackFile
 * call.
 */
namespace BuildDiff
{
    using System;
    using System.Linq;


    internal class PackFileModel
    {
        #region Public Properties
        public RSG.ManagedRage.Packfile RPFdata { get; set; }

        public bool Loaded { get; set; }
        #endregion // Public Properties

        internal bool LoadPackFile(string path)
        {
            if (!System.IO.File.Exists(path))
            {
                throw new System.IO.FileNotFoundException(
                    "Unable to create a packfile view model from a path that doesn't exist.");
            }

            RPFdata = new RSG.ManagedRage.Packfile();

            // A load that throws is reported as false, the same as a load that returns false.
            try
            {
                Loaded = RPFdata.Load(path);
                return Loaded;
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal void UnloadPackFile()
        {
            RPFdata.Close();
            RPFdata = null;
            Loaded = false;
        }
    }
}
