/*
 * Declares per-key signing settings: a public key, UsedBy text, an action and a key container.
 */
namespace DALRORO.SigningUtilities
{
    /// <summary>
    /// Skip is zero, the enum default.
    /// </summary>
    public enum SigningAction
    {
        Skip = 0,
        Sign = 1,
        Strip = 2
    }

    public interface ISigningSetting
    {
        byte[] PublicKey { get; set; }
        string UsedBy { get; set; }
        SigningAction Action { get; set; }
        string KeyContainer { get; set; }
    }
}
