using System;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Diagnostics;

namespace AdapterUtils
{
	/// <summary>
	/// The AdapterManager handles all loading and selection of Adapters
	/// </summary>
	public class AdapterMgr
	{

		/// <summary>
		/// Holds a collection of all the present data providers
		/// </summary>
		ArrayList adapters = null;
		
		/// <summary>
		/// Constructor
		/// </summary>
		public AdapterMgr()
		{
			adapters = new ArrayList();
		}

		/// <summary>
		/// Constructor:
		/// Loads all AdapterDlls in a specific directory
		/// </summary>
		/// <param name="path"></param>
		public AdapterMgr(string path)
		{				

			// get all dll's in specified directory
			string[] dlls = Directory.GetFiles(path,"*.dll");
			adapters = new ArrayList();		

			// Add the dll's
			foreach(string dll in dlls)
			{
				AddAdapter(dll);
			}
		}

		/// <summary>
		/// Returns the List of all Adapters
		/// </summary>
		public ArrayList Adapters 
		{
			get { return adapters;}
		}

		/// <summary>
		/// Removes an Adapter from the manager
		/// </summary>
		/// <param name="adapter">The Adapter to be removed</param>
		public void RemoveAdapter(Adapter adapter)
		{
			adapters.Remove(adapter);			
		}

		/// <summary>
		/// Adds an Adapter to the manager
		/// </summary>
		/// <param name="file">The filename</param>
		public void AddAdapter(string file)
		{						
			Trace.WriteLine("-->AdapterUtils.AddAdapter");
			Trace.WriteLine("   filename: " + file);
			try {
				// Load filename
				Assembly ass = Assembly.LoadFrom(file);

				// Interrogate manifest
				Type[] types = ass.GetTypes();

				foreach(Type t in types)
				{
					// Check if AdapterBase
					if(t.GetProperty("ApplicationPresent") != null
						&& t.GetProperty("Name") != null
						&& t.GetProperty("DisplayName") != null
						&& t.GetProperty("Icon") != null
						&& t.GetMethod("SendToDlg") != null) 
					{
						// instantiate
						object o = Instantiate(t);
						if(o != null) 
						{
							Trace.WriteLine("   Added adapter: " + t.GetProperty("Name").GetValue(o,null));
							Adapter adapter = new Adapter(o);
							// Types whose ApplicationPresent is false are dropped, so Adapters
							// holds only usable ones.
							if(adapter.ApplicationPresent) 
							{
								adapters.Add(adapter);
							}
							else 
							{
								Trace.WriteLine("   Adapter but no application present");
							}
						}
						else 
						{
							Trace.WriteLine("   No adapter");
						}
					}
				}
			}
			catch(Exception e) 
			{
				Trace.WriteLine("   Exception: " + e.ToString());
			}
			Trace.WriteLine("<--AdapterUtils.AddAdapter");
		}

		/// <summary>
		/// Instantiates the Adapter
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public object Instantiate(Type type) 
		{
			try 
			{
				// Needs a public parameterless constructor; a failure returns null and the type is
				// skipped.
				return Activator.CreateInstance(type,new object[0],null);
			}
			catch(Exception) 
			{
				return null;
			}
		}

	}	

}
