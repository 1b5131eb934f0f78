/*
 * Decodes fixed-width symbols one bit at a time with a binary tree of adaptive bit models. Decode
 * takes the most significant bit first and ReverseDecode the least significant first.
 */
namespace SevenZip.Compression.RangeCoder
{
    struct BitTreeDecoder
    {
        BitDecoder[] Models;
        int NumBitLevels;

        public BitTreeDecoder(int numBitLevels)
        {
            NumBitLevels = numBitLevels;
            // Node m has children 2m and 2m+1 and the root is 1, so 2^numBitLevels slots cover
            // every internal node and slot 0 stays unused.
            Models = new BitDecoder[1 << numBitLevels];
        }

        public void Init()
        {
            for (uint i = 1; i < (1 << NumBitLevels); i++)
                Models[i].Init();
        }

        public uint Decode(Decoder rangeDecoder)
        {
            uint m = 1;
            for (int bitIndex = NumBitLevels; bitIndex > 0; bitIndex--)
                m = (m << 1) + Models[m].Decode(rangeDecoder);
            // m ends in [2^n, 2^(n+1)), so subtracting 2^n leaves the symbol; e.g. n=3 and bits
            // 1,0,1 give m=13 and symbol 5.
            return m - ((uint)1 << NumBitLevels);
        }

        public uint ReverseDecode(Decoder rangeDecoder)
        {
            uint m = 1;
            uint symbol = 0;
            for (int bitIndex = 0; bitIndex < NumBitLevels; bitIndex++)
            {
                uint bit = Models[m].Decode(rangeDecoder);
                m <<= 1;
                m += bit;
                // Bit k of the symbol is the k-th decoded bit, so the first bit decoded is the
                // least significant.
                symbol |= (bit << bitIndex);
            }
            return symbol;
        }

        /// <summary>
        /// Same as ReverseDecode, for a tree stored from startIndex inside a shared model array.
        /// </summary>
        public static uint ReverseDecode(BitDecoder[] Models, uint startIndex,
            Decoder rangeDecoder, int NumBitLevels)
        {
            uint m = 1;
            uint symbol = 0;
            for (int bitIndex = 0; bitIndex < NumBitLevels; bitIndex++)
            {
                uint bit = Models[startIndex + m].Decode(rangeDecoder);
                m <<= 1;
                m += bit;
                symbol |= (bit << bitIndex);
            }
            return symbol;
        }
    }
}
