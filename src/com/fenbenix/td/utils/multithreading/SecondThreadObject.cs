/*
 * Stores a callback given at construction in a protected field for subclasses.
 */
namespace com.fenbenix.td.utils.multithreading
{
	internal class SecondThreadObject<T>
	{
        protected OnThreadDelegate<T> On_Response;

		public SecondThreadObject(OnThreadDelegate<T> callback)
		{
			On_Response = callback;
		}
	}
}
