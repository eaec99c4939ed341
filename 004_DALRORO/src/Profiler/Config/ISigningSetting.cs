/*
 * Mutable settings pairing a public key byte array with a SigningAction.
 */
namespace DALRORO.Profiler.Config
{
	public interface ISigningSetting
	{
		byte[] PublicKey { get; set; }

		string UsedBy { get; set; }

		SigningAction Action { get; set; }

		string KeyContainer { get; set; }
	}
}
