/*
 * Keeps the base class's Options up to date for the sink web API client. Nothing is built until
 * the app state first reaches ApiUnitRegistered or later. After that, each change of the sink API
 * URI or the monitoring proxy rebuilds the options, including when the whole AgentSettings or
 * MonitoringSettings object is swapped. The options carry the unit key, plus the service tag on
 * Dell units or the model name on others.
 */
using DynamicData.Binding;
using Newtonsoft.Json;
using Ninject;
using Valrator.Libraries.Core;
using Valrator.Libraries.Core.Services;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Model;
using Valrator.Libraries.WebApi;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Valrator.Libraries.Monitoring.Services
{
    public class SinkApiClientService : ApiClientServiceBase, ISinkApiClientService
    {
        /// <summary>
        /// Take(1) means later app-state changes, even a drop below ApiUnitRegistered, neither stop
        /// nor repeat the updates. DistinctUntilChanged compares the anonymous uri and proxy pairs
        /// by value, so a repeated identical pair does not rebuild the options.
        /// </summary>
        public SinkApiClientService(IKernel kernel, Logger logger, IAppStateService appStateService, 
                                    ISettingsService settingsService, IUnitKeyService unitKeyService) : base(kernel, logger, appStateService, settingsService)
        {
            // build the WebApiClientOptions from IAppStateService and SettingsService
            var webApiClientConfigChanges =
                _appStateService.WhenValueChanged(ss => ss.AppState)
                                .Where(appState => appState >= AppState.ApiUnitRegistered)
                                .Take(1)
                                .CombineLatest(
                                    _settingsService.WhenValueChanged(ss => ss.AgentSettings).Select(settings => settings.WhenValueChanged(s => s.SinkApiUri)).Switch(),
                                    _settingsService.WhenValueChanged(ss => ss.MonitoringSettings).Select(settings => settings.WhenValueChanged(s => s.Proxy)).Switch(),
                                    (_, uri, proxy) => new { uri, proxy })
                                .DistinctUntilChanged()
                                .Select(uriproxy => BuildWebApiClientOptions(uriproxy.uri, uriproxy.proxy, unitKeyService.UnitKey, unitKeyService.UnitType == Model.UnitType.Dell ? unitKeyService.DellServiceTag : unitKeyService.ModelName))
                                .Subscribe(options => Options = options);

            RegisterForDispose(webApiClientConfigChanges);
        }
    }
}
