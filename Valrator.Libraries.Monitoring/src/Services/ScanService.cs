/*
 * Scans the local machine, through the Windows Update Agent COM API, for updates that are neither
 * installed nor hidden, and maps each one to the model's Update type. The scan interval comes from
 * the agent settings once the app state reaches UnitSetup and is only stored here. A zero or null
 * interval makes ScanForWindowsUpdatesAsync return an empty list without scanning. Each update
 * gets a type id derived from its category names and a JSON string of extra fields. LastScan is
 * updated after every scan attempt that runs, including one whose search threw.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using DynamicData.Binding;
using Newtonsoft.Json;
using Valrator.Libraries.Core.Services;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.CoreFramework.Services;
using Valrator.Libraries.Model;
using WUApiLib;

namespace Valrator.Libraries.Monitoring.Services
{
    public class ScanService : FrameworkServiceBase, IScanService
    {
        private readonly IAppStateService _appStateService;
        private readonly ISettingsService _settingsService;
        private readonly Logger _cloudLog;

        /// <summary>
        /// Starts at construction time, so before the first scan it reports when the service was
        /// created.
        /// </summary>
        DateTime _lastScan;
        TimeSpan _scanInterval;

        public ScanService(Logger logger, IAppStateService appStateService, ISettingsService settingsService)
            : base(logger)
        {
            _appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            _settingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
            _cloudLog = Logger.GetLogger("MonitorCloud");

            _lastScan = DateTime.Now;
            _scanInterval = TimeSpan.Zero;

            // Because of the Take(1) gate, interval values count only once the app has reached
            // UnitSetup. From then on, each new WindowsScanInterval replaces the stored value, and
            // null is stored as zero.
            var subscription = _appStateService.WhenValueChanged(ss => ss.AppState, notifyOnInitialValue: true)
                .Where(appState => appState >= AppState.UnitSetup).Take(1)
                .CombineLatest(
                    _settingsService.WhenValueChanged(ls => ls.AgentSettings.WindowsScanInterval),
                 (_, scanInterval) => scanInterval)
                .Subscribe(scanInterval =>
                {
                    _scanInterval = scanInterval ?? TimeSpan.Zero;
                });

            RegisterForDispose(subscription);
        }

        public DateTime LastScan
        {
            get { return _lastScan; }
        }

        public TimeSpan ScanInterval
        {
            get { return _scanInterval; }
        }

        public async Task<IList<Update>> ScanForWindowsUpdatesAsync(CancellationToken cancelToken)
        {
            _logger.Log(LogLevel.Trace, "ScanForWindowsUpdatesAsync");

            // Do not scan, if interval is zero
            if (_scanInterval == TimeSpan.Zero)
            {
                return new List<Update>();
            }

            var sw = Stopwatch.StartNew();
            var updates = new List<Update>();
            // If the token is cancelled before the task starts, the await throws, and the method
            // then returns no list and leaves LastScan unchanged.
            await Task.Run(() =>
            {
                var updateSession = new UpdateSessionClass();
                IUpdateSearcher updateSearcher = updateSession.CreateUpdateSearcher();
                // With Online set to false, the search uses update information already on the
                // machine instead of contacting the update service.
                updateSearcher.Online = false;

                try
                {
                    // Errors from the search or from mapping are logged and not rethrown, so any
                    // updates built before the failure are still returned.
                    var searchResult = updateSearcher.Search("IsInstalled=0 And IsHidden=0");
                    _logger.Log(LogLevel.Debug, "Found " + searchResult.Updates.Count + " updates" + Environment.NewLine);

                    // ReferenceId joins the update id and the revision number with a pipe, so
                    // revision 201 gives "<id>|201". Link joins all the info URLs with commas.
                    foreach (IUpdate update in searchResult.Updates)
                    {
                        updates.Add(new Libraries.Model.Update()
                        {
                            UpdateTypeId = GetUpdateTypeId(update.Categories),
                            ReferenceId = string.Format("{0}|{1}", update.Identity.UpdateID, update.Identity.RevisionNumber),
                            Title = update.Title,
                            Description = update.Description,
                            Link = string.Join(",", update.MoreInfoUrls.Cast<string>().ToList()),
                            Size = (long)update.MaxDownloadSize,
                            CustomData = GetCustomDataForWindowsUpdate(update),
                            ScanTimestamp = DateTime.UtcNow,
                            AvailableTimestamp = update.LastDeploymentChangeTime
                        });
                    }
                }
                catch (Exception ex)
                {
                    _logger.Log(LogLevel.Error, "Unable to scan for available Windows updates: " + ex.Message);
                }
            }, cancelToken);
            sw.Stop();
            
            _logger.Log(LogLevel.Debug, $"Scanned for Windows Updates ({sw.ElapsedMilliseconds:n0}ms).");
            // Set after the task completes, whether or not the search succeeded.
            _lastScan = DateTime.Now;
            return updates;
        }

        long GetUpdateTypeId(ICategoryCollection categories)
        {
            // Defaults to WindowsOther. The critical check runs last, so an update listed under
            // both Security Updates and Critical Updates is typed critical. Category names are
            // compared exactly, including case.
            var updateTypeId = UpdateType.WindowsOther.UpdateTypeId;
            var listCategories = categories.Cast<ICategory>().ToList();
            if (listCategories.Any(x => x.Name == "Security Updates"))
            {
                updateTypeId = UpdateType.WindowsSecurity.UpdateTypeId;
            }
            if (listCategories.Any(x => x.Name == "Critical Updates"))
            {
                updateTypeId = UpdateType.WindowsCritical.UpdateTypeId;
            }
            return updateTypeId;
        }

        string GetCustomDataForWindowsUpdate(IUpdate update)
        {
            // Collection properties become lists so the serializer writes them as JSON arrays, and
            // categories contribute only their names.
            return JsonConvert.SerializeObject(new
            {
                Categories = update.Categories.Cast<ICategory>().ToList().Select(x => x.Name),
                KBArticleIDs = update.KBArticleIDs.Cast<string>().ToList(),
                SecurityBulletinIDs = update.SecurityBulletinIDs.Cast<string>().ToList(),
                SupersededUpdateIDs = update.SupersededUpdateIDs.Cast<string>().ToList(),
                SupportUrl = update.SupportUrl,
                ReleaseNotes = update.ReleaseNotes,
                IsUninstallable = update.IsUninstallable,
                UninstallationNotes = update.UninstallationNotes,
                UninstallationSteps = update.UninstallationSteps.Cast<string>().ToList(),
                Languages = update.Languages.Cast<string>().ToList()
            });
        }
    }
}
