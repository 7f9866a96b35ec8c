namespace AdapterUtils
{
	/// <summary>
	/// Summary description for MakeCBook.
	/// </summary>
	public class MakeCBook
	{
		public MakeCBook()
		{
		}
	}
}
