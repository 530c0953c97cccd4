/*
 * Declares an empty class whose only member is a parameterless constructor.
 */
namespace MyCar.Droid
{
	public class Cursor
	{
		public Cursor()
		{
		}
	}
}
