/*
 * Decodes a buffer made of an Int32 token count, a tree read by HuffmanNode.ReadTree and packed
 * bits, passing each decoded string to the handler in order.
 */
using System.IO;

namespace DALRORO.Utility
{
    class Decoder
    {
        public delegate void StringDecodedHandler(string s);


        public void Decode(byte[] encoded, StringDecodedHandler handler)
        {
            MemoryStream stream = new MemoryStream(encoded);
            BinaryReader reader = new BinaryReader(stream);

            int size = reader.ReadInt32();

            // A count of zero returns before the tree is read.
            if(size == 0)
            {
                return;
            }

            HuffmanNode root = HuffmanNode.ReadTree(reader);

            // A root that holds a token has no bits to walk, so that token is emitted size times.
            if(root.Token != null)
            {
                // Special case: Just one token, sender sent the same token random number of times.
                for(int i = 0; i < size; i++)
                {
                    handler(root.Token);
                }
                return;
            }

            HuffmanNode node = root;

            while(true)
            {
                byte b = reader.ReadByte();

                // Bits are read least significant first: byte 0x05 walks Bit1, Bit0, Bit1.
                for(int i = 0; i < 8; i++)
                {
                    byte mask = (byte)(1 << i);

                    if((b & mask) == 0)
                    {
                        node = node.Bit0;
                    }
                    else
                    {
                        node = node.Bit1;
                    }

                    if(node.Token != null)
                    {
                        handler(node.Token);
                        
                        size = size - 1;

                        // Stopping once size tokens are emitted leaves any spare bits in the last
                        // byte unread.
                        if(size == 0)
                        {
                            return;
                        }

                        node = root;
                    }
                }
            }
        }
    }
}
