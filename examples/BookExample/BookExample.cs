/*
 * Builds a three-page book in memory and writes it as a book file, reading it back to report its
 * count. It saves the same book as a JOT file and renders page one at full scale and as a
 * thumbnail into PNG files. Everything goes in the given folder, the current folder by default.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using AdapterUtils;
using EditAPI;
using ParseFile;

/// <summary>
/// Builds a small book, saves it as a book file and as a JOT ink file, and draws its first page
/// and a thumbnail.
/// Usage: BookExample.exe [output folder]
/// </summary>
class BookExample
{
	static void Main(string[] args)
	{
		string dir = args.Length > 0 ? args[0] : ".";
		Directory.CreateDirectory(dir);

		CBook book = new CBook();
		book.AddAttribute("subject", "Example notes");
		for (int n = 1; n <= 3; n++)
		{
			CPage page = new CPage();
			page.Id = "11.22.33." + n;
			page.Size = new Size(400, 560);
			// Page n gets 4n strokes: 4, 8 and 12.
			for (int line = 0; line < 4 * n; line++)
			{
				CStroke stroke = new CStroke(Color.DarkBlue, 3);
				PointF[] samples = new PointF[20];
				byte[] forces = new byte[20];
				for (int i = 0; i < samples.Length; i++)
				{
					// Each stroke runs from x 40 to 344 in 16-unit steps, 30 units below the
					// previous one, wobbling by up to 8; the last of page three sits near y 390 on
					// a 560-high page.
					samples[i] = new PointF(40 + i * 16, 60 + line * 30 + (float)Math.Sin(i) * 8);
					// Forces climb from 120 to 215, within a byte.
					forces[i] = (byte)(120 + i * 5);
				}
				stroke.AddSamples(samples, forces);
				stroke.StartSecond = n * 100 + line;
				page.AddStroke(stroke);
			}
			book.AddPage(page);
		}

		string bookFile = Path.Combine(dir, "example.book");
		book.Serialize(bookFile);
		Console.WriteLine("Book file: " + bookFile + " (" + CBook.Deserialize(bookFile).Count + " pages)");

		string jotFile = Path.Combine(dir, "example.jot");
		new GenerateJOT().SaveFile(jotFile, book);
		Console.WriteLine("JOT file: " + jotFile + " (" + new FileInfo(jotFile).Length + " bytes)");

		PageRender render = PageRender.Instance();
		render.UseAntiAlias = true;
		string pagePng = Path.Combine(dir, "page1.png");
		render.CreateBMP(book.GetPage(0), 1.0f, PageRender.DrawStyle.Normal, false).Save(pagePng, ImageFormat.Png);
		Console.WriteLine("Page: " + pagePng);
		string thumbPng = Path.Combine(dir, "thumbnail1.png");
		render.CreateThumbNailBMP(book.GetPage(0), new Size(120, 120)).Save(thumbPng, ImageFormat.Png);
		Console.WriteLine("Thumbnail: " + thumbPng);
	}
}
