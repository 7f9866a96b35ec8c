using System;
using System.Collections;
using System.IO;
using System.Text;

namespace PGCWatcher
{
	/// <summary>
	/// .pgcファイルの読み込みとカテゴリ別の分割
	///
	/// The layout of a .pgc file (the pen's own layout is not available, so this is the plainest
	/// one that holds what PGCWatcher needs), as BinaryWriter writes it:
	///   - the four ASCII bytes "PGC1";
	///   - the pen's manufacturer data: a string (its UTF-8 length as a 7-bit encoded number,
	///     then the bytes);
	///   - the number of pages: a 32-bit little-endian integer;
	///   - each page: its address (a string, e.g. "11.22.33.44"), the length of its pen data (a
	///     32-bit little-endian integer) and the pen data.
	/// A file is valid when it has that form and nothing follows the last page.
	///
	/// SeparateByCategory writes "name_category.pgc" files in the same layout: category 0 holds
	/// the pages that no pad file covers (for the web server); 1, 2, ... hold the pages of each
	/// pad file (for local applications), numbered in the order the pad files first appear.
	/// </summary>
	public class PGCDecoder
	{
		private const string Magic = "PGC1";

		private Common common;
		private string path;
		private bool isValidPgc = false;
		private string manufactuarerData = "";
		private ArrayList addresses = new ArrayList();
		private ArrayList pageData = new ArrayList();

		public PGCDecoder(string path, Common common)
		{
			this.path = path;
			this.common = common;

			try
			{
				BinaryReader reader = new BinaryReader(new MemoryStream(File.ReadAllBytes(path)), Encoding.UTF8);
				if (Encoding.ASCII.GetString(reader.ReadBytes(Magic.Length)) != Magic)
					return;

				manufactuarerData = reader.ReadString();
				int count = reader.ReadInt32();
				for (int i = 0; i < count; i++)
				{
					addresses.Add(reader.ReadString());
					int length = reader.ReadInt32();
					byte[] data = reader.ReadBytes(length);
					if (data.Length != length)
						return;
					pageData.Add(data);
				}
				isValidPgc = (reader.BaseStream.Position == reader.BaseStream.Length);
			}
			catch (Exception e)
			{
				common.DebugOutput("ERROR:PGCDecoder:" + e.Message);
			}
		}

		/// <summary> 正しい.pgcファイルか </summary>
		public bool IsValidPgc { get { return isValidPgc; } }
		/// <summary> ペンの製造者データ </summary>
		public string ManufactuarerData { get { return manufactuarerData; } }
		/// <summary> ページが含まれていないか </summary>
		public bool NoPage { get { return addresses.Count == 0; } }

		/// <summary>
		/// カテゴリ別に分割したファイルを書き込む
		/// </summary>
		public void SeparateByCategory(string dirPath)
		{
			DPTool.PadLicense padLicense = new DPTool.PadLicense();
			ArrayList padFiles = new ArrayList();
			SortedList categories = new SortedList();

			for (int i = 0; i < addresses.Count; i++)
			{
				int category = 0;
				string padFile = padLicense.GetLicenseFileName((string)addresses[i]);
				if (padFile.Length > 0)
				{
					if (!padFiles.Contains(padFile))
						padFiles.Add(padFile);
					category = padFiles.IndexOf(padFile) + 1;
				}
				if (!categories.ContainsKey(category))
					categories.Add(category, new ArrayList());
				((ArrayList)categories[category]).Add(i);
			}

			foreach (DictionaryEntry entry in categories)
			{
				string file = Path.Combine(dirPath, Path.GetFileNameWithoutExtension(path) + "_" + entry.Key + ".pgc");
				common.DebugOutput("PGCDecoder:" + file);
				using (BinaryWriter writer = new BinaryWriter(File.Create(file), Encoding.UTF8))
				{
					ArrayList pages = (ArrayList)entry.Value;
					writer.Write(Encoding.ASCII.GetBytes(Magic));
					writer.Write(manufactuarerData);
					writer.Write(pages.Count);
					foreach (int i in pages)
					{
						writer.Write((string)addresses[i]);
						writer.Write(((byte[])pageData[i]).Length);
						writer.Write((byte[])pageData[i]);
					}
				}
			}
		}
	}
}
