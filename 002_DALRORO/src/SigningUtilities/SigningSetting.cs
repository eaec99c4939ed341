using DALRORO.SigningUtilities;
using System;
using System.Xml.Serialization;

namespace DALRORO.SigningUtilities
{
	/// <summary>
	/// SigningSetting contains SigningSetting properties.
	/// </summary>
	public class SigningSetting : IComparable<SigningSetting> , ISigningSetting {
		#region Serialized
		/// <summary>
		/// Gets or sets the Action.
		/// </summary>
		public SigningAction Action { get; set; }
		

		/// <summary>
		/// Gets or sets the PublicKey.
		/// </summary>
		///<remarks>
		/// Byte array of public portion of what this stuff is signed
		/// Sign tool uses it to check
		/// </remarks>
		public byte[] PublicKey { get; set; }
		

		/// <summary>
		/// Gets or sets the UsedBy.
		/// </summary>
		///<remarks>
		/// Name of the app that this stuff protects
		/// Just informational
		/// </remarks>
		public string UsedBy { get; set; }
		

		/// <summary>
		/// Gets or sets the KeyContainer.
		/// </summary>
		public string KeyContainer { get; set; }
		
		#endregion
		
		/// <summary>
		/// The order compares Action first, then KeyContainer for Sign actions only, then key
		/// length, then key bytes. UsedBy never takes part. A null PublicKey throws.
		/// </summary>
		public int CompareTo( SigningSetting other ) {
			int i = Action.CompareTo( other.Action );
			if ( i != 0 ) return i;

			if ( Action == SigningAction.Sign )
			{
                // string.CompareTo is culture-sensitive. A null KeyContainer on this instance
                // throws.
                i = KeyContainer.CompareTo(other.KeyContainer);
                if (i != 0) return i;
			}

			// A shorter key sorts first whatever its bytes are.
			i = PublicKey.Length.CompareTo( other.PublicKey.Length );
			if ( i != 0 ) return i;

			for ( int j = 0 ; j < PublicKey.Length ; j++ ) {
				i = PublicKey[j].CompareTo( other.PublicKey[j] );
				if ( i != 0 ) return i;
			}

			return 0;
		}

		public SigningSetting Clone() {
			SigningSetting c = new SigningSetting();
			c.Action=Action;
			// The key array is copied so the clone owns its bytes. PublicKey must be non-null.
			c.PublicKey = PublicKey.Clone() as byte[];
			c.UsedBy=UsedBy;
			c.KeyContainer=KeyContainer;

			return c;
		}

	}
}
