/*
 * Writes a book of ink pages to a binary file as a tagged byte stream. SaveFile drives everything:
 * it writes the version line and an ink class header, then the book's attribute string, then for
 * each page a header, string attributes, a stylo block and an stroke block, and finally terminator
 * bytes. The stroke and stylo bytes come from StfEncoder1_0 through in-memory streams and are
 * wrapped with length prefixes from EncodeMultibyte. Within these blocks, 0x02 precedes each
 * zero-terminated string, 0x03 precedes each length-prefixed binary payload, and 0x01 closes a
 * block.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using EditAPI;
using System.Collections;

namespace ParseFile
{
	public class GenerateJOT
	{
		/// <summary>
		/// Set on a tag byte when attributes follow it, as in AddPageHeader turning 0x49 into 0xC9;
		/// the 0xCA and 0xCB tags written below are 0x4A and 0x4B with this bit set.
		/// </summary>
		const byte withAttribute = 0x80;
		const byte withData = 0x40;	

		public GenerateJOT()
		{
		}

		/// <summary>
		/// Encodes a length as 7-bit groups with the most significant group first, setting the high
		/// bit on every byte except the last so a reader knows where the number ends. For example,
		/// 300 gives the low group 0x2C, then 300&gt;&gt;7 = 2 gives 0x82, and reversing yields
		/// 0x82 0x2C; zero gives the single byte 0x00.
		/// </summary>
		public byte[] EncodeMultibyte(int length) 
		{
			int i = 0;
			int temp = length;
			int count = 0;
			byte[] tempBuffer = new byte[6];
			byte[] retBuffer = new byte[6];
			for (int rr = 0; rr < 6; rr++) {
				retBuffer[rr] = 0x0;
			}
			// The lowest group is stored first without the continuation bit, because after
			// reversal it becomes the final byte.
			tempBuffer[i++] = (byte)(temp & 0x7F);
			temp >>= 7;
			for (; temp > 0; temp >>=7) 
			{
				tempBuffer[i++] = (byte)((temp & 0x7F) | 0x80);
			}
			count = i;
			// The groups were collected least significant first, so they are copied back in
			// reverse order.
			i--;
			int j = 0;
			while (i >= 0) {
				retBuffer[j] = tempBuffer[i];
				i--;
				j++;
			}
			byte[] ret = new byte[count];
			for (int zz = 0; zz < count; zz++){
				ret[zz] = retBuffer[zz];
			}
			return ret;
		}
		public void WriteFileVersion(BinaryWriter aStream)
		{
			aStream.Write((byte)0x10);//# size
			aStream.Write((byte)0x70);//# p
			aStream.Write((byte)0x67);//# g
			aStream.Write((byte)0x64);//# d
			aStream.Write((byte)0x20);//# space
			aStream.Write((byte)0x76);//# v
			aStream.Write((byte)0x31);//# 1
			aStream.Write((byte)0x2E);//# .
			aStream.Write((byte)0x30);//# 0
			aStream.Write((byte)0x0D);//# carriage return
			aStream.Write((byte)0x0A);//# line feed
		}
		/// <summary>
		/// Writes the UTF-8 bytes of the string up to its first zero byte, then one zero
		/// terminator. For "ab" the scan stops at the last index with len 1, and since that byte is
		/// nonzero len becomes 2, so 0x61 0x62 0x00 is written. The first encoded byte is read
		/// without a length check, so callers handle an empty string themselves.
		/// </summary>
		public void WriteStringToStream(BinaryWriter fileWriter, String aString)
		{
			Encoding utf8 = Encoding.UTF8;
			byte[] encodedBytes = utf8.GetBytes(aString);
			int len;
			for (len = 0; (encodedBytes[len] != 0) && (len < encodedBytes.Length-1); len++);
			if (encodedBytes[len] != 0) {
				len++;
			}
			byte[] strBytes = new byte[len];
			Buffer.BlockCopy(encodedBytes, 0, strBytes, 0, len);
			fileWriter.Write(strBytes);
			fileWriter.Write((byte)0x0);
		}

		//		Append data stream for Ink class with index (0x47)
		public void AddStylo(BinaryWriter fileWriter, byte[] styloData, int styloDataLength) 
		{
			byte[] length = EncodeMultibyte(styloDataLength);
			fileWriter.Write((byte)0x46);
			fileWriter.Write((byte)0x47);
			fileWriter.Write((byte)0x03);
			fileWriter.Write(length);
			fileWriter.Write(styloData);
			fileWriter.Write((byte)0x01);
			fileWriter.Write((byte)0x01);
		}

		//		Append data stream for Stf class with index (0x4A)
		public void AddStf(BinaryWriter fileWriter, byte[] stfData, int stfDataLength,
			float startX, float startY) 
		{

			byte[] length = EncodeMultibyte(stfDataLength);
			// The origin attributes are written only when nonzero, and their presence switches the
			// tag from 0x4A to 0xCA, which carries its own closing 0x01 for the attribute list.
			if (startX != 0.0f || startY != 0.0f) 
			{
				fileWriter.Write((byte)0xCA);
				if (startX != 0.0f) 
				{
					fileWriter.Write((byte)0x16);
					fileWriter.Write((byte)0x02);
					WriteStringToStream(fileWriter, startX.ToString());
				}
				if (startY != 0.0f) 
				{
					fileWriter.Write((byte)0x17);
					fileWriter.Write((byte)0x02);
					WriteStringToStream(fileWriter, startY.ToString());
				}
				fileWriter.Write((byte)0x01);
			} 
			else 
			{
				fileWriter.Write((byte)0x4A);
			}
			fileWriter.Write((byte)0x03);
			fileWriter.Write(length);
			fileWriter.Write(stfData);
			fileWriter.Write((byte)0x01);
		}

		//		Append string attribute 
		public void AddAppInfoStrI(BinaryWriter fileWriter, String name, 
			String aString, bool persist)
		{
			fileWriter.Write((byte)0xCB);
			fileWriter.Write((byte)0x06);
			fileWriter.Write((byte)0x02);
			WriteStringToStream(fileWriter, name);
			if (persist)
			{
				fileWriter.Write((byte)0x0B);
			}
			else
			{
				fileWriter.Write((byte)0x0C);
			}
			fileWriter.Write((byte)0x01);
			fileWriter.Write((byte)0x02);
			// An empty value becomes a lone zero terminator instead of going through
			// WriteStringToStream.
			if (aString.Length != 0) 
			{
				WriteStringToStream(fileWriter, aString);
			} 
			else 
			{
				fileWriter.Write((byte)0x0);
			}
			fileWriter.Write((byte)0x01);
		}

		//		Header stream 
		public void AddPageHeader(BinaryWriter fileWriter, String address, int width, 
			int height, int bgcolor)
		{
			byte cmd = 0x49;
			bool need1 = false;
			if (address.Length > 0 || height > 0 || width > 0 || bgcolor > 0 ) 
			{
				cmd |= withAttribute;
				need1 = true;
			}
			fileWriter.Write(cmd);
			if (address.Length > 0) 
			{
				fileWriter.Write((byte)0x05);
				fileWriter.Write((byte)0x02);
				WriteStringToStream(fileWriter, address);
			}
			if (height > 0) 
			{
				fileWriter.Write((byte)0x09);
				fileWriter.Write((byte)0x02);
				WriteStringToStream(fileWriter, height.ToString());
			}
			if (width > 0) 
			{
				fileWriter.Write((byte)0x08);
				fileWriter.Write((byte)0x02);
				WriteStringToStream(fileWriter, width.ToString());
			}
			if (bgcolor > 0) 
			{
				fileWriter.Write((byte)0x18);
				fileWriter.Write((byte)0x02);
				WriteStringToStream(fileWriter, bgcolor.ToString());
			}
			if (need1) 
			{
				fileWriter.Write((byte)0x01);
			}
		}

		//		Append binary attribute 
		public void AddAppInfo(BinaryWriter fileWriter, String name, byte[] aData, bool persist)
		{
			fileWriter.Write((byte)0xCB); 
			fileWriter.Write((byte)0x06); 
			fileWriter.Write((byte)0x02);
			
			WriteStringToStream(fileWriter, name);
			if (persist)
			{
				fileWriter.Write((byte)0x0B);
			}
			else
			{
				fileWriter.Write((byte)0x0C);
			}
			fileWriter.Write((byte)0x01);
			
			int length = aData.Length;
			byte[] bytes = EncodeMultibyte(length);
			fileWriter.Write((byte)0x03);
			fileWriter.Write(bytes);
			fileWriter.Write(aData);
			fileWriter.Write((byte)0x01);
		}

		/// <summary>
		/// FileMode.Create replaces any existing file. The finally block closes the writer and
		/// stream even when encoding throws, and the return value is 0 in every path that returns.
		/// </summary>
		public int SaveFile(String filename, CBook theBook)
		{
			int numPages = theBook.Count;

			FileStream fileStream = 
				new FileStream(filename, FileMode.Create, FileAccess.ReadWrite,FileShare.ReadWrite);
			// Construct a BinaryWriter encapsulating the FileStream object.
			BinaryWriter fileWriter = new BinaryWriter(fileStream);
			try
			{
				WriteFileVersion(fileWriter);			
			
				fileWriter.Write((byte)0x45);//# Ink class header
				fileWriter.Write((byte)0x48);//# NoteInk
			
				//book attributes
				AddAppInfoStrI(fileWriter, "attributes", 
							   theBook.GetAllAttrs(), true);

				for (int page = 0; page < numPages; page++) 
				{
					CPage aPage = theBook.GetPage(page);
					Size size = aPage.Size;
					ArrayList strokes = aPage.GetStrokes();
					AddPageHeader(fileWriter, aPage.Id, size.Width, size.Height, 0);
					AddAppInfoStrI(fileWriter, "attributes",
									aPage.GetAllAttrs(), true);
				
					if (aPage.IsCopy)
					{
						AddAppInfoStrI(fileWriter, "iscopy", "true", true);
					}
					else
					{
						AddAppInfoStrI(fileWriter, "iscopy", "false", true);
					}

					// Only negative bounds are passed on as the stroke origin, and AddStf omits
					// zero values. For example, Bounds.Left of -12.5 gives startX -12.5, while
					// Bounds.Left of 30 gives 0 and no 0x16 attribute.
					float startX = aPage.Bounds.Left >= 0.0f ? 0.0f : aPage.Bounds.Left;
					float startY = aPage.Bounds.Top >= 0.0f ? 0.0f : aPage.Bounds.Top;

					MemoryStream stfStream = new MemoryStream(1024);
					BinaryWriter stfWriter = new BinaryWriter(stfStream);
					MemoryStream styloStream = new MemoryStream(64);
					BinaryWriter styloWriter = new BinaryWriter(styloStream);

					StfEncoder1_0 encoder = new StfEncoder1_0();
					encoder.Encode(stfWriter, styloWriter, strokes, startX, startY);
					// GetBuffer returns the whole internal buffer, which can be longer than the
					// data written, so only Position bytes are copied; the positions are read
					// before the streams are closed.
					long stfLen = stfWriter.BaseStream.Position;
					byte[] stfData = new byte[stfLen];
					Buffer.BlockCopy(stfStream.GetBuffer(), 0, stfData, 0, (int)stfLen);
				
					long styloLen = styloWriter.BaseStream.Position;
					byte[] styloData = new byte[styloLen];
					Buffer.BlockCopy(styloStream.GetBuffer(), 0, styloData, 0, (int)styloLen);

					stfWriter.Close();
					styloWriter.Close();

					stfStream.Close();
					styloStream.Close();
				
					// The stylo block is written before the stroke block, and the following 0x01
					// ends the page.
					this.AddStylo(fileWriter, styloData, (int)styloLen);
					this.AddStf(fileWriter, stfData, (int)stfLen, startX, startY);
				
					fileWriter.Write((byte)0x01);
				}

				//# two for the file terminator
				fileWriter.Write((byte)0x01);
				fileWriter.Write((byte)0x01);
			}
			finally
			{
				// Close the writer and underlying file.
				fileWriter.Close();
				fileStream.Close();
			}

			return 0;
		}
	

	}
}
