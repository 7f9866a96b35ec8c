using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Reflection;
using EditAPI;


namespace AdapterUtils
{
	/// <summary>
	/// This class simplifies the communication with an Adapter implementation. 
	/// 
	/// This class wraps an Adapter object, the actual object that is loaded into the Editor. 
	/// An Adapter object is a simple implementation according to a specific interface, but it could belong to 
	/// any .Net Assembly.
	/// 
	/// Because an Adapter Object could belong to any .Net Assembly, the class Adapter (defined in the AdapterUtils Assembly) 
	/// simplifies the communication with an Adapter Object by hiding the complexity of using .Net Reflection needed to talk to an 
	/// Object that is not part of the Assembly we are Working in.
	/// 
	/// When using .Net reflection to talk to an foreign Assembly it is possible to use the name of the foreign assembly in this way:
	///   assemblyName.methodeName (with arguments)
	/// The reason for the wrapping is that this way of using .NET Reflection is hard to write and manage when you have several different 
	/// Adapter assemblies.
	/// In the Editor we want to have a clean and simple way of talking to the Adapters.
	/// </summary>
	public class Adapter
	{
		private object adapter;
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="adapter">The Adapter implementation</param>
		public Adapter(object adapter)
		{
			this.adapter = adapter;
		}

		/// <summary>
		/// Help function for wrapping property lookup
		/// </summary>
		/// <param name="property">The property to find</param>
		/// <returns>The property value</returns>
		private object GetValue(string property) 
		{
			// Properties are looked up by name on the runtime type; a missing property gives a
			// null PropertyInfo and GetValue then throws, and a wrong return type makes the
			// caller's cast throw.
			Type t = adapter.GetType();
			PropertyInfo pi = t.GetProperty(property);

			return pi.GetValue(adapter, null);
		}

		/// <summary>
		/// Is the application loaded?
		/// </summary>
		public bool ApplicationPresent
		{
			get {return (bool)GetValue("ApplicationPresent");}
		}

		/// <summary>
		/// Name of the Adapter
		/// </summary>
		public string Name
		{
			get { return (string) GetValue("Name");}
		}

		/// <summary>
		/// DisplayName of the Adapter
		/// </summary>
		public string DisplayName
		{
			get {return (string) GetValue("DisplayName");}
		}

		/// <summary>
		/// Tooltip associated with the Adapter
		/// </summary>
		public string Tooltip
		{
			get {return (string) GetValue("Tooltip");}
		}

		/// <summary>
		/// Icon associated with the Adapter
		/// </summary>
		public Bitmap Icon
		{
			get {return (Bitmap) GetValue("Icon");}
		}

		/// <summary>
		/// Send the CBook ot some location? 
		/// </summary>
		/// <param name="o">The CBook to store</param>
		/// <param name="activationMode">Activationmode from the UI</param>
		/// <param name="pictureFormat">Picture format (if any)</param>
		/// <param name="errorText">OUPUT errortext</param>
		/// <returns></returns>
		public bool Send(Object o, int activationMode, int pictureFormat, ref string errorText) 
		{
			Type t = adapter.GetType();

			// The fourth parameter type is the by-reference string, so only a Send declared with a
			// ref or out string as its last argument matches; otherwise mi is null and Invoke
			// throws.
			MethodInfo mi = t.GetMethod("Send", new Type[] {typeof(Object), typeof(int), typeof(int), Type.GetType("System.String&")});
			// Invoke writes by-reference results back into this array, not into errorText, so the
			// value must be read from args[3] afterwards.
			object[] args = new object[]{o, activationMode, pictureFormat, errorText};
			bool val = (bool)mi.Invoke(adapter, args);

			// handle errortext
			errorText = (string)args[3];

			return val;
		}

		/// <summary>
		/// Shows the Settings dialog for the adapter
		/// </summary>
		public void SettingsDlg() 
		{
			Type t = adapter.GetType();

			MethodInfo mi = t.GetMethod("SettingsDlg");
			mi.Invoke(adapter, null);
		}
		
		/// <summary>
		/// Shows the SendTo dialogs, and returns the result and the user selection in an OUTPUT varable
		/// </summary>
		/// <param name="selection"></param>
		/// <param name="activationMode"></param>
		/// <param name="pictureFormat"></param>
		/// <param name="showDialog"></param>
		/// <returns></returns>
		public DialogResult SendToDlg(ref int selection, ref int activationMode, ref int pictureFormat, bool showDialog) 
		{
			Type t = adapter.GetType();
			// The lookup goes by name alone, so a type with more than one SendToDlg overload makes
			// GetMethod throw an ambiguous match exception.
			MethodInfo mi = t.GetMethod("SendToDlg");

			object[] args = new object[]{selection, activationMode, pictureFormat, showDialog};
			// Any ref values set by the adapter land in args.
			DialogResult val = (DialogResult)mi.Invoke(adapter, args);

			// Read back from args, so the values the adapter set are handed back.
			selection = (int)args[0];
			activationMode = (int)args[1];
			pictureFormat = (int)args[2];

			return val;
		}
	}
	// pagerendering lives here

	public class PageRender
	{
		// Singleton
		static PageRender singleton = null;
		/// <summary>
		/// Not synchronized; two threads calling this first at the same moment may each create an
		/// instance.
		/// </summary>
		public static PageRender Instance()
		{
			if(singleton == null)
				singleton = new PageRender();
			return singleton;
		}
		
		protected PageRender()
		{			
			useForce = false;
			useAntiAlias = false;
			pens = new Hashtable();
			cleanPages = new Hashtable();
			// Added to every pressure value below 255 so light strokes stay visible; 0x32 is 50,
			// so a force of 100 draws with alpha 150, and anything from 205 up is capped at 255.
			forceAdjustment = 0x32;
			boundsOffset = 2;
			selectPenFat = new Pen(Color.FromArgb(50, Color.Red), 3.0F);
			selectPen = new Pen(Color.Red, 1.0F);
			DimmedColor = Color.LightGray;
		}

		public enum DrawStyle
		{
			Normal=0,
			Selected=1,
			Dimmed=2,
		}

		// Force properties
		private bool useForce;
		private bool useAntiAlias;

		Color dimmedColor;

		byte forceAdjustment;

		Hashtable pens;
		Hashtable cleanPages;

		Pen selectPen;
		Pen selectPenFat;

		int boundsOffset;

		System.Drawing.Imaging.ColorPalette unselPal;

		public Color DimmedColor 
		{
			get { return dimmedColor; }
			set 
			{
				dimmedColor = value;

				// The palette is taken from a throwaway one-bit bitmap; even entries become white
				// and odd entries the dimmed color, so with two entries index 0 is white and index
				// 1 is dimmed.
				Bitmap bmp=new Bitmap(1,1,System.Drawing.Imaging.PixelFormat.Format1bppIndexed);
				unselPal = bmp.Palette;
				bmp.Dispose();
				int n = unselPal.Entries.Length;
				for(int i=0; i<n;i++)
				{
					switch(i%2)
					{
						case 0:
							unselPal.Entries[i]= Color.White;
							break;
						case 1:
							unselPal.Entries[i]= dimmedColor;
							break;
					}
				}
			}
		}

		public int BoundsOffset 
		{
			get { return boundsOffset;}
			set { boundsOffset=value;}
		}

		// useForce property
		public bool UseForce 
		{
			get {return useForce;}
			set {useForce = value;}
		}

		// useAnitAlias property
		public bool UseAntiAlias 
		{
			get {return useAntiAlias;}
			set {useAntiAlias = value;}
		}

		/// <summary>
		/// Get A clean Bitmap with the required dimentions
		/// </summary>
		/// <param name="page">EditAPI.CPage</param>
		/// <returns></returns>
		public Bitmap GetCleanBmp(CPage page)
		{
			return GetCleanBmp(page.Size.Width, page.Size.Height,false);
		}

		/// <summary>
		/// Get A clean Bitmap with the required dimentions
		/// </summary>
		/// <param name="page">EditAPI.CPage</param>
		/// <param name="transparent">Should the background be transparent</param>
		/// <returns></returns>
		public Bitmap GetCleanBmp(CPage page,bool transparent)
		{
			return GetCleanBmp(page.Size.Width, page.Size.Height,transparent);
		}

		/// <summary>
		/// Get A clean Bitmap that holds the bounds plus the bounds offset on each side
		/// </summary>
		/// <param name="bounds"></param>
		/// <returns></returns>
		public Bitmap GetCleanBmp(RectangleF bounds)
		{
			// The offset pads each side, so a 100 by 40 bounds with offset 2 gives a 104 by 44
			// bitmap.
			return GetCleanBmp((int)(bounds.Width+(boundsOffset*2)), (int)(bounds.Size.Height+(boundsOffset*2)),false);
		}

		/// <summary>
		/// Get A clean Bitmap with the required dimentions
		/// </summary>
		/// <param name="width"></param>
		/// <param name="height"></param>
		/// <param name="transparent"></param>
		/// <returns></returns>
		public Bitmap GetCleanBmp(int width, int height, bool transparent)
		{
			Bitmap map = new Bitmap(width, height);
			if(transparent == false) 
			{	
				Graphics g = Graphics.FromImage(map);
				g.Clear(Color.White);
				g.Dispose();
			}
			return map;
		}

		/// <summary>
		/// Create a 1bpp thumbnail of a specific size of page. 
		/// </summary>
		/// <param name="page"></param>
		/// <param name="size"></param>
		/// <returns></returns>
		public Bitmap CreateThumbNailBMP(CPage page, Size size)
		{
			// For thumbnails: set Antialias and Force to false.
			bool antiAlias = UseAntiAlias;
			// The caller's settings are restored at the end; an exception in between leaves them
			// switched off.
			UseAntiAlias=false;
			bool useForce = UseForce;
			UseForce=false;

			float xScale = (float)size.Width/(float)page.Size.Width;
			float yScale = (float)size.Height/(float)page.Size.Height;
			
			float scale = Math.Min(xScale,yScale);
			// A scale above 1 means the page is smaller than the target; it is capped at 1, so the
			// drawing never grows.
			if(scale>1) scale = 1;
			Bitmap oldBmp = CreateBMP(page,scale,PageRender.DrawStyle.Normal,false);
			Bitmap newBmp = new Bitmap(size.Width, size.Height);
			Graphics g = Graphics.FromImage(newBmp);
			g.FillRectangle(Brushes.White,0,0,size.Width,size.Height);
			Rectangle rect = new Rectangle(0,0,oldBmp.Width,oldBmp.Height);
			// Centres the page image; for a 120 wide target and an 80 wide image the left margin
			// is 20.
			int xOffset = (size.Width-oldBmp.Width)/2;
			int yOffset = (size.Height-oldBmp.Height)/2;
			Rectangle rectTarget=new Rectangle(xOffset,yOffset,oldBmp.Width,oldBmp.Height);
			g.DrawImage(oldBmp,rectTarget,rect,GraphicsUnit.Pixel);

			// paint "folded paper"
			int folderSize = (int)(oldBmp.Width*0.15f);
			Point[] folderline=new Point[6];
			folderline[0].X=xOffset;
			folderline[0].Y=yOffset;
			folderline[1].X=xOffset+oldBmp.Width-folderSize -1;
			folderline[1].Y=yOffset;
			folderline[2].X=xOffset+oldBmp.Width -1;
			folderline[2].Y=yOffset+folderSize;
			folderline[3].X=xOffset+oldBmp.Width-1;
			folderline[3].Y=yOffset+oldBmp.Height -1;
			folderline[4].X=xOffset;
			folderline[4].Y=yOffset+oldBmp.Height -1;
			folderline[5].X=xOffset;
			folderline[5].Y=yOffset;
			// The six points close the outline back at the top left corner.
			g.DrawLines(Pens.Black, folderline);
			g.Dispose();
			oldBmp.Dispose();

			UseAntiAlias=antiAlias;
			UseForce=useForce;
			return newBmp;
		}

		public Bitmap CreateSelectedBMP(CPage page,RectangleF bounds)
		{
			return CreateBMP(page, 1.0f, PageRender.DrawStyle.Normal, bounds, true);
		}

		/// <summary>
		/// Create a Bitmap of a specific size. 
		/// </summary>
		/// <param name="page"></param>
		/// <returns></returns>
		public Bitmap CreateBMP(CPage page)
		{
			return CreateBMP(page, 1.0f, PageRender.DrawStyle.Dimmed, page.Bounds, false);
		}

		/// <summary>
		/// Create a Bitmap of a page at a scalefacor with given style.
		/// </summary>
		/// <param name="page"></param>
		/// <param name="scale"></param>
		/// <param name="style"></param>
		/// <returns></returns>
		public Bitmap CreateBMP(CPage page, float scale, PageRender.DrawStyle style, bool transparent)
		{
			// The empty bounds make the full page be drawn.
			return CreateBMP(page, scale, style, new RectangleF(0, 0 ,0, 0), transparent);			
		}

		/// <summary>
		/// Create a Bitmap of a page at a scalefacor with given style.
		/// </summary>
		/// <param name="page"></param>
		/// <param name="scale"></param>
		/// <param name="style"></param>
		/// <returns></returns>
		public Bitmap CreateBMP(CPage page, float scale, PageRender.DrawStyle style, RectangleF bounds, bool transparent)
		{
			Graphics g;
			Bitmap map;

			if(bounds.Width > 0) 
			{
				// The offset padding is added before scaling, so at scale 0.5 bounds 100 wide with
				// offset 2 give a 52 pixel wide bitmap.
				map = GetCleanBmp((int)((bounds.Width+boundsOffset*2)*scale), (int)((bounds.Height+boundsOffset*2)*scale), transparent);
				map.SetResolution(72,72);
				g = Graphics.FromImage(map);
				// Moves the top left of bounds to (offset, offset); the scale appended next then
				// applies after this shift.
				g.TranslateTransform(-bounds.X+boundsOffset,-bounds.Y+boundsOffset);
			}
			else 
			{
				map = GetCleanBmp((int)(page.Size.Width*scale), (int)(page.Size.Height*scale), transparent);
				map.SetResolution(72,72);
				g = Graphics.FromImage(map);
			}
			// Append puts the scale after any translation already set, so the bounds shift is in
			// page units, not pixels.
			g.ScaleTransform(scale, scale,MatrixOrder.Append);

			foreach(CStroke stroke in page)
			{
				DrawStroke(g,stroke,style);
			}
			g.Dispose();
			return map;
		}


		/// <summary>
		/// Draw a Stroke.
		/// </summary>
		/// <param name="g"></param>
		/// <param name="stroke"></param>
		public void DrawStroke(Graphics g, CStroke stroke, PageRender.DrawStyle style)
		{
			Pen pen = null;
			if(useAntiAlias)
				g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

			if(useForce)
			{
				// Pressure drawing uses the force of the starting sample for each segment, so
				// Forces needs at least as many entries as Samples minus one; an empty Samples
				// array throws at index 0.
				if(stroke.Samples.Length>1) 
				{
					for(int i = 0; i<stroke.Samples.Length-1; i++) 
					{
						pen = GetPen(style, stroke.Color, stroke.LineWidth,stroke.Forces[i]);
						g.DrawLine(pen,stroke.Samples[i],stroke.Samples[i+1]);
					}
				}
				else 
				{
					pen = GetPen(style, stroke.Color, stroke.LineWidth,stroke.Forces[0]);
					g.DrawLine(pen,stroke.Samples[0], stroke.Samples[0]);
				}
			}
			else 
			{
				pen = GetPen(style, stroke.Color, stroke.LineWidth);
				if(stroke.Samples.Length>1) 
				{
					SolidBrush brush = new SolidBrush(style == PageRender.DrawStyle.Dimmed ? dimmedColor : stroke.Color);
					// The round dots at each sample fill the gaps between segments of a wide pen;
					// the brush is dimmed with the pen.
					int size = stroke.LineWidth-1;
					g.FillEllipse(brush, stroke.Samples[0].X-size/2, stroke.Samples[0].Y-size/2, size, size);
					for(int i = 0; i<stroke.Samples.Length-1; i++) 
					{
						g.DrawLine(pen,stroke.Samples[i],stroke.Samples[i+1]);
						g.FillEllipse(brush, stroke.Samples[i+1].X-size/2, stroke.Samples[i+1].Y-size/2, size, size);
					}
					brush.Dispose();
				}
				else 
				{
					g.DrawLine(pen,stroke.Samples[0], stroke.Samples[0]);
				}
			}
		}

		public void DrawSample(Graphics g, CStroke stroke,int index, PageRender.DrawStyle style)
		{
			byte force = 255; // without force
			// Returns when index names the last sample, since a segment needs the next sample too.
			if(stroke.Samples.Length==0||index>=stroke.Samples.Length-1)
				return;

			if(useAntiAlias)
				g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

			if(useForce)
			{
				force = stroke.Forces[index];
			}
			PointF sampleStart = stroke.Samples[index];
			PointF sampleEnd = stroke.Samples[index+1];
			Pen pen = GetPen(style, stroke.Color, stroke.LineWidth,force);
			g.DrawLine(pen,sampleStart,sampleEnd);
		}

		/// <summary>
		/// Get a pen with a given color
		/// </summary>
		/// <param name="style">Selected or not?</param>
		/// <param name="color">The color</param>
		/// <param name="linewidth">The linewidth</param>
		/// <returns></returns>
		public Pen GetPen(PageRender.DrawStyle style, Color color, int linewidth) 
		{ 
			return GetPen(style, color, linewidth, 255);
		}

		/// <summary>
		/// Get a pen with a given color and force
		/// </summary>
		/// <param name="style"></param>
		/// <param name="color"></param>
		/// <param name="linewidth"></param>
		/// <param name="force"></param>
		/// <returns></returns>
		public Pen GetPen(PageRender.DrawStyle style, Color color, int linewidth, byte force) 
		{	
			//diment
			if(style == PageRender.DrawStyle.Dimmed) 
			{
				color = dimmedColor;
				// Dimmed strokes always draw at full opacity regardless of pressure.
				force = 255;
			}

			//force
			if(useForce && force != 255) 
			{
				// compensate for the fact that force is quite light
				int i= force+forceAdjustment;
				i = Math.Min(i,255);
				force = (byte)i;
			}
			else
				force = 255;
			
			// Pens are cached by color, width and final force and kept for the life of the
			// singleton; callers must not dispose or change a returned pen, since it is shared.
			String id = color.ToArgb().ToString() + "_" + linewidth.ToString() + "_" + force.ToString();
			if(pens.ContainsKey(id)) 
			{
				return (Pen)pens[id];
			}
			else 
			{			
				// The force becomes the alpha of the pen color.
				color = Color.FromArgb(force,color);
				System.Drawing.Pen pen = new Pen(color,linewidth);
				pens.Add(id,pen);
				return pen;
			}
		}
	}
}
