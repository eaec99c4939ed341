/*
 * Declares the signing choice, with fixed values from zero, and a read-write setting that pairs a
 * public key with its action.
 */
using System;

namespace DALRORO.SigningUtilities
{
	public enum SigningAction
	{
		Skip = 0,
		Sign = 1,
		Strip = 2
	}

	public interface ISigningSetting
	{
		Byte[] PublicKey { get; set; }
		string UsedBy { get; set; }
		SigningAction Action { get; set; }
		string KeyContainer { get; set; }

	}
}
