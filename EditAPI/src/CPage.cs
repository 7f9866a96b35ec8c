using System;
using System.IO;
using System.Collections;
using System.Runtime.Serialization.Formatters.Binary;
using System.Drawing;

namespace EditAPI
{
	/**
	 * CPage class represents the book page holding all strokes.
	 */
	[Serializable]
	public partial class CPage : CAttributes, IEnumerable
	{
		private CBook book;
		private ArrayList strokes;
		private string id;
		private System.Drawing.Size size;
		private bool isCopy;
		private RectangleF bounds;
		private bool recalcNeeded;

		/**
		 * Inner class provides enumerator for page's strokes.
		 */
		private class CPageEnumerator:IEnumerator
		{
			private CPage page;
			private int index;

			public CPageEnumerator(CPage page)
			{
				this.page = page;
				this.index = -1;
			}

			public bool MoveNext()
			{
				this.index++;
				if (this.index >= page.Count)
					return false;
				return true;
			}

			public object Current
			{
				get
				{
					return this.page.GetStroke (this.index);
				}
			}

			public void Reset()
			{
				this.index = -1;
			}
		}

		/**
		 * GetEnumerator method - implementation of IEnumerable interface.
		 */
		public IEnumerator GetEnumerator()
		{
			return new CPageEnumerator(this);
		}
	
		/**
		 * Book property.
		 */
		public CBook Book
		{
			get {return this.book;} 
			set {this.book = value;} 
		}
		
		/**
		 * IsCopy property. Determines weather page is a copy ( during merge ).
		 */
		public bool IsCopy 
		{
			get {return this.isCopy;}
			set {this.isCopy = value;}
		}
	
		/**
		 * Count property. Returns number of strokes within the page.
		 */
		public int Count 
		{
			get {return this.strokes.Count;}
		}
	
		/**
		 * Size property.
		 */
		public System.Drawing.Size Size 
		{
			get
			{
				if (this.size.Width == 8193)
					return new System.Drawing.Size(
						(int)(Bounds.Left + Bounds.Width + 10), 
						(int)(Bounds.Top + Bounds.Height + 10));
				else
					return this.size;
			}
			set {this.size = value;}
		}

		/**
		 * Page ID property.
		 */
		public string Id 
		{
			get {return this.id;} 
			set {this.id = value;}
		}

		public int Index
		{
			get 
			{
				return book.GetPageIndex(this);
			}
		}

		/*
		 * Update method explicitly invokes bounds recalculation.
		 */ 
		public void Update()
		{
			this.recalcNeeded = true;
		}
	
		/**
		 * Method that retrieves stroke by index.
		 */
		public CStroke GetStroke(int index)
		{
			if (index < 0 || this.strokes.Count <= index)
				return null;
			return (CStroke)this.strokes[index];
		}

		/**
		 * Clone method serializes/deserializes page to get the copy of it.
		 */
		public CPage Clone ()
		{
			BinaryFormatter bformatter = new BinaryFormatter();
			MemoryStream stream = new MemoryStream();
		
			bformatter.Serialize (stream, this);

			stream.Seek(0, System.IO.SeekOrigin.Begin);
		
			CPage page = (CPage)bformatter.Deserialize(stream);
			page.IsCopy = true;
			page.Id = System.Guid.NewGuid().ToString();
		
			return page;
		}

		/**
		 * AddStroke method adds the stroke into page at proper location.
		 */
		public void AddStroke (CStroke stroke)
		{
			// add to proper place
			bool added = false;

			for(int i=0; i<this.strokes.Count; i++)
			{
				if(stroke == (CStroke)this.strokes[i])	// to prevent double adding
					return;

				if(stroke.Time < ((CStroke)this.strokes[i]).Time)
				{
					this.strokes.Insert(i, stroke);
					added = true;
					break;
				}
			}

			if(!added)
				this.strokes.Add(stroke);

			this.recalcNeeded = true;
		}

		/**
		 * RemoveStroke method removes the stroke from page.
		 */
		public void RemoveStroke (CStroke stroke)
		{
			int index = strokes.IndexOf (stroke);
			// check that stroke exists
			if (index == -1) return;
			strokes.Remove (stroke);
		
			recalcNeeded = true;
		}

		/**
		 * Filter method returns the list of strokes matched the filter.
		 */
		public ArrayList Filter (CStrokeFilter filter)
		{
			// create list for strokes
			ArrayList strokes = new ArrayList();
		
			// go through the strokes
			foreach (CStroke stroke in this)
			{
				if (filter.Test (stroke))
				{
					strokes.Add(stroke);
				
					// if filter is point filter then return after
					// first matching...
					if (filter is CStrokeAtPointFilter)
						break;
				}
			}
			return strokes;
		}
	
		/**
		 * Method that retrieves stroke order index.
		 */
		public int StrokeIndex (CStroke stroke)
		{
			return strokes.IndexOf(stroke);
		}

		/**
		 * RotatePos property.
		 */
		public int RotatePos
		{
			get
			{
				string attr = GetAttribute ("rotate_pos");
				int	pos;
				if (attr == null)
					pos = 0;
				else 
					pos = int.Parse(attr);
				return pos;
			}
			set
			{
				AddAttribute ("rotate_pos", value.ToString());
			}
		}

		/**
		 * GetStrokes method returns all strokes within page as array.
		 * No check for existed strokes, assuming the method is called after loading such.
		 */
		public ArrayList GetStrokes ()
		{
			return this.strokes;
		}

		/**
		 * SetSize sets size of page.
		 */
		public void SetSize (Size newSize) 
		{
			size = newSize;
		}
	}
}
