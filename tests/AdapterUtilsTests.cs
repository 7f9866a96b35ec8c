/*
 * Checks the adapter loader and the page renderer by their results. AdapterMgr is given a scratch
 * folder holding this test assembly, the EditAPI assembly and a file that is no assembly, and
 * exactly one adapter must come back, whose members pass through to TestAdapter. The render tests
 * draw one 200x300 page with a horizontal and a diagonal stroke, then check bitmap sizes and
 * single pixels. The UseForce and UseAntiAlias flags are set on the object PageRender.Instance
 * returns, so Render(false, false) sets both back off.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using AdapterUtils;
using EditAPI;
using Xunit;

/// <summary>A plug-in with the adapter's shape, as a caller would write one.</summary>
public class TestAdapter
{
	string tooltip = "Sends pages";
	public bool ApplicationPresent { get { return true; } }
	public string Name { get { return "test"; } }
	public string DisplayName { get { return "Test adapter"; } }
	public string Tooltip { get { return tooltip; } }
	public Bitmap Icon { get { return new Bitmap(16, 16); } }
	/// <summary>
	/// Puts the page count and both ints into errorText and returns false, so the test can see the
	/// arguments arrive: one page, mode 1 and format 2 give "no target for 1 pages, mode 1/2".
	/// </summary>
	public bool Send(object o, int activationMode, int pictureFormat, ref string errorText)
	{
		errorText = "no target for " + ((CBook)o).Count + " pages, mode " + activationMode + "/" + pictureFormat;
		return false;
	}
	/// <summary>
	/// Changes each ref value in its own way so that each write-back shows: selection 1 becomes 11,
	/// mode becomes 2, and format becomes 3 when showDialog is true or 4 when it is false.
	/// </summary>
	public DialogResult SendToDlg(ref int selection, ref int activationMode, ref int pictureFormat, bool showDialog)
	{
		selection += 10;
		activationMode = 2;
		pictureFormat = showDialog ? 3 : 4;
		return DialogResult.OK;
	}
	/// <summary>
	/// Replaces the tooltip field, so Tooltip shows that the call reached this object.
	/// </summary>
	public void SettingsDlg() { tooltip = "settings shown"; }
}

/// <summary>An adapter whose application is not installed.</summary>
public class AbsentAdapter
{
	/// <summary>
	/// This class sits in the same copied assembly, yet the test expects only the "test" adapter to
	/// be loaded.
	/// </summary>
	public bool ApplicationPresent { get { return false; } }
	public string Name { get { return "absent"; } }
	public string DisplayName { get { return "Absent"; } }
	public Bitmap Icon { get { return null; } }
	public DialogResult SendToDlg(ref int selection, ref int activationMode, ref int pictureFormat, bool showDialog) { return DialogResult.Cancel; }
}

public class AdapterUtilsTests
{
	[Fact]
	public void AdapterMgrLoadsAdaptersFromAFolderAndCallsThem()
	{
		string dir = Make.Folder();
		// The test assembly goes in as Adapters.dll and carries both adapter classes; EditAPI.dll
		// is copied beside it because TestAdapter refers to CBook.
		File.Copy(typeof(TestAdapter).Assembly.Location, Path.Combine(dir, "Adapters.dll"));
		File.Copy(typeof(CBook).Assembly.Location, Path.Combine(dir, "EditAPI.dll"));
		// A .dll that is not an assembly: constructing the manager must not throw on it, and it
		// adds no adapter.
		File.WriteAllText(Path.Combine(dir, "broken.dll"), "not an assembly");

		AdapterMgr mgr = new AdapterMgr(dir);
		Assert.Single(mgr.Adapters);
		Adapter adapter = (Adapter)mgr.Adapters[0];
		Assert.Equal("test", adapter.Name);
		Assert.Equal("Test adapter", adapter.DisplayName);
		Assert.Equal(16, adapter.Icon.Width);

		string error = "";
		CBook book = new CBook();
		book.AddPage(Make.Page("1.1.1.1"));
		Assert.False(adapter.Send(book, 1, 2, ref error));
		Assert.Equal("no target for 1 pages, mode 1/2", error);

		int selection = 1, mode = 0, format = 0;
		Assert.Equal(DialogResult.OK, adapter.SendToDlg(ref selection, ref mode, ref format, true));
		Assert.Equal(new[] { 11, 2, 3 }, new[] { selection, mode, format });

		adapter.SettingsDlg();
		Assert.Equal("settings shown", adapter.Tooltip);
		mgr.RemoveAdapter(adapter);
		Assert.Empty(mgr.Adapters);
	}
}

public class PageRenderTests
{
	static readonly int Blue = Color.Blue.ToArgb();

	static CPage Page()
	{
		CStroke line = Make.Stroke(1, 10, 20, 110, 20);
		line.LineWidth = 1;
		CStroke diagonal = Make.Stroke(2, 10, 100, 110, 150);
		diagonal.LineWidth = 1;
		return Make.Page("1.1.1.1", line, diagonal);
	}

	static PageRender Render(bool force, bool antiAlias)
	{
		PageRender r = PageRender.Instance();
		r.UseForce = force;
		r.UseAntiAlias = antiAlias;
		return r;
	}

	[Fact]
	public void DrawsAWholePageASelectionAndTheDimmedStyle()
	{
		CPage page = Page();
		Bitmap whole = Render(false, false).CreateBMP(page, 1.0f, PageRender.DrawStyle.Normal, false);
		Assert.Equal(new Size(200, 300), whole.Size);
		Assert.Equal(Blue, whole.GetPixel(60, 20).ToArgb());
		Assert.Equal(Color.White.ToArgb(), whole.GetPixel(60, 40).ToArgb());

		// a selection: the bounds plus the offset on each side, shifted to the bitmap's corner
		Bitmap selected = PageRender.Instance().CreateSelectedBMP(page, new RectangleF(50, 10, 40, 20));
		// Width 40 and height 20 grow by 2 on each side to 44x24; bitmap pixel (20,12) is page
		// point (68,20), which lies on the horizontal stroke.
		Assert.Equal(new Size(44, 24), selected.Size);
		Assert.Equal(Blue, selected.GetPixel(20, 12).ToArgb());

		Bitmap dimmed = PageRender.Instance().CreateBMP(page);
		// Without arguments the bitmap covers the stroke bounds, x 10 to 110 and y 20 to 150, plus
		// 2 on each side, which gives 104x134; pixel (52,2) is page point (60,20) on the line.
		Assert.Equal(new Size(104, 134), dimmed.Size);
		Assert.Equal(Color.LightGray.ToArgb(), dimmed.GetPixel(52, 2).ToArgb());

		// a wide stroke's dots at its samples are dimmed too: here the last one, drawn over the line
		CStroke wide = Make.Stroke(3, 10, 20, 110, 20);
		wide.LineWidth = 5;
		Bitmap dimmedWide = PageRender.Instance().CreateBMP(Make.Page("1.1.1.1", wide));
		Assert.Equal(Color.LightGray.ToArgb(), dimmedWide.GetPixel(102, 2).ToArgb());
	}

	[Fact]
	public void PressureSetsTheAlphaAndAntiAliasingSoftensEdges()
	{
		CPage page = Page();
		Bitmap forced = Render(true, false).CreateBMP(page, 1.0f, PageRender.DrawStyle.Normal, true);
		// Make.Stroke gives the first sample a force of 100; with UseForce on, the pixel's alpha
		// is expected to be that force plus 0x32.
		Assert.Equal(100 + 0x32, forced.GetPixel(60, 20).A);

		Bitmap plain = Render(false, false).CreateBMP(page, 1.0f, PageRender.DrawStyle.Normal, false);
		Bitmap smooth = Render(false, true).CreateBMP(page, 1.0f, PageRender.DrawStyle.Normal, false);
		Render(false, false);
		// CountBlended scans the box around the diagonal for pixels that are neither pure blue nor
		// white: there are none without anti-aliasing and some with it.
		Assert.Equal(0, CountBlended(plain));
		Assert.True(CountBlended(smooth) > 0);
	}

	static int CountBlended(Bitmap bmp)
	{
		int n = 0;
		for (int x = 10; x < 110; x++)
			for (int y = 95; y < 155; y++)
			{
				Color c = bmp.GetPixel(x, y);
				if (c.ToArgb() != Blue && c.ToArgb() != Color.White.ToArgb()) n++;
			}
		return n;
	}

	[Fact]
	public void ThumbnailIsCentredWithAFoldedCorner()
	{
		Bitmap thumb = Render(false, false).CreateThumbNailBMP(Page(), new Size(100, 100));
		Assert.Equal(new Size(100, 100), thumb.Size);
		// page 200x300 at scale 1/3 gives a 66x100 image, 17 pixels from the left
		int black = Color.Black.ToArgb();
		Assert.Equal(black, thumb.GetPixel(17, 0).ToArgb());
		Assert.Equal(black, thumb.GetPixel(17, 99).ToArgb());
		Assert.Equal(black, thumb.GetPixel(17 + 65, 50).ToArgb());
		// the folded corner cuts the top right: the line runs diagonally, the corner stays white
		Assert.Equal(black, thumb.GetPixel(17 + 65 - 5, 4).ToArgb());
		Assert.Equal(Color.White.ToArgb(), thumb.GetPixel(17 + 65, 0).ToArgb());
	}
}
