/*
 * A list of file names that serializes as a plain string list and compares as a multiset: order is
 * ignored, but duplicates count.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DALRORO.Profiler.Config
{
    [Serializable]
    public class ExcludeFileList : List<String>, IComparable<ExcludeFileList>
    {
        /// <summary>
        /// Orders by count first, then by the sorted entries compared pairwise. For example, [b, a]
        /// against [a, c] sorts to [a, b] against [a, c] and returns a negative value at b versus
        /// c. String.CompareTo is culture-sensitive.
        /// </summary>
        public int CompareTo(ExcludeFileList other)
        {
            int r;

            r = Count.CompareTo(other.Count);
            if (r != 0)
            {
                return r;
            }

            String[] ownFiles = new String[Count];
            // Sized with this list's Count, which equals other.Count once the check above has
            // passed.
            String[] otherFiles = new String[Count];

            CopyTo(ownFiles);
            other.CopyTo(otherFiles);

            Array.Sort(ownFiles);
            Array.Sort(otherFiles);

            for (int i = 0; i < Count; i++)
            {
                r = ownFiles[i].CompareTo(otherFiles[i]);
                if (r != 0)
                {
                    return r;
                }
            }

            return 0;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (!(obj is ExcludeFileList))
            {
                return base.Equals(obj);
            }
            ExcludeFileList other = obj as ExcludeFileList;
            return this.CompareTo(other) == 0;
        }

        /// <summary>
        /// Strings are immutable, so copying the references yields an independent list.
        /// </summary>
        public ExcludeFileList Clone()
        {
            ExcludeFileList clone = new ExcludeFileList();
            foreach (string entry in this)
            {
                clone.Add(entry);
            }
            return clone;
        }

        public override int GetHashCode()
        {
            // Lists that Equals calls equal have the same count, whatever their order.
            return Count;
        }
    }
}
