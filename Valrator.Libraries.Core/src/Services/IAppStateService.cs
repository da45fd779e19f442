/*
 * Exposes the current app state and a way to replace it.
 */
using Valrator.Libraries.Model;

namespace Valrator.Libraries.Core.Services
{
	public interface IAppStateService : IServiceModelBase
	{
		AppState AppState { get; }

		void SetAppState(AppState appState);
	}
}
