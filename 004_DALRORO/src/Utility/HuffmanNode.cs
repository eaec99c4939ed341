using System.IO;

namespace DALRORO.Utility
{
    /// <summary>
    /// A node of the Huffman tree the Decoder walks. Stored form, in pre-order: a Boolean that is
    /// true for a leaf; a leaf then holds its token as a length-prefixed string
    /// (BinaryWriter.Write(string)); an inner node is followed by its Bit0 subtree, then its Bit1
    /// subtree.
    /// </summary>
    class HuffmanNode
    {
        /// <summary>
        /// The token of a leaf; null on inner nodes.
        /// </summary>
        public string Token;
        public HuffmanNode Bit0;
        public HuffmanNode Bit1;

        public static HuffmanNode ReadTree(BinaryReader reader)
        {
            HuffmanNode node = new HuffmanNode();
            if (reader.ReadBoolean())
            {
                node.Token = reader.ReadString();
                return node;
            }
            node.Bit0 = ReadTree(reader);
            node.Bit1 = ReadTree(reader);
            return node;
        }
    }
}
