/*
 * Implements ICryptoTransform with one-byte blocks and no fields, so every call stands alone and
 * the output length always equals the input length.
 */
using System;
using System.Security.Cryptography;

namespace Zalmevik.Garratia
{
	internal class NullTransform : ICryptoTransform
	{
		// A pass-through ICryptoTransform that copies its input unchanged.
		public bool CanReuseTransform
		{
			get { return true; }
		}

		public bool CanTransformMultipleBlocks
		{
			get { return true; }
		}

		public int InputBlockSize
		{
			// A block size of 1 means any input length is a whole number of blocks, so no trailing
			// bytes are held back for the final block.
			get { return 1; }
		}

		public int OutputBlockSize
		{
			get { return 1; }
		}

		public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			Buffer.BlockCopy(inputBuffer, inputOffset, outputBuffer, outputOffset, inputCount);
			return inputCount;
		}

		public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
		{
			// An inputCount of zero yields an empty array.
			byte[] outputBuffer = new byte[inputCount];
			Buffer.BlockCopy(inputBuffer, inputOffset, outputBuffer, 0, inputCount);
			return outputBuffer;
		}

		public void Dispose()
		{
		}
	}
}
