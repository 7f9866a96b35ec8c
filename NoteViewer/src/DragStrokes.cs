using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Diagnostics;

namespace NoteViewer
{
    /// <summary>
    /// Data carried while dragging selected strokes of a page.
    /// </summary>
	[Serializable]
	public class DragStrokes 
	{
		EditAPI.CPage  page;
		byte[]         selectedBmpArr;
		SizeF          dragOffset;
		public object  sender;
		
		/// <summary>
		/// Constructor
		/// </summary>
		public DragStrokes(EditAPI.CPage page, Bitmap selectedBmp, SizeF dragOffset, object sender) 
		{
			this.page	= page;
			// The image is kept only as PNG bytes so the object stays serializable; a null bitmap
			// becomes an empty array.
			this.selectedBmpArr		= SerializeBmp(selectedBmp);
			this.dragOffset = dragOffset;
			this.sender		= sender;
		}
		
		/// <summary>
		/// Get the Page
		/// </summary>
		public EditAPI.CPage Page
		{
			get
			{
				return this.page;
			}
		}
        
		/// <summary>
		/// Get the selected Bitmap
		/// </summary>
		public Bitmap SelectedBitmap
		{
			get
			{
				// A new Bitmap is decoded on every read, so each call returns a separate instance;
				// an empty array yields null.
				return DeserializeBmp( this.selectedBmpArr );
			}
		}
        
		/// <summary>
		/// Get the dragOffset
		/// </summary>
		public SizeF DragOffset
		{
			get
			{
				return this.dragOffset;
			}
		}
		
		/// <summary>
		/// Get the sender
		/// </summary>
		public object Sender
		{
			get
			{
				return this.sender;
			}
		}
		
		//
		// Helper Methods
		//
		private byte[] SerializeBmp(Bitmap bmp)
		{
			Trace.WriteLine("-->DragStrokes.SerializeBmp");

			// Serialize the BMP
			MemoryStream    stream    = new MemoryStream();
			// With no bitmap nothing is written, leaving the stream empty so DeserializeBmp later
			// returns null.
			if (bmp != null)
			{
				bmp.Save(stream, ImageFormat.Png);
			}
			
			// Get temp bytearray back
			byte[] arr = new byte[stream.Length];
			// Saving leaves the position at the end; rewinding is needed or Read would copy
			// nothing.
			stream.Seek(0, SeekOrigin.Begin);
			int numberOfBytes = stream.Read(arr, 0, (int)stream.Length);
			
			Trace.WriteLine("<--DragStrokes.SerializeBmp");
			return arr;
		}
		
		/// <summary>
		/// Deserializes an Bitmap
		/// </summary>
		/// <param name="arr">the serialized version of the bmp</param>
		/// <returns>the Bitmap</returns>
		private Bitmap DeserializeBmp(byte[] arr)
		{
			Trace.WriteLine("-->DragStrokes.DeserializeBmp");
			
			// Deserialize the BMP
			Bitmap          bmp       = null;
			MemoryStream    stream    = new MemoryStream(arr);
			stream.Seek(0, SeekOrigin.Begin);
			if (stream.Length > 0)
			{
				// GDI+ requires the source stream to stay open for the bitmap's lifetime, so the
				// stream is not disposed here.
				bmp = new Bitmap(stream);
			}
			
			Trace.WriteLine("<--DragStrokes.DeserializeBmp");
			return bmp;
		}
	}
}
