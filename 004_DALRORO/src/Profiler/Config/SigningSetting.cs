/*
 * Describes one signing rule: an action, a public key, a user and a key container, all serialized
 * as XML attributes. CompareTo defines the order that SigningSettingList sorts by and uses to test
 * equality. Clone makes a deep copy, which is used when the whole list is cloned.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace DALRORO.Profiler.Config
{
    /// <summary>
    /// Represent a single signing setting. Every setting has a public key that identifies a set of keys
    /// matching the specification.
    /// </summary>
    [Serializable]
    public class SigningSetting : IComparable<SigningSetting>, ISigningSetting
    {
        [XmlAttribute(AttributeName = "action")]
        public SigningAction Action
        {
            get;
            set;
        }

        /// <summary>
        /// The public key binary value.
        /// </summary>
        [XmlAttribute(AttributeName = "publickey")]
        public byte[] PublicKey
        {
            get;
            set;
        }

        [XmlAttribute(AttributeName = "usedby")]
        public string UsedBy
        {
            get;
            set;
        }

        /// <summary>
        /// Serialized under the attribute name keyfile, not under the property name.
        /// </summary>
        [XmlAttribute(AttributeName = "keyfile")]
        public string KeyContainer
        {
            get;
            set;
        }

        /// <summary>
        /// Compares Action first, then KeyContainer only when the action is Sign, then key length,
        /// then the key bytes one by one. UsedBy is never compared, so settings that differ only
        /// there return 0. For other actions KeyContainer is ignored as well. For example, keys
        /// {1,2} and {1,3} with the same action return a negative value at index 1.
        /// </summary>
        public int CompareTo(SigningSetting other)
        {
            int r;

            r = Action.CompareTo(other.Action);
            if (r != 0)
            {
                return r;
            }

            if (Action == SigningAction.Sign)
            {
                r = KeyContainer.CompareTo(other.KeyContainer);
                if (r != 0)
                {
                    return r;
                }
            }

            r = PublicKey.Length.CompareTo(other.PublicKey.Length);
            if (r != 0)
            {
                return r;
            }

            for (int i = 0; i < PublicKey.Length; i++)
            {
                r = PublicKey[i].CompareTo(other.PublicKey[i]);
                if (r != 0)
                {
                    return r;
                }
            }

            return 0;
        }

        public SigningSetting Clone()
        {
            SigningSetting clone = new SigningSetting();
            clone.Action = Action;
            // Array.Clone copies the bytes, so changing the clone's key leaves the source key
            // intact.
            clone.PublicKey = PublicKey.Clone() as byte[];
            clone.UsedBy = UsedBy;
            clone.KeyContainer = KeyContainer;

            return clone;
        }
    }
}
