using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
	/// <summary>
	/// Параметры изменения группы
	/// </summary>
	public class GroupChangeNotify : Notify
	{
		/// <summary>
		/// Параметры изменения группы
		/// </summary>
		public GroupChangeNotify() : base() { }
        /// <summary>
        /// Параметры изменения группы
        /// </summary>
        /// <param name="type"> Тип сообщения</param>
        /// <param name="info"> Группа</param>
		public GroupChangeNotify(string type = null, Group info = null)
			 : base(type)
		{
			// Carries the whole Group, the same shape as GroupCreateNotify. Only the class
			// distinguishes a change from a creation.
			Info = info;
        }
		/// <summary>
		/// Группа
		/// </summary>
		[JsonProperty(PropertyName = "Info")]
		public Group Info { get; set; }
	}
}
