namespace BuildDiff
{
    using System.Collections.Generic;

    public enum eDiffState
    {
        /// <summary>
        /// The explicit values put eInBoth first, which is also the default of a new DiffStatus.
        /// </summary>
        eInBoth = 0,
        eOnlyInA = 1,
        eOnlyInB = 2
    }

    public class DiffStatus
    {
        /// <summary>
        /// Defines whether this filepath exists only in path A, Path B or both
        /// </summary>
        public eDiffState DiffState { get; set; }
    }

    /// <summary>
    /// A collecion of the results of a File/RPF comparison
    /// </summary>
    public class DiffResults
    {
        /// <summary>
        /// Keyed by relative path or entry name; Add throws on a duplicate key, so each key must be
        /// inserted exactly once.
        /// </summary>
        public Dictionary<string, DiffStatus> FileDiffs { get; set; }

        public DiffResults()
        {
            FileDiffs = new Dictionary<string, DiffStatus>();
        }

        /// <summary>
        /// Linear scan over every entry on each call; the result keeps the dictionary's enumeration
        /// order.
        /// </summary>
        public List<string> GetMatchingState(eDiffState state)
        {
            List<string> matching = new List<string>();
            foreach (var diff in FileDiffs)
            {
                if (diff.Value.DiffState == state)
                {
                    matching.Add(diff.Key);
                }
            }

            return matching;
        }
    }

    public class RPFDiffResults
    {
        public DiffResults FileDiffResults { get; set; }

        /// <summary>
        /// Contains the actual diff result of the RPF contents, and the mangled names
        /// of the RPF known entries, for downstream look up.
        /// </summary>
        public Dictionary<string, DiffResults> RPFInternalDiffs { get; set; }

        public RPFDiffResults()
        {
            // Only archives present in both folders that both load get an entry here, so failed
            // loads leave no trace in the summary.
            RPFInternalDiffs = new Dictionary<string, DiffResults>();
        }

        public int CountMismatching { get; set; }

    }



}
