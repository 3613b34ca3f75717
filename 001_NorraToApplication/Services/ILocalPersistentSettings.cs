/*
 * Contract for saving operator board settings locally and reading back the configured board id.
 */
using NorraTo.Domain.Models;

namespace NorraTo.Application.Services
{
	public interface ILocalPersistentSettings
	{
		void SaveOperatorBoardSettings( OperatorBoard operatorBoard );
		string GetConfiguredOperatorBoardId();
	}
}
