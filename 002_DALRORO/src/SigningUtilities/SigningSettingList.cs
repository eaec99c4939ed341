using System.Collections.Generic;

namespace DALRORO.SigningUtilities
{
	/// <summary>
	/// Supports a list of SigningSettings objects
	/// </summary>
	public class SigningSettingList : List<SigningSetting>, System.IComparable<SigningSettingList>
	{
		/// <summary>
		/// Clone the list
		/// </summary>
		/// <returns>a clone of the list</returns>
		public SigningSettingList Clone()
		{
			// Each element is cloned, so changing the copy never alters the settings held in this
			// list.
			SigningSettingList list = new SigningSettingList();
			foreach (SigningSetting s in this)
				list.Add(s.Clone());

			return list;
		}
		
		/// <summary>
		/// Compare two SigningSettingList
		/// </summary>
		/// <param name="other">the other list</param>
		/// <returns>-1, 0, 1 - if other is larger, same or smaller</returns>
		public int CompareTo(SigningSettingList other)
		{
			// Lists of different length are ordered by their count alone, and their elements are
			// never compared.
			int result = Count.CompareTo(other.Count);
			if (result != 0)
				return result;
			// Both lists are sorted before comparison, so element order does not matter: [a,b] and
			// [b,a] compare as equal.
			SigningSetting[] list1 = new SigningSetting[Count];
			SigningSetting[] list2 = new SigningSetting[Count];
			CopyTo(list1);
			other.CopyTo(list2);
			System.Array.Sort(list1);
			System.Array.Sort(list2);
			for (int i = 0; i < Count; i++)
			{
				result = list1[i].CompareTo(list2[i]);
				if (result != 0)
					return result;
			}
			return 0;
		}

		/// <summary>
		/// Compares the specified object whit this.
        /// Uses CompareTo(obj) unless obj is NULL or is not of type SigningSettingList. 		
		/// </summary>
		/// <param name="obj">The object to compare this to.</param>
		public override bool Equals(object obj)
		{
			// Any object of another type goes to reference equality in the base class.
			if (obj == null)
				return false;
			if (!(obj is SigningSettingList))
				return base.Equals(obj);
			SigningSettingList other = obj as SigningSettingList;
			return this.CompareTo(other) == 0;

		}

		/// <summary>
		/// Get a hash code for this object
		/// </summary>
		/// <returns>the hash code</returns>
		public override int GetHashCode()
		{
			// Equal lists have the same count, whatever their order.
			return Count;
		}
	}
}
