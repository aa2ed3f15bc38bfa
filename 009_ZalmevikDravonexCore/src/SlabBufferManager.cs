using System;
using System.Collections.Concurrent;

namespace Zalmevik.Dravonex.Core
{
    /// <summary>
    /// A pool of equal-sized buffer blocks cut out of large slabs, so that socket reads reuse
    /// memory instead of allocating a buffer per message. A new slab is added when every block is out.
    /// </summary>
    public class SlabBufferManager
    {
        private readonly ConcurrentBag<Slab.Block> m_freeBlocks = new ConcurrentBag<Slab.Block>();
        private readonly object m_growLock = new object();

        public SlabBufferManager(int blockSize, int blocksPerSlab)
        {
            if (blockSize <= 0)
                throw new ArgumentOutOfRangeException(nameof(blockSize));
            if (blocksPerSlab <= 0)
                throw new ArgumentOutOfRangeException(nameof(blocksPerSlab));
            BlockSize = blockSize;
            BlocksPerSlab = blocksPerSlab;
        }

        public int BlockSize { get; private set; }

        public int BlocksPerSlab { get; private set; }

        public int SlabCount { get; private set; }

        /// <summary>
        /// Switches to a new block size: free blocks are dropped, and blocks of the old size that
        /// come back later are not pooled again.
        /// </summary>
        public void ReInit(int blockSize, int blocksPerSlab)
        {
            if (blockSize <= 0)
                throw new ArgumentOutOfRangeException(nameof(blockSize));
            if (blocksPerSlab <= 0)
                throw new ArgumentOutOfRangeException(nameof(blocksPerSlab));
            lock (m_growLock)
            {
                BlockSize = blockSize;
                BlocksPerSlab = blocksPerSlab;
                Slab.Block dropped;
                while (m_freeBlocks.TryTake(out dropped)) { }
                SlabCount = 0;
            }
        }

        public Slab.Block GetBlock()
        {
            Slab.Block block;
            while (!m_freeBlocks.TryTake(out block))
            {
                lock (m_growLock)
                {
                    if (m_freeBlocks.IsEmpty)
                    {
                        var slab = new Slab(BlockSize, BlocksPerSlab);
                        foreach (var newBlock in slab.Blocks)
                            m_freeBlocks.Add(newBlock);
                        SlabCount++;
                    }
                }
            }
            return block;
        }

        public void FreeBlock(Slab.Block block)
        {
            if (block != null && block.Length == BlockSize)
                m_freeBlocks.Add(block);
        }

        /// <summary>
        /// One large array, cut into blocks.
        /// </summary>
        public class Slab
        {
            internal Slab(int blockSize, int blockCount)
            {
                byte[] memory = new byte[blockSize * blockCount];
                Blocks = new Block[blockCount];
                for (int i = 0; i < blockCount; i++)
                    Blocks[i] = new Block(memory, i * blockSize, blockSize);
            }

            internal Block[] Blocks { get; private set; }

            /// <summary>
            /// A window of <see cref="Length"/> bytes at <see cref="Offset"/> in <see cref="BaseBlock"/>.
            /// </summary>
            public class Block
            {
                internal Block(byte[] baseBlock, int offset, int length)
                {
                    BaseBlock = baseBlock;
                    Offset = offset;
                    Length = length;
                }

                public byte[] BaseBlock { get; private set; }
                public int Offset { get; private set; }
                public int Length { get; private set; }
            }
        }
    }
}
