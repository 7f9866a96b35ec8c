using System;
using System.IO;

namespace ParseFile
{
	/// <summary>
	/// The code tables that Huffman reads. Every tree is one complete prefix code over the
	/// byte values 0..255, built once from code lengths by rank: the 16 values of the first
	/// ranks take 5 bits, the next 16 take 8 bits and the other 224 take 9 bits
	/// (16/32 + 16/256 + 224/512 = 1). Codes are canonical: within a length they follow the
	/// rank, and each length starts where the shorter one ended, shifted left.
	///
	/// Two rankings are used. Counts, times, the first force and the bytes of a float rank the
	/// values as they are: 0, 1, 2, ... 255. Deltas of positions and forces rank them as small
	/// signed numbers: 0, 1, -1 (255), 2, -2 (254), ... -128 (128). The default tree is the Y
	/// tree, so a value encoded with it decodes with the Y decode table.
	///
	/// Encode table: [bytes per entry = 3][lowest value = 0][highest value = 255], then for each
	/// value from 0 up: the code's high byte, its low byte and its length in bits.
	/// Decode table: one record per code length, shortest first: [length][number of codes - 1]
	/// [the values of that length, by rank], and a closing 0.
	/// </summary>
	public class HuffmanTreeContainer_1_0
	{
		private static readonly byte[] plainEncode, plainDecode, signedEncode, signedDecode;

		static HuffmanTreeContainer_1_0()
		{
			int[] plain = new int[256];
			int[] signed = new int[256];
			for (int rank = 0; rank < 256; rank++)
			{
				plain[rank] = rank;
				// 0, 1, -1, 2, -2, ... as bytes
				signed[rank] = (rank % 2 == 1) ? (rank + 1) / 2 : (256 - rank / 2) & 0xFF;
			}
			plainEncode = EncodeTree(plain);
			plainDecode = DecodeTree(plain);
			signedEncode = EncodeTree(signed);
			signedDecode = DecodeTree(signed);
		}

		private static int LengthOfRank(int rank)
		{
			return rank < 16 ? 5 : (rank < 32 ? 8 : 9);
		}

		private static byte[] EncodeTree(int[] order)
		{
			byte[] tree = new byte[3 + 256 * 3];
			tree[0] = 3;
			tree[1] = 0;
			tree[2] = 255;
			int code = 0;
			int length = LengthOfRank(0);
			for (int rank = 0; rank < 256; rank++)
			{
				code <<= LengthOfRank(rank) - length;
				length = LengthOfRank(rank);
				int entry = 3 + order[rank] * 3;
				tree[entry] = (byte)(code >> 8);
				tree[entry + 1] = (byte)code;
				tree[entry + 2] = (byte)length;
				code++;
			}
			return tree;
		}

		private static byte[] DecodeTree(int[] order)
		{
			MemoryStream tree = new MemoryStream();
			for (int rank = 0; rank < 256; rank++)
			{
				if (rank == 0 || LengthOfRank(rank) != LengthOfRank(rank - 1))
				{
					int count = 0;
					while (rank + count < 256 && LengthOfRank(rank + count) == LengthOfRank(rank))
						count++;
					tree.WriteByte((byte)LengthOfRank(rank));
					tree.WriteByte((byte)(count - 1));
				}
				tree.WriteByte((byte)order[rank]);
			}
			tree.WriteByte(0);
			return tree.ToArray();
		}

		public static byte[] headerEncodeTree() { return plainEncode; }
		public static byte[] xyHeaderEncodeTree() { return plainEncode; }
		public static byte[] cnHeaderEncodeTree() { return plainEncode; }
		public static byte[] defEncodeTree() { return signedEncode; }
		public static byte[] forceEncodeTree() { return signedEncode; }
		public static byte[] ffirstEncodeTree() { return plainEncode; }
		public static byte[] timeEncodeTree() { return plainEncode; }
		public static byte[] xEncodeTree() { return signedEncode; }
		public static byte[] yEncodeTree() { return signedEncode; }

		public static byte[] headerDecodeTree() { return plainDecode; }
		public static byte[] xyHeaderDecodeTree() { return plainDecode; }
		public static byte[] cnHeaderDecodeTree() { return plainDecode; }
		public static byte[] forceDecodeTree() { return signedDecode; }
		public static byte[] ffirstDecodeTree() { return plainDecode; }
		public static byte[] timeDecodeTree() { return plainDecode; }
		public static byte[] xDecodeTree() { return signedDecode; }
		public static byte[] yDecodeTree() { return signedDecode; }
	}
}
