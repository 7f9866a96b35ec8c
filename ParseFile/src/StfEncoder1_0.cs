using System;
using System.Collections;
using System.IO;
using EditAPI;

namespace ParseFile
{
	/// <summary>
	/// Encodes a page's strokes into the stylus data and the stroke data of a JOT page.
	///
	/// Stylus data, plain bytes, one record per stroke in stroke order: the colour's alpha, red,
	/// green and blue, then the line width.
	///
	/// Stroke data, a bit stream of Huffman codes (HuffmanTreeContainer_1_0), most significant
	/// bit first, the last byte padded with zero bits. A number is written as 7-bit groups, most
	/// significant first, every group but the last with 0x80 set (as GenerateJOT.EncodeMultibyte
	/// does), each group one symbol of the tree named. A float is its four IEEE bytes, high byte
	/// first, each one symbol.
	///   - the number of strokes (header tree), then for each stroke:
	///   - its number of samples (CN header tree);
	///   - its start second, start millisecond and duration (time tree);
	///   - the first sample: X and Y as floats (XY header tree) and its force (first force tree);
	///   - each further sample: X with the X tree and Y with the Y tree, each the signed byte of
	///     the whole step from the previous value when it is a whole number from -127 to 127 that
	///     gives the value back exactly, otherwise 0x80 followed by the value as a float with the
	///     same tree; then the force's change from the previous force, modulo 256 (force tree).
	/// Positions are written relative to (startX, startY).
	/// </summary>
	public class StfEncoder1_0
	{
		private const int escape = 0x80;

		private Huffman huffman = new Huffman();
		private BinaryWriter writer;
		private int bitBuffer;
		private int bitCount;

		public StfEncoder1_0()
		{
		}

		public void Encode(BinaryWriter stfWriter, BinaryWriter styloWriter, ArrayList strokes,
			float startX, float startY)
		{
			writer = stfWriter;
			bitBuffer = 0;
			bitCount = 0;

			WriteNumber(strokes.Count, "gaubHeaderEncodeTree");
			foreach (CStroke stroke in strokes)
			{
				styloWriter.Write(stroke.Color.A);
				styloWriter.Write(stroke.Color.R);
				styloWriter.Write(stroke.Color.G);
				styloWriter.Write(stroke.Color.B);
				styloWriter.Write(stroke.LineWidth);

				WriteNumber(stroke.Count, "gaubCNHeaderEncodeTree");
				WriteNumber(stroke.StartSecond, "gaubTimeEncodeTree");
				WriteNumber(stroke.StartMillisecond, "gaubTimeEncodeTree");
				WriteNumber(stroke.Duration, "gaubTimeEncodeTree");

				float lastX = 0, lastY = 0;
				for (int i = 0; i < stroke.Count; i++)
				{
					float x = stroke.Samples[i].X - startX;
					float y = stroke.Samples[i].Y - startY;
					if (i == 0)
					{
						WriteFloat(x, "gaubXYHeaderEncodeTree");
						WriteFloat(y, "gaubXYHeaderEncodeTree");
						WriteSymbol(stroke.Forces[0], "gaubFFirstEncodeTree");
					}
					else
					{
						WriteStep(lastX, x, "gaubXEncodeTree");
						WriteStep(lastY, y, "gaubYEncodeTree");
						WriteSymbol((stroke.Forces[i] - stroke.Forces[i - 1]) & 0xFF, "gaubForceEncodeTree");
					}
					lastX = x;
					lastY = y;
				}
			}

			if (bitCount > 0)
				writer.Write((byte)(bitBuffer << (8 - bitCount)));
		}

		private void WriteStep(float last, float value, string tree)
		{
			float step = value - last;
			if (step == (float)Math.Floor(step) && step >= -127 && step <= 127 && last + step == value)
			{
				WriteSymbol((int)step & 0xFF, tree);
			}
			else
			{
				WriteSymbol(escape, tree);
				WriteFloat(value, tree);
			}
		}

		private void WriteFloat(float value, string tree)
		{
			int bits = BitConverter.ToInt32(BitConverter.GetBytes(value), 0);
			for (int shift = 24; shift >= 0; shift -= 8)
				WriteSymbol((bits >> shift) & 0xFF, tree);
		}

		private void WriteNumber(long number, string tree)
		{
			ulong value = (ulong)number;
			int shift = 0;
			while ((value >> shift) >= 0x80)
				shift += 7;
			for (; shift > 0; shift -= 7)
				WriteSymbol((int)((value >> shift) & 0x7F) | 0x80, tree);
			WriteSymbol((int)(value & 0x7F), tree);
		}

		private void WriteSymbol(int value, string tree)
		{
			int length = huffman.cmHuffmanEncode(value, tree);
			int code = huffman.getEncodedValue();
			for (int bit = length - 1; bit >= 0; bit--)
			{
				bitBuffer = (bitBuffer << 1) | ((code >> bit) & 1);
				if (++bitCount == 8)
				{
					writer.Write((byte)bitBuffer);
					bitBuffer = 0;
					bitCount = 0;
				}
			}
		}
	}
}
