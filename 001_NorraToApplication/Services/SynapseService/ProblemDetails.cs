namespace NorraTo.Application.Services.SynapseService
{
	/// <summary>
	/// Error description carried by SynapseCallErrorException. Status may be null. When Detail is
	/// null or empty, only Title is shown.
	/// </summary>
	public class ProblemDetails
	{
		/// <summary>
		/// Краткое описание ошибки
		/// </summary>
		public string Title { get;  private set; }
		/// <summary>
		/// HTTP-код ошибки
		/// </summary>
		public int? Status { get;  private set; }
		/// <summary>
		/// Детальная информация об ошибке
		/// </summary>
		public string Detail { get;  private set; }

		public ProblemDetails(string title, int? status = null, string details = null)
		{
			Title = title;
			Status = status;
			Detail = details;
		}
	}
}
