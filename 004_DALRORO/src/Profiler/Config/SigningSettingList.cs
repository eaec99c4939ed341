/*
 * A list of signing settings with deep cloning and order-insensitive comparison, which AppConfig
 * relies on for copying and equality.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DALRORO.Profiler.Config
{
    /// <summary>
    /// Represent a list of signing settings.
    /// </summary>
    [Serializable]
    public class SigningSettingList : List<SigningSetting>, IComparable<SigningSettingList>
    {
        /// <summary>
        /// Clones the signing settings.
        /// </summary>
        /// <returns>A fresh copy of the signing settings.</returns>
        public SigningSettingList Clone()
        {
            SigningSettingList clone = new SigningSettingList();
            foreach (SigningSetting setting in this)
            {
                clone.Add(setting.Clone());
            }
            return clone;
        }

        /// <summary>
        /// Uses the same scheme as ExcludeFileList: count first, then both arrays sorted with
        /// SigningSetting.CompareTo and compared pairwise. Because that comparison skips UsedBy,
        /// lists that differ only in UsedBy compare equal.
        /// </summary>
        public int CompareTo(SigningSettingList other)
        {
            int r;

            r = Count.CompareTo(other.Count);
            if (r != 0)
            {
                return r;
            }

            SigningSetting[] ownSettings = new SigningSetting[Count];
            SigningSetting[] otherSettings = new SigningSetting[Count];

            CopyTo(ownSettings);
            other.CopyTo(otherSettings);

            // Array.Sort orders the settings through their IComparable implementation. Only the
            // copied arrays are sorted, so the lists keep their own order.
            Array.Sort(ownSettings);
            Array.Sort(otherSettings);

            for (int i = 0; i < Count; i++)
            {
                r = ownSettings[i].CompareTo(otherSettings[i]);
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
            // Objects that are not a SigningSettingList fall back to reference equality.
            if (!(obj is SigningSettingList))
            {
                return base.Equals(obj);
            }
            SigningSettingList other = obj as SigningSettingList;
            return this.CompareTo(other) == 0;
        }

        public override int GetHashCode()
        {
            // Equal lists have the same count, whatever their order.
            return Count;
        }
    }
}
