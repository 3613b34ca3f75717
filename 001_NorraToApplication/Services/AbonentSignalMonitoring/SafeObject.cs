/*
 * Holds one value of type T, and each read and write of it takes a lock on a private object.
 */
namespace NorraTo.Application.Services.AbonentSignalMonitoring
{
	public class SafeObject<T>
	{
		public T Value
		{
			get
			{
				lock (_sync)
				{
					return _value;
				}
			}
			set
			{
				lock (_sync)
				{
					_value = value;
				}
			}
		}

		object _sync = new object();
		T _value;
	}
}
