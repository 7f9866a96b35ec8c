using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Anoto.Notification;
using EditAPI;

/// <summary>
/// Does what the pen notification host does: creates the class registered under the ProgId
/// NoteViewer.NoteLink (found by its ProgId attribute in the assemblies beside this program, as
/// there is no COM here) and hands it a book read from a book file.
/// Usage: NoteHost.exe book-file [data|service]
/// </summary>
class NoteHost
{
	[STAThread]
	static void Main(string[] args)
	{
		CBook book = CBook.Deserialize(args[0]);
		object noteLink = CreateByProgId("NoteViewer.NoteLink");

		if (args.Length > 1 && args[1] == "service")
		{
			IServiceApplication service = (IServiceApplication)noteLink;
			Console.WriteLine("Service notification answered: " + service.Notify(service.Service, book));
		}
		else
		{
			IDataReceiver receiver = (IDataReceiver)noteLink;
			receiver.Notify(receiver.Category, book);
			Console.WriteLine("Data notification handed on.");
		}
	}

	static object CreateByProgId(string progId)
	{
		string folder = Path.GetDirectoryName(typeof(NoteHost).Assembly.Location);
		foreach (string file in Directory.GetFiles(folder, "*.dll"))
		{
			foreach (Type type in Assembly.LoadFrom(file).GetTypes())
			{
				ProgIdAttribute attr = (ProgIdAttribute)Attribute.GetCustomAttribute(type, typeof(ProgIdAttribute));
				if (attr != null && attr.Value == progId)
					return Activator.CreateInstance(type);
			}
		}
		throw new TypeLoadException("No class is registered as " + progId);
	}
}
