/*
 * Exercises the book model: page order and merging in CBook, merging one book into another with
 * rotation, file round trips, the stroke filters and bounds. Make.Page gives every page a 200x300
 * size, and the rotation expectations depend on it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using EditAPI;
using Xunit;

public class EditAPITests
{
	static string[] Ids(CBook book)
	{
		ArrayList ids = new ArrayList();
		foreach (CPage p in book) ids.Add(p.Id);
		return (string[])ids.ToArray(typeof(string));
	}

	[Fact]
	public void BookKeepsPagesInNumberOrderAndMergesSameId()
	{
		CBook book = new CBook();
		Assert.Equal(0, book.AddPage(Make.Page("1.2.3.5", Make.Stroke(5, 1, 1, 2, 2))));
		Assert.Equal(0, book.AddPage(Make.Page("1.2.3.2")));
		Assert.Equal(2, book.AddPage(Make.Page("1.2.3.9")));
		Assert.Equal(-1, book.AddPage(Make.Page("1.2.3.5", Make.Stroke(1, 3, 3, 4, 4))));

		Assert.Equal(new[] { "1.2.3.2", "1.2.3.5", "1.2.3.9" }, Ids(book));
		CPage merged = book.GetPage("1.2.3.5");
		Assert.Equal(2, merged.Count);
		Assert.Equal(1, merged.GetStroke(0).StartSecond);   // strokes stay in time order
		Assert.Same(book, merged.Book);

		Assert.Equal(1, book.AddServicePage(Make.Page("1.2.3.4")));
		CPage first = Make.Page("1.2.3.9");
		book.AddPageAt(first, 0);                          // Id clash gives the page a new Id
		Assert.NotEqual("1.2.3.9", first.Id);
		Assert.Equal(0, first.Index);

		// The book now holds five pages, so a move to index 5 ends at 4; a page that is not in the
		// book gives -1.
		Assert.Equal(4, book.MovePage(first, 5));
		Assert.Equal(-1, book.MovePage(Make.Page("x"), 0));
		book.RemovePage(0);
		book.RemovePage(first);
		Assert.Equal(new[] { "1.2.3.4", "1.2.3.5", "1.2.3.9" }, Ids(book));
	}

	[Fact]
	public void MergeBookRotatesStrokesToTheDestinationPageAndTakesTheSubject()
	{
		// Sample (10,20) on the 200x300 page: RotatePos 1 gives (300-20, 10), 2 gives (200-10,
		// 300-20), and 3 gives (20, 200-10).
		float[][] expected = { new float[] { 280, 10 }, new float[] { 190, 280 }, new float[] { 20, 190 } };
		for (int rotate = 1; rotate <= 3; rotate++)
		{
			CBook dest = new CBook();
			CPage page = Make.Page("1.1.1.1");
			page.RotatePos = rotate;
			dest.AddPage(page);

			CBook src = new CBook();
			src.AddAttribute("subject", "minutes");
			src.AddPage(Make.Page("1.1.1.1", Make.Stroke(1, 10, 20)));
			src.AddPage(Make.Page("1.1.1.2"));
			dest.MergeBook(src);

			PointF p = dest.GetPage("1.1.1.1").GetStroke(0).Samples[0];
			Assert.Equal(expected[rotate - 1], new[] { p.X, p.Y });
			Assert.Equal("minutes", dest.GetPage("1.1.1.1").GetAttribute("subject"));
			Assert.Equal(2, dest.Count);
		}
	}

	[Fact]
	public void BookFileRoundTripsAndRefusesForeignTypes()
	{
		CBook book = new CBook();
		// Pairs end at ';' and a name ends at its first ',', so the title keeps its own comma, and
		// draft, which has no comma, reads back with an empty value.
		book.SetAllAttrs("title,Notes, vol. 2;owner,me;draft;");
		book.AddPage(Make.Page("1.2.3.4", Make.Stroke(1, 1, 2, 30, 40)));
		string file = Path.GetTempFileName();
		book.Serialize(file);

		CBook back = CBook.Deserialize(file);
		Assert.Equal("Notes, vol. 2", back.GetAttribute("title"));
		Assert.Equal("", back.GetAttribute("draft"));
		Assert.Contains("owner,me;", back.GetAllAttrs());
		Assert.Equal(new PointF(30, 40), back.GetPage(0).GetStroke(0).Samples[1]);
		// the stroke read back equals the one written, in a hashed set too
		Assert.Contains(Make.Stroke(1, 1, 2, 30, 40), new HashSet<CStroke> { back.GetPage(0).GetStroke(0) });
		Assert.Equal(1.0, back.GetPage(0).GetStroke(0).Time);

		// Clone copies the pages: renaming the clone's page leaves the original's Id unchanged.
		CBook clone = book.Clone();
		clone.GetPage(0).Id = "9.9.9.9";
		Assert.Equal("1.2.3.4", book.GetPage(0).Id);

		using (FileStream fs = File.Create(file))
			new BinaryFormatter().Serialize(fs, new System.Text.StringBuilder("not a book"));
		// A file that holds another serialized type must make Deserialize throw rather than return
		// it.
		Assert.Throws<SerializationException>(() => CBook.Deserialize(file));
		File.Delete(file);
	}

	[Fact]
	public void FiltersFindStrokesAtAPointCrossingAndWithinARectangle()
	{
		CStroke a = Make.Stroke(1, 10, 10, 50, 10);
		CStroke b = Make.Stroke(2, 100, 100, 120, 140);
		CStroke dot = Make.Stroke(3, 200, 200);
		CPage page = Make.Page("1.1.1.1", a, b, dot);

		CStrokeAtPointFilter at = new CStrokeAtPointFilter();
		at.PointF = new PointF(30, 11);
		// (30,11) lies 1 from stroke a, and (201,199) lies next to the one-sample dot; (30,20) is
		// 10 from a and hits nothing.
		Assert.Equal(new ArrayList { a }, page.Filter(at));
		at.PointF = new PointF(201, 199);
		Assert.Equal(new ArrayList { dot }, page.Filter(at));
		at.PointF = new PointF(30, 20);
		Assert.Empty(page.Filter(at));

		CStrokeIntersectFilter cross = new CStrokeIntersectFilter();
		// The rectangle spans x 40 to 110 and y 0 to 105, so it crosses the end of a and the start
		// of b but misses the dot.
		cross.RectangleF = new RectangleF(40, 0, 70, 105);
		Assert.Equal(new ArrayList { a, b }, page.Filter(cross));

		CStrokeWithinFilter within = new CStrokeWithinFilter();
		// Only strokes wholly inside 130x150 count, which leaves out the dot at (200,200).
		within.RectangleF = new RectangleF(0, 0, 130, 150);
		Assert.Equal(new ArrayList { a, b }, page.Filter(within));
	}

	[Fact]
	public void BoundsFollowTheSamplesAndTheStrokes()
	{
		CStroke s = Make.Stroke(1, 10, 40, 30, 20);
		Assert.Equal(RectangleF.FromLTRB(10, 20, 30, 40), s.Bounds);
		s.MoveRelativePoint(new PointF(20, 0));
		// MoveRelativePoint subtracts the point: taking 20 off every x moves 10..30 to -10..10.
		Assert.Equal(RectangleF.FromLTRB(-10, 20, 10, 40), s.Bounds);

		CPage page = Make.Page("1.1.1.1", s);
		page.AddStroke(Make.Stroke(2, 50, 60));
		Assert.Equal(RectangleF.FromLTRB(-10, 20, 50, 60), page.Bounds);
		Assert.Equal(RectangleF.Empty, new CPage().Bounds);

		page.SetSize(new Size(8193, 1));
		// This width is not taken: the size becomes the strokes' right and bottom plus 10, which
		// is 50+10 by 60+10.
		Assert.Equal(new Size(60, 70), page.Size);
	}
}
