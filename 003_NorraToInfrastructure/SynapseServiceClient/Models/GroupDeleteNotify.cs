using Newtonsoft.Json;

namespace NorraTo.Infrastructure.SynapseServiceClient.Models
{
	/// <summary>
	/// Параметры удаления группы
	/// </summary>
	public class GroupDeleteNotify : Notify
	{
		/// <summary>
		/// Параметры удаления группы
		/// </summary>
		public GroupDeleteNotify() : base() { }
        /// <summary>
        /// Параметры удаления группы
        /// </summary>
        /// <param name="type"> Тип сообщения</param>
        /// <param name="groupId"> Ид группы</param>
		public GroupDeleteNotify(string type = null, string groupId = null)
			 : base(type)
		{
			// Only the group Id travels with a delete. The name and colour must be looked up by
			// that Id if needed.
			GroupId = groupId;
        }
		/// <summary>
		/// Ид группы
		/// </summary>
		[JsonProperty(PropertyName = "GroupId")]
		public string GroupId { get; set; }
	}
}
