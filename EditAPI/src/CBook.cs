using System;
using System.IO;
using System.Collections;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace EditAPI
{
	/**
	 * Binder that restricts book deserialization to the types a book is made of.
	 */
	internal sealed class CBookBinder : SerializationBinder
	{
		public override Type BindToType(string assemblyName, string typeName)
		{
			Type type = Type.GetType(typeName + ", " + assemblyName, ResolveAssembly, null, true);

			if (!IsAllowed(type))
				throw new SerializationException("Type is not allowed in a book: " + typeName);

			return type;
		}

		private static Assembly ResolveAssembly(AssemblyName name)
		{
			Assembly[] known = new Assembly[] {
				typeof(CBook).Assembly, typeof(System.Drawing.Size).Assembly, typeof(object).Assembly };
			foreach (Assembly asm in known)
			{
				if (asm.GetName().Name == name.Name)
					return asm;
			}
			throw new SerializationException("Assembly is not allowed in a book: " + name.FullName);
		}

		private static bool IsAllowed(Type type)
		{
			if (type.HasElementType)
				return IsAllowed(type.GetElementType());

			if (type.IsGenericType && !type.IsGenericTypeDefinition)
			{
				foreach (Type arg in type.GetGenericArguments())
				{
					if (!IsAllowed(arg))
						return false;
				}
				return IsAllowed(type.GetGenericTypeDefinition());
			}

			if (typeof(Delegate).IsAssignableFrom(type))
				return false;

			Assembly asm = type.Assembly;
			if (asm == typeof(CBook).Assembly || asm == typeof(System.Drawing.Size).Assembly)
				return true;
			if (asm != typeof(object).Assembly)
				return false;

			string ns = type.Namespace ?? "";
			string fullName = type.FullName ?? type.Name;
			return (ns == "System" || ns == "System.Collections" || ns.StartsWith("System.Collections."))
				&& fullName.IndexOf("Delegate") == -1;
		}
	}

	/**
	 * CBook class represents the book document holding all pages' information.
	 */
	[Serializable]
	public class CBook : CAttributes, IEnumerable
	{
		private ArrayList pages;

		/***
		 * Inner class provides pages enumerator. Pages enumerator allows to 
		 * retrieve in foreach loop all pages within the book.
		 */
		private class CBookEnumerator:IEnumerator
		{
			private int			index;
			private CBook	book = null;
	
			/**
			 * Constructor of the enumerator.
			 */
			public CBookEnumerator(CBook book)
			{
				this.book = book;
				this.index = -1;
			}

			/**
			 * Method that retrieves next element in the collection.
			 */
			public bool MoveNext()
			{
				this.index++;
				if (this.index >= this.book.Count)
					return false;
				return true;
			}

			/**
			 * Current property.
			 */
			public object Current
			{
				get
				{
					return this.book.GetPage(this.index)	;
				}
			}

			/**
			 * Reset method sets zero index.
			 */
			public void Reset()
			{
				this.index = -1;
			}
		}

		/**
		 * Class Constructor.
		 */
		public CBook ()
		{
			pages = new ArrayList();
		}
	
		/**
		 * Method the enumerator for the book.
		 */
		public IEnumerator GetEnumerator()
		{
			return new CBookEnumerator(this);
		}

		/**
		 * Method that makes a copy of the book.
		 */
		public CBook Clone()
		{
			BinaryFormatter bformatter = new BinaryFormatter ();
			MemoryStream stream = new MemoryStream();
		
			bformatter.Serialize (stream, this);

			stream.Seek(0, System.IO.SeekOrigin.Begin);
		
			CBook clonedBook = (CBook)bformatter.Deserialize(stream);

			return clonedBook;
		}

		/**
		 * Method that deserializes the book from file.
		 */
		static public CBook Deserialize (string fileName)
		{
			CBook book = new CBook();

			Stream stream = null;
		
			try
			{
				stream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);

				BinaryFormatter bformatter = new BinaryFormatter();
				bformatter.Binder = new CBookBinder();
				book = (CBook)bformatter.Deserialize(stream);
			}
			catch (Exception e)
			{
				throw e;
			}
			finally
			{
				if (stream!=null) stream.Close();
				stream = null;
			}		
			return book;
		}

		/**
		 * Method that serializes the book to file.
		 */
		public void Serialize (string fileName)
		{
			Stream stream = File.Open (fileName, FileMode.Create);
			try
			{
				BinaryFormatter bformatter = new BinaryFormatter();
		
				bformatter.Serialize(stream, this);
			}
			finally
			{
				stream.Close();
				stream = null;
			}
		}

		/**
		 * Method that moved the page to a new position within book.
		 */
		public int MovePage (CPage page, int toIndex)
		{
			// get the current index of the page to move
			int fromIndex = GetPageIndex (page);
		
			// check that page exists 
			if (fromIndex == -1) return -1;
		
			// remove page from original position
			RemovePage(page);
		
			// add page to the new position
			if (toIndex > fromIndex)
				pages.Insert (toIndex-1, page);
			else
				pages.Insert (toIndex, page);
			
			return pages.IndexOf(page);
		}
	
		/**
		 * Pages count property.
		 */
		public int Count
		{
			get {return pages.Count;}
		}

		/**
		 * Method that get the page ordering index for the specified page within the book.
		 */
		public int GetPageIndex (CPage page)
		{
			return pages.IndexOf (page);
		}

		/**
		 * Method that check the page existence in book by ID.
		 */
		private int GetPageIndex (string id)
		{
			for (int i=0; i<pages.Count; i++)
			{
				CPage page = (CPage)pages[i];
				if (page.Id == id)
					return i;
			}
			return -1;
		}

		/**
		 * Method that extracts page number from the page ID.
		 */
		private int ExtractPageNumber(string pageAddress)
		{
			string pageNumberStr;
		
			int dotPos = pageAddress.LastIndexOf('.');
			if (dotPos == -1)
			{
				return int.MaxValue;
			}
			pageNumberStr = pageAddress.Substring(dotPos + 1);
		
			return int.Parse(pageNumberStr);
		}

		/**
		 * Method that adds the page to the book.
		 */
		public int AddPage (CPage page)
		{
		
			// check if page with the same ID exists in the book
			int curInd = GetPageIndex(page.Id);
			if (curInd == -1)
			{
				// set the book as it owner for the page
				page.Book = this;
			
				// check if page is not copy (created for the merge purposes)
			
				if (!page.IsCopy)
				{
					// extract the page number
					int pageNumber = ExtractPageNumber(page.Id);
								
					// insert page to proper position according to the number
					curInd = 0;
					for (; curInd < pages.Count; curInd++)
					{
						CPage p = (CPage)pages[curInd];
						if (!p.IsCopy && pageNumber < ExtractPageNumber(p.Id))
						{
							pages.Insert(curInd, page);
							return curInd;
						}
					}
				}
			
				// page is copy, or not exists, insert it in the end of list
				pages.Add (page);
				return pages.Count-1;
			}
	
			/**
			 * Merge source strokes to the page that already exists in book.
			 */
			// find page, merge strokes and return -1 (indicating no page was added)
			// get destination page
			CPage pageRef = (CPage)pages[curInd];
		
			// merge strokes
			foreach (CStroke stroke in page)
			{
				pageRef.AddStroke(stroke.Clone());
			}	
		
			return -1;
		}
	
		public int AddServicePage (CPage page)
		{
			// set the book as it owner for the page
			page.Book = this;
		
			// check if page is not copy (created for the merge purposes)
			if (!page.IsCopy)
			{
				// extract the page number
				int pageNumber = ExtractPageNumber(page.Id);
							
				// insert page to proper position according to the number
				int curInd = 0;
				for (; curInd < pages.Count; curInd++)
				{
					CPage p = (CPage)pages[curInd];
					if (!p.IsCopy && pageNumber < ExtractPageNumber(p.Id))
					{
						pages.Insert(curInd, page);
						return curInd;
					}
				}
			}
		
			// page is copy, or not exists, insert it in the end of list
			pages.Add (page);			
			return pages.Count-1;
		}

		/**
		 * Method that adds the page to the book at the specified position.
		 */
		public void AddPageAt (CPage page, int index)
		{
			// get book's page by the ID
			CPage pg = GetPage (page.Id);
			// if page exists generate new one and set it in the page
			if (pg != null)
				page.Id = System.Guid.NewGuid().ToString();
		
			page.Book = this;

			if (index > pages.Count)
				index = pages.Count;
		
			pages.Insert (index, page);
		}
	
		/**
		 * Method that get the page by its index in book.
		 */
		public CPage GetPage (int index)
		{
			if (index >= 0 && index < pages.Count)
			{ return (CPage) pages [index];}
			return null;
		}
	
		/**
		 * Method that get the page by its Id.
		 */		
		public CPage GetPage (string id)
		{
			// go through the collection of pages
			for (int i=0; i<pages.Count; i++)
			{
				// get page
				CPage p = (CPage)pages[i];
				// get its Id and check if Ids are equal
				// there shouldn't be in the book 2 pages with
				// the same Id
				if (p.Id == id)
					return p;
			}
			return null;
		}

		/**
		 * Method that removes page by its index in the book.
		 */
		public void  RemovePage (int index)
		{
			CPage page = GetPage (index);
			if (page != null)
				pages.RemoveAt (index);
		}
	
		/***
		 * Method that removes the page from book.
		 */
		public void RemovePage (CPage page)
		{
			pages.Remove (page);
		}
	
		/**
		 * Method that merges strokes from the source to the destination book.
		 */
		public void MergeBook(CBook mergeBook)
		{
			// go through the source book
			foreach (CPage page in mergeBook)
			{
				// get the destination page by the ID
				CPage newPage = GetPage(page.Id);

				/**
				 * if page doesn't exist in destination book add it to destination,
				 * otherwise merge (add all strokes) the strokes from source page
				 * to destination page.
				 */ 
				if (newPage == null)
				{
					AddPage(page);
					continue;
				}
			
				int upsidedown = newPage.RotatePos;
			
				// copy strokes, so that rotating them leaves the source book as it is
				foreach (CStroke pageStroke in page)
				{
					CStroke stroke = pageStroke.Clone();
					// first need to rotate all strokes to destination page orientation
					if (upsidedown > 0)
					{
						if (upsidedown == 3)
						{
							stroke.RotateToPageOrientation(true, page.Size);			
						}
						else if (upsidedown == 1)
						{
							stroke.RotateToPageOrientation(false, page.Size);			
						}
						else if (upsidedown == 2)
						{
							stroke.RotateToPageUpsideDown(page.Size);			
						}
					}
				
					newPage.AddStroke(stroke);
				}
			
				// merge subject attribution
				if (string.IsNullOrEmpty(newPage.GetAttribute("subject")))
					newPage.AddAttribute("subject", mergeBook.GetAttribute("subject"));
			}
		}
	}
}
