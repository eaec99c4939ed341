using System.IO;

namespace DALRORO.Utility {
  /// <summary>
  /// Decoder for Huffman-encoded strings
  /// </summary>
  internal class Decoder {
    /// <summary>
    /// Delegate-callback, called for each string that has been decoded
    /// </summary>
    public delegate void StringDecodedHandler(string s);

    /// <summary>
    /// Decode an in-memory byte-array that has been encoded using the same HuffMan tree as specified in this project
    /// </summary>
    public void Decode(byte[] encoded, StringDecodedHandler handler) {
      // Layout is a string count, the serialized tree, then bits read least-significant first
      // within each byte.
      MemoryStream stream = new MemoryStream(encoded);
      BinaryReader reader = new BinaryReader(stream);

      //Read number of strings
      int count = reader.ReadInt32();
      // With zero strings the tree is never read and the handler is not called.
      if (count == 0) return;
      
      //Create tree from the serialized stream
      HuffmanNode root = HuffmanNode.ReadTree(reader);

      // A root that is itself a leaf carries no bits, so every string is that token.
      if (root.Token != null) {
        //All strings are encoded using only that token
        for (int j = 0; j < count; j++)
          handler(root.Token);
        return;
      }

      HuffmanNode node = root;
      while (true) {
        byte bits = reader.ReadByte();
        for (int j = 0; j < 8; j++) {
          byte mask = (byte) (1 << j);
          if ((bits & mask) == 0)
            node = node.Bit0;
          else
            node = node.Bit1;

          if (node.Token != null) {
            handler(node.Token);
            // Stops as soon as the count is reached, ignoring padding bits left in the last byte.
            if (--count == 0) return;

            node = root;
            continue;
          }
        }
      }
    }
  }
}
