using System;
using System.Drawing;
using System.IO;
using EditAPI;
using Microsoft.Win32;
using Xunit;

/// <summary>
/// Small builders and scratch folders shared by the tests.
/// </summary>
static class Make
{
	public static CStroke Stroke(long second, params float[] xy)
	{
		CStroke s = new CStroke(Color.Blue, 2);
		PointF[] pts = new PointF[xy.Length / 2];
		byte[] forces = new byte[pts.Length];
		for (int i = 0; i < pts.Length; i++)
		{
			pts[i] = new PointF(xy[2 * i], xy[2 * i + 1]);
			forces[i] = (byte)(100 + i);
		}
		s.AddSamples(pts, forces);
		s.StartSecond = second;
		return s;
	}

	public static CPage Page(string id, params CStroke[] strokes)
	{
		CPage p = new CPage();
		p.Id = id;
		p.Size = new Size(200, 300);
		foreach (CStroke s in strokes) p.AddStroke(s);
		return p;
	}

	/// <summary>A new empty folder whose path holds no dot (pad file names are split at dots).</summary>
	public static string Folder()
	{
		string dir = Path.Combine(Path.GetTempPath(), "nt" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	public static void DeleteKey(RegistryKey root, string key)
	{
		try { root.DeleteSubKeyTree(key); } catch (ArgumentException) { }
	}
}
