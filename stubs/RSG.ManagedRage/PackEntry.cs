// Stand-in for the pack-file library RSG.ManagedRage: reads only unencrypted RPF7 tables of contents.
namespace RSG.ManagedRage
{
    /// <summary>
    /// A file entry of a pack file's table of contents.
    /// </summary>
    public class PackEntry
    {
        /// <summary>
        /// The names of the folders above the entry from the root, joined with '\'; "" in the root.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// The entry's own name.
        /// </summary>
        public string Name { get; set; }
    }
}
