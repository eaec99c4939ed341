using System;
using System.Resources;

namespace DALRORO.SigningUtilities
{
  /// <summary>
  /// Represents a setting about how keypairs and public keys should be treated
  /// </summary>
  public class SigningSetting : IComparable<SigningSetting>, ISigningSetting
  {
    /// <summary>
    /// Action to use
    /// </summary>
    SigningAction action;
    public SigningAction Action
    {
      get { return action; }
      set { action = value; }
    }

    /// <summary>
    /// Public key to match
    /// </summary>
    byte[] publicKey;
    public byte[] PublicKey
    {
      get { return publicKey; }
      set { publicKey = value; }
    }

    /// <summary>
    /// Used to display what strongname the setting is used by
    /// </summary>
    string usedBy;
    public string UsedBy
    {
      get { return usedBy; }
      set { usedBy = value; }
    }

    /// <summary>
    /// Name of the local container (machine or user) containing the KeyPair
    /// </summary>
    string keyContainer;
    public string KeyContainer
    {
      get { return keyContainer; }
      set { keyContainer = value; }
    }

    /// <summary>
    /// Makes comparing possible
    /// </summary>
    public int CompareTo(SigningSetting other)
    {
      // Orders by action, then by key container for Sign only, then by key length and bytes; a
      // null key or, for Sign, a null container throws.
      int c = Action.CompareTo(other.Action);
      if (c != 0) return c;

      if(Action == SigningAction.Sign)
      {
        c = KeyContainer.CompareTo(other.KeyContainer);
        if (c != 0) return c;
      }

      c = PublicKey.Length.CompareTo(other.PublicKey.Length);
      if (c != 0) return c;

      for (int i = 0; i < PublicKey.Length; i++)
      {
        c = PublicKey[i].CompareTo(other.PublicKey[i]);
        if (c != 0) return c;
      }

      return 0;
    }

    /// <summary>
    /// Helper to clone a setting, to avoid accidental linking
    /// </summary>
    public SigningSetting Clone()
    {
      SigningSetting clone = new SigningSetting();
      clone.Action = Action;
      // The key array is copied so the clone and the original do not share bytes; a null key
      // throws.
      clone.PublicKey = PublicKey.Clone() as byte[];
      clone.UsedBy = UsedBy;
      clone.KeyContainer = KeyContainer;
      return clone;
    }

    public SigningSetting()
    {
    }
  }
}
