// Stand-in for the pack-file library RSG.ManagedRage: reads only unencrypted RPF7 tables of contents.
namespace RSG.ManagedRage
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    /// <summary>
    /// The table of contents of an RPF7 pack file.
    /// </summary>
    public class Packfile
    {
        private const uint Magic = 0x52504637;
        private const uint OpenEncryption = 0x4E45504F;
        private const uint FolderMarker = 0x7FFFFF00;

        private List<PackEntry> _entries = new List<PackEntry>();

        /// <summary>
        /// The file entries keyed by their folders and name joined with '\', for FindEntry.
        /// </summary>
        private Dictionary<string, PackEntry> _entriesByPath = new Dictionary<string, PackEntry>();

        /// <summary>
        /// Every file entry, without the folders.
        /// </summary>
        public IEnumerable<PackEntry> Entries
        {
            get { return _entries; }
        }

        /// <summary>
        /// Reads the table of contents; false when the file is no RPF7 or its table is encrypted.
        /// </summary>
        public bool Load(string path)
        {
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                if (reader.ReadUInt32() != Magic)
                {
                    return false;
                }

                uint entryCount = reader.ReadUInt32();
                uint namesLength = reader.ReadUInt32();
                uint encryption = reader.ReadUInt32();
                if (encryption != 0 && encryption != OpenEncryption)
                {
                    return false;
                }

                byte[] table = reader.ReadBytes((int)(entryCount * 16));
                byte[] names = reader.ReadBytes((int)namesLength);
                Close();
                AddFolder(table, names, 0, "");
                return true;
            }
        }

        /// <summary>
        /// Finds a file entry by its path, with '/' or '\' between the parts; null when none.
        /// </summary>
        public PackEntry FindEntry(string path)
        {
            PackEntry entry;
            return _entriesByPath.TryGetValue(path.Replace('/', '\\'), out entry) ? entry : null;
        }

        /// <summary>
        /// Lets go of what Load read.
        /// </summary>
        public void Close()
        {
            _entries = new List<PackEntry>();
            _entriesByPath = new Dictionary<string, PackEntry>();
        }

        private void AddFolder(byte[] table, byte[] names, int index, string path)
        {
            int first = (int)BitConverter.ToUInt32(table, index * 16 + 8);
            int count = (int)BitConverter.ToUInt32(table, index * 16 + 12);
            for (int child = first; child < first + count; child++)
            {
                int offset = child * 16;
                bool folder = BitConverter.ToUInt32(table, offset + 4) == FolderMarker;
                string name = ReadName(names, folder ? (int)BitConverter.ToUInt32(table, offset) : BitConverter.ToUInt16(table, offset));
                string joined = path.Length == 0 ? name : path + "\\" + name;
                if (folder)
                {
                    AddFolder(table, names, child, joined);
                }
                else
                {
                    var entry = new PackEntry { Path = path, Name = name };
                    _entries.Add(entry);
                    _entriesByPath[joined] = entry;
                }
            }
        }

        private static string ReadName(byte[] names, int offset)
        {
            int end = Array.IndexOf(names, (byte)0, offset);
            return Encoding.ASCII.GetString(names, offset, end - offset);
        }
    }
}
