/*
 * Builds a report from a DTO and returns it as raw bytes.
 */
using NorraTo.Application.UseCases.Reports.Commands;

namespace NorraTo.Application.UseCases.Reports
{
	public interface IReportBuilder<TDto>
	{
		byte[] Build( TDto dto );
	}
}
