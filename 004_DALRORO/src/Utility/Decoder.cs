/*
 * Expands a bit-packed token stream back into strings, passing each decoded string to a callback
 * in order.
 */
using System;
using System.Text;
using System.IO;

namespace DALRORO.Utility
{
    class Decoder
    {
        public delegate void StringDecodedHandler(String s);

        public void Decode(byte[] encoded, StringDecodedHandler handler)
        {
            // Get items
            MemoryStream mem = new MemoryStream(encoded);
            BinaryReader reader = new BinaryReader(mem);
            // The layout is a 32-bit token count, then the code tree read by HuffmanNode.ReadTree,
            // then the packed bits.
            int items = reader.ReadInt32();

            if (items == 0)
                return; // No items

            // Read dictionary
            HuffmanNode root = HuffmanNode.ReadTree(reader);

            // Special case -- single root token
            if (root.Token != null)
            {
                // A tree whose root holds a token needs no bits, so that token is emitted count
                // times and no further bytes are read.
                for (int i = 0; i < items; i++)
                {
                    handler(root.Token);
                }
                return;
            }

            HuffmanNode current = root;
            // Decode
            while (true)
            {
                byte b = reader.ReadByte();
                
                for(int i = 0; i < 8; i++)
                {
                    // Bits are taken least significant first: byte 0x06 yields 0, 1, 1, 0, 0, 0,
                    // 0, 0.
                    byte mask = (byte)(1 << i);
                    if ((b & mask) == 0)
                    {
                        current = current.Bit0;
                    }
                    else
                    {
                        current = current.Bit1;
                    }
                    // Reaching a token emits it and restarts at the root. Once count tokens are
                    // out, the remaining bits of the current byte are padding and are ignored.
                    if (current.Token != null)
                    {
                        handler(current.Token);
                        if (--items == 0)
                            return; // Done
                        current = root;
                    }
                }
            }
        }
    }
}
