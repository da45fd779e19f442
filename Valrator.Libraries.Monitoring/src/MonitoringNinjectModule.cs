/*
 * Registers the interface-to-implementation bindings for the monitoring services with the Ninject
 * kernel when the module loads. Every binding except the certificate service uses singleton scope,
 * so all consumers share one instance per kernel, along with any state that instance holds.
 */
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.Monitoring.Services;
using Valrator.Libraries.Snmp;

namespace Valrator.Libraries.Monitoring
{
	public class MonitoringNinjectModule : NinjectModuleBase
	{
		public override void Load()
		{
			// Each interface is bound once here, so resolving it yields exactly this
			// implementation.
			Bind<IUnitKeyService>().To<UnitKeyService>().InSingletonScope();
			Bind<ISettingsService>().To<SettingsService>().InSingletonScope();
			Bind<ISinkApiClientService>().To<SinkApiClientService>().InSingletonScope();
			Bind<ICloudApiClientService>().To<CloudApiClientService>().InSingletonScope();
			Bind<IMonitoringService>().To<MonitoringService>().InSingletonScope();
			Bind<IPingService>().To<PingService>().InSingletonScope();
			Bind<IUnitDataService>().To<UnitDataService>().InSingletonScope();
			Bind<IDeviceService>().To<DeviceService>().InSingletonScope();
			Bind<IAlertService>().To<AlertService>().InSingletonScope();
			Bind<IAccountService>().To<AccountService>().InSingletonScope();
			Bind<IEndpointDefenderService>().To<EndpointDefenderService>().InSingletonScope();
			Bind<ILldpDiscoveryService>().To<LldpDiscoveryService>().InSingletonScope();
			Bind<ISnmpDeviceService>().To<SnmpDeviceService>().InSingletonScope();
			Bind<ISnmpQueryService>().To<SnmpQueryService>().InSingletonScope();
			Bind<IManageTaskService>().To<ManageTaskService>().InSingletonScope();
			Bind<ILicenseService>().To<LicenseService>().InSingletonScope();
			Bind<ISMBusService>().To<SMBusService>().InSingletonScope();
			Bind<IAuditLogService>().To<AuditLogService>().InSingletonScope();
			Bind<ISsdpDiscoveryService>().To<SsdpDiscoveryService>().InSingletonScope();
			Bind<IMediaWatcherService>().To<MediaWatcherService>().InSingletonScope();
            Bind<IScanService>().To<ScanService>().InSingletonScope();
            Bind<IOidReferenceService>().To<OidReferenceService>().InSingletonScope();

            // With no scope call, this binding gets Ninject's default transient scope, which
            // creates a new CertificateService on each resolution. The Services prefix picks that
            // namespace's ICertificateService over any other interface visible by the same name.
            Bind<Services.ICertificateService>().To<CertificateService>();
            Bind<IOuiLookupService>().To<OuiLookupService>().InSingletonScope();
        }
	}
}
