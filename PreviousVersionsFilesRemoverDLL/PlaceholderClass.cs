/*
 * Holds an empty public class with only a parameterless constructor.
 */
namespace PreviousVersionsFilesRemoverDLL
{
	public class PlaceholderClass
	{
		public PlaceholderClass()
		{
		}
	}
}
