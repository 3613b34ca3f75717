/*
 * Read-only shapes of connection log entries for reports. The stat variant adds how long the
 * connection was active.
 */
using System;
using NorraTo.Domain.Models;

namespace NorraTo.Application.UseCases.Reports.Commands
{
	public interface IConnectionLogItem
	{
		DateTime LogDate { get; }
		string LogState { get; }
		string OperatorName { get; }

		string AbonentIds { get; }
		string AbonentNames { get; }

		bool Blocked { get; }
		
		string MasterAbonent { get; }
	}
	
	public interface IConnectionLogStatItem : IConnectionLogItem
	{
		TimeSpan ActiveTime { get; }
	}
}
