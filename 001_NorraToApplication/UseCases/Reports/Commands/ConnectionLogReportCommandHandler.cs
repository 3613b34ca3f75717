/*
 * Handles the connection log report request by building the workbook bytes from it and writing
 * them to the requested path, wrapping any failure in a business-logic exception.
 */
using MediatR;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Store;
using NorraTo.Application.UseCases.Reports.ConnectionLog;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace NorraTo.Application.UseCases.Reports.Commands
{
    public class ConnectionLogReportCommandHandler : IRequestHandler<ConnectionLogReportCommand>
    {
        DomainStore _domainStore;

        public ConnectionLogReportCommandHandler(DomainStore domainStore)
        {
            _domainStore = domainStore;
        }

        /// <summary>
        /// Runs synchronously and returns an already completed task once the file is written.
        /// </summary>
        public Task<Unit> Handle(ConnectionLogReportCommand request, CancellationToken cancellationToken)
        {
            try
            {
                var report_bytes = new ConnectionLogReportEPPlusBuilder().Build(request);
                // WriteAllBytes creates the file or overwrites an existing one.
                File.WriteAllBytes(request.FilePath, report_bytes);

                return Task.FromResult(Unit.Value);
            }
            catch (Exception exc)
            {
                // Any error from building or writing, such as a null item list or an unwritable
                // path, is rethrown with the original as the inner exception.
                throw new BusinessLogicException("Ошибка построения отчета по логам соединений", exc);
            }
        }
    }
}
