using System;

namespace NorraTo.Application.Exceptions
{
	/// <summary>
	/// Ошибка выполнения бизнес-операции; сообщение показывается пользователю
	/// </summary>
	public class BusinessLogicException : Exception
	{
		/// <summary>
		/// The message is shown to the user, so it should stay readable without technical detail.
		/// </summary>
		public BusinessLogicException( string message ) : base( message )
		{
		}

		public BusinessLogicException( string message, Exception inner ) : base( message, inner )
		{
		}
	}
}
