/*
 * Builds a pack file that Packfile.Load reads back: entry paths are folded into a tree of sorted
 * dictionaries, then laid out breadth first as 16-byte records of four uints after a 16-byte
 * header, followed by NUL-terminated names. A folder's children must form one contiguous run,
 * given by first index and count, so folders are queued and filled in when dequeued.
 */
namespace BuildDiff.Tests
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Writes an RPF7 pack file whose table of contents holds the given entry paths.
    /// </summary>
    internal static class RpfWriter
    {
        internal static void Write(string file, uint encryption, params string[] entryPaths)
        {
            // Null marks a file and a nested dictionary a folder; sorting fixes the record order,
            // and a path listed twice yields one entry.
            var root = new SortedDictionary<string, object>();
            foreach (string entryPath in entryPaths)
            {
                var folder = root;
                string[] parts = entryPath.Split('/');
                foreach (string part in parts.Take(parts.Length - 1))
                {
                    if (!folder.ContainsKey(part))
                    {
                        folder[part] = new SortedDictionary<string, object>();
                    }

                    folder = (SortedDictionary<string, object>)folder[part];
                }

                folder[parts.Last()] = null;
            }

            var names = new MemoryStream();
            // Offset 0 holds the empty name of the root record at index 0.
            names.WriteByte(0);
            var entries = new List<uint[]> { new uint[] { 0, 0x7FFFFF00, 0, 0 } };
            var folders = new Queue<KeyValuePair<int, SortedDictionary<string, object>>>();
            folders.Enqueue(new KeyValuePair<int, SortedDictionary<string, object>>(0, root));
            while (folders.Count > 0)
            {
                var folder = folders.Dequeue();
                // A dequeued folder's children are appended right now, so its first child is the
                // current record count; e.g. a root holding a.txt and dir gets first 1, count 2,
                // and dir's children start at 3.
                entries[folder.Key][2] = (uint)entries.Count;
                entries[folder.Key][3] = (uint)folder.Value.Count;
                foreach (var child in folder.Value)
                {
                    uint nameOffset = (uint)names.Length;
                    byte[] name = Encoding.ASCII.GetBytes(child.Key + "\0");
                    names.Write(name, 0, name.Length);
                    var subfolder = child.Value as SortedDictionary<string, object>;
                    if (subfolder != null)
                    {
                        folders.Enqueue(new KeyValuePair<int, SortedDictionary<string, object>>(entries.Count, subfolder));
                    }

                    // Packfile tells a folder from a file by 0x7FFFFF00 in the second field.
                    entries.Add(subfolder != null ? new uint[] { nameOffset, 0x7FFFFF00, 0, 0 } : new uint[] { nameOffset, 0, 0, 0 });
                }
            }

            using (var writer = new BinaryWriter(File.Create(file)))
            {
                foreach (uint value in new uint[] { 0x52504637, (uint)entries.Count, (uint)names.Length, encryption })
                {
                    writer.Write(value);
                }

                foreach (uint value in entries.SelectMany(e => e))
                {
                    writer.Write(value);
                }

                writer.Write(names.ToArray());
            }
        }
    }
}
