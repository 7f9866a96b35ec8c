/*
 * Tests the pen-data encoding code: every Huffman tree must decode what it encodes, the bit stream
 * reads fields most significant bit first, and GenerateJOT writes multibyte lengths and
 * null-terminated strings as shown. A whole book is then saved as a JOT file and read back field
 * by field. JotReader walks the fixed byte layout, and StfReader decodes the stroke blocks with
 * the same trees into Sample values and per-stroke times.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using EditAPI;
using ParseFile;
using Xunit;

public class ParseFileTests
{
	/// <summary>
	/// Each name becomes "gaub" + name + "EncodeTree" or "DecodeTree".
	/// </summary>
	static readonly string[] Trees = { "Header", "XYHeader", "CNHeader", "Force", "FFirst", "Time", "X", "Y" };

	[Fact]
	public void EveryValueRoundTripsThroughEachTree()
	{
		Huffman h = new Huffman();
		foreach (string tree in Trees)
		{
			MemoryStream bits = new MemoryStream();
			BinaryWriter w = new BinaryWriter(bits);
			StringBuilder all = new StringBuilder();
			for (int v = 0; v < 256; v++)
			{
				// Encode returns the code length and getEncodedValue the code, written out as
				// zero-padded binary text and concatenated.
				int len = h.cmHuffmanEncode(v, "gaub" + tree + "EncodeTree");
				Assert.InRange(len, 1, 16);
				all.Append(Convert.ToString(h.getEncodedValue(), 2).PadLeft(len, '0'));
			}
			// Pads to whole bytes: 1001 bits need (8 - 1) % 8 = 7 zeros, a multiple of 8 needs
			// none.
			all.Append('0', (8 - all.Length % 8) % 8);
			for (int i = 0; i < all.Length; i += 8) w.Write(Convert.ToByte(all.ToString(i, 8), 2));

			BitStreamInputStream input = new BitStreamInputStream(bits.ToArray());
			for (int v = 0; v < 256; v++)
				Assert.Equal((sbyte)v, h.cmHuffmanDecode(input, "gaub" + tree + "DecodeTree"));
		}
		// the default tree agrees with the Y tree, which the decoder falls back to
		Assert.Equal(h.cmHuffmanEncode(200, "gaubYEncodeTree"), h.cmHuffmanEncode(200, "gaubDefaultEncodeTree"));
		// A value outside 0-255 gets length 0.
		Assert.Equal(0, h.cmHuffmanEncode(0x100, "gaubXEncodeTree"));
	}

	[Fact]
	public void BitStreamReadsFieldsMostSignificantFirst()
	{
		// 0xA5 0x0F is 10100101 00001111: three bits 101 give 5, nine bits 001010000 give 0x50,
		// and the four bits left cannot fill a five-bit field.
		BitStreamInputStream input = new BitStreamInputStream(new byte[] { 0xA5, 0x0F });
		input.setBitFieldSize(3);
		Assert.Equal(5L, input.readBitField());
		input.setBitFieldSize(9);
		Assert.Equal(0x50L, input.readBitField());
		input.setBitFieldSize(5);
		Assert.Throws<EndOfStreamException>(() => input.readBitField());
	}

	[Fact]
	public void MultibyteLengthsAndStringsFollowTheirExamples()
	{
		GenerateJOT jot = new GenerateJOT();
		// Seven-bit groups, high bit meaning more follow: 300 = 2 * 128 + 44 gives 0x82 0x2C, and
		// int.MaxValue needs five groups, the first holding its top three bits.
		Assert.Equal(new byte[] { 0x82, 0x2C }, jot.EncodeMultibyte(300));
		Assert.Equal(new byte[] { 0x7F }, jot.EncodeMultibyte(127));
		Assert.Equal(new byte[] { 0x81, 0x00 }, jot.EncodeMultibyte(128));
		Assert.Equal(new byte[] { 0x87, 0xFF, 0xFF, 0xFF, 0x7F }, jot.EncodeMultibyte(int.MaxValue));

		MemoryStream ms = new MemoryStream();
		BinaryWriter w = new BinaryWriter(ms);
		jot.WriteStringToStream(w, "ab");
		// UTF-8 bytes then a zero; "x\0y" stops at its embedded null, so y is not written.
		jot.WriteStringToStream(w, "x\0y");
		jot.WriteStringToStream(w, "é");
		Assert.Equal(new byte[] { 0x61, 0x62, 0, 0x78, 0, 0xC3, 0xA9, 0 }, ms.ToArray());
	}

	[Fact]
	public void SavesABookAsAJotFileWhoseStrokesDecodeBack()
	{
		CBook book = new CBook();
		book.AddAttribute("subject", "jot");
		CStroke first = Make.Stroke(1700000000, 10, 20, 12, 19, 300.5f, 19, 40, 50);
		first.StartMillisecond = 250;
		first.Duration = 900;
		first.Color = Color.FromArgb(255, 10, 20, 30);
		book.AddPage(Make.Page("1.2.3.4", first, Make.Stroke(1700000001, 5, 5)));
		CPage copy = Make.Page("1.2.3.5", Make.Stroke(7, -10.25f, -4, 0, 0));
		copy.IsCopy = true;
		book.AddPage(copy);

		string file = Path.GetTempFileName();
		new GenerateJOT().SaveFile(file, book);
		JotReader r = new JotReader(File.ReadAllBytes(file));
		File.Delete(file);

		// File header, then the book attributes as "name,value;" pairs.
		r.Expect(0x10, (byte)'p', (byte)'g', (byte)'d', (byte)' ', (byte)'v', (byte)'1', (byte)'.', (byte)'0', 0x0D, 0x0A, 0x45, 0x48);
		Assert.Equal("subject,jot;", r.AppInfo("attributes"));

		// page 1: header with address, height and width, its attributes, iscopy, stylus, strokes
		r.Expect(0xC9, 0x05, 0x02); Assert.Equal("1.2.3.4", r.Text());
		r.Expect(0x09, 0x02); Assert.Equal("300", r.Text());
		r.Expect(0x08, 0x02); Assert.Equal("200", r.Text());
		r.Expect(0x01);
		Assert.Equal("", r.AppInfo("attributes"));
		Assert.Equal("false", r.AppInfo("iscopy"));
		r.Expect(0x46, 0x47, 0x03);
		// The stylus block starts with the first stroke's colour as ARGB.
		Assert.Equal(new byte[] { 255, 10, 20, 30, 2, 255, 0, 0, 255, 2 }, r.Block());
		r.Expect(0x01, 0x01, 0x4A, 0x03);
		List<Sample[]> strokes = StfReader.Decode(r.Block());
		r.Expect(0x01, 0x01);
		Assert.Equal(2, strokes.Count);
		// 300.5 comes back exactly although it is no whole step from 12.
		Assert.Equal(new[] { new Sample(10, 20, 100), new Sample(12, 19, 101), new Sample(300.5f, 19, 102), new Sample(40, 50, 103) }, strokes[0]);
		Assert.Equal(new[] { 1700000000L, 250, 900 }, StfReader.Times[0]);
		Assert.Equal(new[] { new Sample(5, 5, 100) }, strokes[1]);

		// page 2 reaches below zero: the 0xCA form carries the offsets, positions are relative to them
		r.Expect(0xC9, 0x05, 0x02); Assert.Equal("1.2.3.5", r.Text());
		r.Skip(0x09); r.Skip(0x08); r.Expect(0x01);
		r.AppInfo("attributes");
		Assert.Equal("true", r.AppInfo("iscopy"));
		r.Expect(0x46, 0x47, 0x03); r.Block(); r.Expect(0x01, 0x01);
		// Offsets -10.25 and -4 are written as text, and samples are stored relative to them:
		// (-10.25, -4) becomes (0, 0) and (0, 0) becomes (10.25, 4).
		r.Expect(0xCA, 0x16, 0x02); Assert.Equal((-10.25f).ToString(), r.Text());
		r.Expect(0x17, 0x02); Assert.Equal("-4", r.Text());
		r.Expect(0x01, 0x03);
		Assert.Equal(new[] { new Sample(0, 0, 100), new Sample(10.25f, 4, 101) }, StfReader.Decode(r.Block())[0]);
		r.Expect(0x01, 0x01, 0x01, 0x01);
		// Nothing may follow the last page.
		Assert.True(r.AtEnd);
	}
}

/// <summary>
/// Assert.Equal compares these by the struct's field-wise equality; ToString makes failures
/// readable.
/// </summary>
public struct Sample
{
	public float X, Y; public int Force;
	public Sample(float x, float y, int force) { X = x; Y = y; Force = force; }
	public override string ToString() { return X + "," + Y + "," + Force; }
}

/// <summary>Reads the fixed parts of a JOT file.</summary>
class JotReader
{
	/// <summary>
	/// pos is the read cursor every method advances.
	/// </summary>
	readonly byte[] data; int pos;
	public JotReader(byte[] data) { this.data = data; }
	public bool AtEnd { get { return pos == data.Length; } }
	public void Expect(params byte[] bytes) { foreach (byte b in bytes) Assert.Equal(b, data[pos++]); }
	/// <summary>
	/// Reads UTF-8 up to the zero byte and moves past that zero.
	/// </summary>
	public string Text()
	{
		int start = pos;
		while (data[pos] != 0) pos++;
		return Encoding.UTF8.GetString(data, start, pos++ - start);
	}
	public void Skip(byte tag) { Expect(tag, 0x02); Text(); }
	/// <summary>
	/// Inverse of EncodeMultibyte: 0x82 0x2C gives (2 &lt;&lt; 7) | 44 = 300.
	/// </summary>
	public int Length()
	{
		int n = 0;
		while ((data[pos] & 0x80) != 0) n = (n << 7) | (data[pos++] & 0x7F);
		return (n << 7) | data[pos++];
	}
	public byte[] Block()
	{
		int n = Length();
		byte[] block = new byte[n];
		Array.Copy(data, pos, block, 0, n);
		pos += n;
		return block;
	}
	/// <summary>
	/// An application-info record: fixed tags around the name, then its value.
	/// </summary>
	public string AppInfo(string name)
	{
		Expect(0xCB, 0x06, 0x02); Assert.Equal(name, Text());
		Expect(0x0B, 0x01, 0x02);
		string value = Text();
		Expect(0x01);
		return value;
	}
}

/// <summary>Decodes stroke data as StfEncoder1_0's summary lays it out.</summary>
static class StfReader
{
	/// <summary>
	/// Shared state that each Decode resets, so Times holds the strokes of the latest Decode.
	/// </summary>
	public static List<long[]> Times;
	static Huffman h;
	static BitStreamInputStream input;

	/// <summary>
	/// The decoded symbol is taken as an unsigned byte, 0-255.
	/// </summary>
	static int Symbol(string tree) { return (byte)h.cmHuffmanDecode(input, "gaub" + tree + "DecodeTree"); }
	/// <summary>
	/// Seven-bit groups, most significant first, while the high bit is set.
	/// </summary>
	static long Number(string tree)
	{
		long n = 0; int group;
		do { group = Symbol(tree); n = (n << 7) | (long)(group & 0x7F); } while ((group & 0x80) != 0);
		return n;
	}
	/// <summary>
	/// Four symbols form the float's bits, most significant byte first.
	/// </summary>
	static float Float(string tree)
	{
		int bits = 0;
		for (int i = 0; i < 4; i++) bits = (bits << 8) | Symbol(tree);
		return BitConverter.ToSingle(BitConverter.GetBytes(bits), 0);
	}
	/// <summary>
	/// 0x80 escapes to an absolute float; any other symbol is a signed delta, so 10 to 12 is a step
	/// of 2 while 12 to 300.5 needs the escape.
	/// </summary>
	static float Step(float last, string tree)
	{
		int s = Symbol(tree);
		return s == 0x80 ? Float(tree) : last + (sbyte)s;
	}

	/// <summary>
	/// Stroke count, then per stroke the sample count and three times, a first sample with absolute
	/// floats and force, and later samples as deltas with force wrapping at 256.
	/// </summary>
	public static List<Sample[]> Decode(byte[] stf)
	{
		h = new Huffman(); input = new BitStreamInputStream(stf); Times = new List<long[]>();
		List<Sample[]> strokes = new List<Sample[]>();
		long count = Number("Header");
		for (int s = 0; s < count; s++)
		{
			Sample[] samples = new Sample[Number("CNHeader")];
			Times.Add(new[] { Number("Time"), Number("Time"), Number("Time") });
			for (int i = 0; i < samples.Length; i++)
			{
				if (i == 0) samples[0] = new Sample(Float("XYHeader"), Float("XYHeader"), Symbol("FFirst"));
				else samples[i] = new Sample(Step(samples[i - 1].X, "X"), Step(samples[i - 1].Y, "Y"), (samples[i - 1].Force + Symbol("Force")) & 0xFF);
			}
			strokes.Add(samples);
		}
		return strokes;
	}
}
