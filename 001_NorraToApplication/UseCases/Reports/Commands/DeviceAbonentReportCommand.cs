/*
 * Command carrying one file path and returning no value.
 */
using MediatR;

namespace NorraTo.Application.UseCases.Reports.Commands
{
    public class DeviceAbonentReportCommand : IRequest
    {
        public string FilePath { get; set; }
    }
}
