using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
	/// <summary>
	/// Параметры входа
	/// </summary>
	public class LoginParams
	{
		/// <summary>
		/// Параметры входа
		/// </summary>
		public LoginParams() { }
        /// <summary>
        /// Параметры входа
        /// </summary>
        /// <param name="login"> Имя пользователя</param>
        /// <param name="password"> Пароль</param>
        /// <param name="workstationId"> Ид рабочей станции</param>
		public LoginParams(string login = null, string password = null, string workstationId = null)
		{
			// All three values are stored as given, with no trimming or empty check. Password is
			// held as a plain string and serialized under the name Password.
			Login = login;
            Password = password;
            WorkstationId = workstationId;
        }
		/// <summary>
		/// Имя пользователя
		/// </summary>
		[JsonProperty(PropertyName = "Login")]
		public string Login { get; set; }
		/// <summary>
		/// Пароль
		/// </summary>
		[JsonProperty(PropertyName = "Password")]
		public string Password { get; set; }
		/// <summary>
		/// Ид рабочей станции
		/// </summary>
		[JsonProperty(PropertyName = "WorkstationId")]
		public string WorkstationId { get; set; }
	}
}
