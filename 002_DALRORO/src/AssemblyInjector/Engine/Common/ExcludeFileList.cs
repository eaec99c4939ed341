using System;
using System.Collections.Generic;

namespace DALRORO.AssemblyInjector.Engine.Common {
	public class ExcludeFileList : List<string>, IComparable<ExcludeFileList> {
		#region IComparable<ExcludeFileList> Members

		/// <summary>
		/// The comparison ignores order: the lists are compared by length first, then element by
		/// element after sorting copies. For example {b,a} equals {a,b}.
		/// </summary>
		public int CompareTo(ExcludeFileList other) {
			int listLengthComp = base.Count.CompareTo(other.Count);
			if (listLengthComp != 0) {
				return listLengthComp;
			}

			// Get new copies since we will be sorting them
			string[] copyA = new string[Count];
			string[] copyB = new string[Count];
			this.CopyTo(copyA);
			other.CopyTo(copyB);
			Array.Sort(copyA);
			Array.Sort(copyB);
			for (int i = 0; i < copyA.Length; i++) {
				// A null entry throws here, because CompareTo is called on the element itself.
				int comp = copyA[i].CompareTo(copyB[i]);
				if (comp != 0) {
					return comp;
				}
			}

			return 0;
		}
		#endregion

		#region Equals
		public override bool Equals(object obj) {
			if (obj == null) {
				return false;
			} else if (!(obj is ExcludeFileList)) {
				// For other types this falls back to reference equality.
				return base.Equals(obj);
			} else {
				ExcludeFileList list = (ExcludeFileList)obj;
				return this.CompareTo(list) == 0;
			}
		}
		#endregion

		#region Clone
		/// <summary>
		/// Clone the list by copying its entries
		/// </summary>
		public ExcludeFileList Clone() {
			ExcludeFileList clone = new ExcludeFileList();
			foreach (string file in this) {
				clone.Add(file);
			}
			return clone;
		}
		#endregion

		// Lists that Equals calls equal have the same count, whatever their order.
		public override int GetHashCode() {
			return Count;
		}
	}
}
