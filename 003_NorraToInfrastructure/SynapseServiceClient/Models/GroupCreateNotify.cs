using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
	/// <summary>
	/// Параметры создания групп
	/// </summary>
	public class GroupCreateNotify : Notify
	{
		/// <summary>
		/// Параметры создания групп
		/// </summary>
		public GroupCreateNotify() : base() { }
        /// <summary>
        /// Параметры создания групп
        /// </summary>
        /// <param name="type"> Тип сообщения</param>
        /// <param name="info"> Создаваемая группа</param>
		public GroupCreateNotify(string type = null, Group info = null)
			 : base(type)
		{
			// The Group is stored by reference, so edits to it after construction show in this
			// notify's Info.
			Info = info;
        }
		/// <summary>
		/// Создаваемая группа
		/// </summary>
		[JsonProperty(PropertyName = "Info")]
		public Group Info { get; set; }
	}
}
