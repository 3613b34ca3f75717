/*
 * Holds a session id, settable through the constructor or the property.
 */
namespace NorraTo.Domain.Models
{
	public class ActiveUserParams
	{
		public ActiveUserParams() { }

		public ActiveUserParams(string session_id)
		{
			this.SessionId = session_id;
		}

		public string SessionId { get; set; }
	}
}
