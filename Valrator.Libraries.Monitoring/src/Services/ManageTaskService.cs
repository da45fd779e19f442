using DynamicData.Binding;
using Newtonsoft.Json;
using NLog.Targets;
using Valrator.Libraries.Core.Services;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.CoreFramework.Services;
using Valrator.Libraries.Model;
using Valrator.Libraries.Monitoring.Manage;
using Valrator.Libraries.Powershell;
using Valrator.Libraries.WebApi.CloudApi;
using Valrator.Libraries.WebApi.SinkApi;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Valrator.Libraries.Monitoring.Services
{
    /// <summary>
    /// Runs the remote management tasks the sink API schedules for this unit. Once the unit is set
    /// up, and while MonitoringSettings.ManageEnabled is set, it asks for the next task every
    /// minute, reports it started, runs it and reports it complete with its output.
    /// </summary>
    public class ManageTaskService : FrameworkServiceBase, IManageTaskService
    {
        public static readonly TimeSpan TaskInterval = TimeSpan.FromMinutes(1);

        private readonly IAppStateService _appStateService;
        private readonly IUnitKeyService _unitKeyService;
        private readonly ISettingsService _settingsService;
        private readonly ISinkApiClientService _sinkApiClientService;

        public ManageTaskService(Logger logger, IAppStateService appStateService, IUnitKeyService unitKeyService, ISettingsService settingsService, ISinkApiClientService sinkApiClientService)
            : base(logger)
        {
            _appStateService = appStateService ?? throw new ArgumentNullException(nameof(appStateService));
            _unitKeyService = unitKeyService ?? throw new ArgumentNullException(nameof(unitKeyService));
            _settingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
            _sinkApiClientService = sinkApiClientService ?? throw new ArgumentNullException(nameof(sinkApiClientService));

            var processTasks = _appStateService.WhenValueChanged(ss => ss.AppState, true)
                .Where(appState => appState >= AppState.UnitSetup)
                .Take(1)
                .CombineLatest(
                    _settingsService.WhenValueChanged(ss => ss.MonitoringSettings)
                        .Select(settings => settings.WhenValueChanged(s => s.ManageEnabled, true)).Switch(),
                    (_, manageEnabled) => manageEnabled)
                .DistinctUntilChanged()
                .ObserveOn(Scheduler.Default)
                .Log(_logger, LogLevel.Debug, "Managed tasks enabled: {manageEnabled}.")
                .Select(manageEnabled => manageEnabled ? Observable.Interval(TaskInterval).StartWith(0L) : Observable.Never<long>())
                .Switch()
                .Select(_ => Observable.FromAsync(ct => ProcessTasksAsync(ct)))
                .Concat()
                .Subscribe();

            RegisterForDispose(processTasks);
        }

        /// <summary>
        /// Handles the next task of this unit, if there is one. Errors are logged, never thrown,
        /// so the polling goes on.
        /// </summary>
        public async Task ProcessTasksAsync(CancellationToken cancelToken = default)
        {
            try
            {
                var taskInstance = await GetNextTaskAsync(cancelToken).ConfigureAwait(false);
                if (taskInstance == null || await HandleRunningTaskAsync(taskInstance, cancelToken).ConfigureAwait(false))
                {
                    return;
                }

                if (!await StartTaskAsync(taskInstance, cancelToken).ConfigureAwait(false))
                {
                    _logger.Log(LogLevel.Warning, $"The SinkApi did not accept the start of task {taskInstance}.");
                    return;
                }

                var context = await ExecuteTaskAsync(taskInstance, cancelToken).ConfigureAwait(false);
                await UpdateTaskAsync(taskInstance, context, cancelToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to process managed tasks: " + ex.Message);
            }
        }

        /// <summary>
        /// A task still marked executing was cut short (the agent stopped while it ran); it is
        /// reported failed and not run again.
        /// </summary>
        public async Task<bool> HandleRunningTaskAsync(ManageTaskInstanceDto taskInstance, CancellationToken cancelToken = default)
        {
            if (taskInstance.Status != ManageTaskStatus.Executing)
            {
                return false;
            }

            _logger.Log(LogLevel.Warning, $"Task was interrupted: {taskInstance}");
            taskInstance.Status = ManageTaskStatus.Failed;
            taskInstance.Output = "The task was interrupted before it completed.";
            taskInstance.CompleteTimestamp = DateTime.UtcNow;
            await CompleteTaskAsync(taskInstance, cancelToken).ConfigureAwait(false);
            return true;
        }

        public async Task<TaskExecutionContext> ExecuteTaskAsync(ManageTaskInstanceDto taskInstance, CancellationToken cancelToken = default)
        {
            _logger.Log(LogLevel.Info, $"Running task: {taskInstance}");

            var context = new TaskExecutionContext();
            try
            {
                switch (taskInstance.ManageTaskTypeId)
                {
                    case 0: // NoOp
                        context.Output = "No operation.";
                        break;
                    case 1: // PowershellScript
                        RunPowershell(taskInstance.ManageTaskParameters, ExecutionType.Script, null, context);
                        break;
                    case 2: // RebootDevice
                        context.Output = "Rebooting the device.";
                        context.RebootDevice = true;
                        break;
                    case 4: // RestartWindowsService
                        var restartParams = GetParams<ManageTaskParams.RestartWindowsServiceParams>(taskInstance);
                        RunPowershell("Restart-Service", ExecutionType.Command, new Hashtable { { "Name", restartParams.ServiceName } }, context);
                        break;
                    case 5: // GatherLogs
                        GatherLogs(context);
                        break;
                    case 7: // ApplyWindowsUpdate
                        var updateParams = GetParams<ManageTaskParams.ApplyWindowsUpdateParams>(taskInstance);
                        await RunTaskFilesAsync(taskInstance, file => ("wusa.exe", $"\"{file}\" /quiet /norestart"), context, cancelToken).ConfigureAwait(false);
                        context.RebootDevice = context.Status == ManageTaskStatus.Succeeded && updateParams.AllowReboot;
                        break;
                    case 8: // RunApplication
                        var runParams = GetParams<ManageTaskParams.RunApplicationParams>(taskInstance);
                        await RunTaskFilesAsync(taskInstance, file => (file, runParams.Args ?? string.Empty), context, cancelToken).ConfigureAwait(false);
                        context.RebootDevice = context.Status == ManageTaskStatus.Succeeded && runParams.RebootDevice;
                        break;
                    default: // WindowsUpdate, InstallCylance and unknown types
                        context.Fail($"The task type {ManageTaskType.GetManageTaskType(taskInstance.ManageTaskTypeId)?.Name ?? taskInstance.ManageTaskTypeId.ToString()} is not supported by this agent.");
                        break;
                }
            }
            catch (Exception ex)
            {
                context.Fail(ex.Message);
            }

            _logger.Log(LogLevel.Info, $"Ran task {taskInstance}: {context}");
            return context;
        }

        /// <summary>
        /// Uploads the task's output files, reports it complete with the context's status and
        /// output, then reboots the device when the task asked for it.
        /// </summary>
        public async Task UpdateTaskAsync(ManageTaskInstanceDto taskInstance, TaskExecutionContext context, CancellationToken cancelToken = default)
        {
            taskInstance.Status = context.Status;
            taskInstance.Output = context.Output;

            if (context.OutputFiles.Any())
            {
                taskInstance.OutputFiles = context.OutputFiles;
                await _sinkApiClientService.CallApiAsync<ManageTaskApiClient>(
                    client => client.UploadTaskFileAsync(_unitKeyService.UnitKey, taskInstance, cancelToken), cancelToken).ConfigureAwait(false);
            }

            taskInstance.CompleteTimestamp = DateTime.UtcNow;
            if (!await CompleteTaskAsync(taskInstance, cancelToken).ConfigureAwait(false))
            {
                _logger.Log(LogLevel.Warning, $"The SinkApi did not accept the completion of task {taskInstance}.");
            }

            if (context.RebootDevice)
            {
                _logger.Log(LogLevel.Warning, "Rebooting system for task " + taskInstance + "...");
                Process.Start(new ProcessStartInfo("shutdown.exe", "-r -t 0") { CreateNoWindow = true, UseShellExecute = false, ErrorDialog = false });
            }
        }

        /// <summary>
        /// The next scheduled (or interrupted) task of this unit; null when there is none.
        /// </summary>
        public Task<ManageTaskInstanceDto> GetNextTaskAsync(CancellationToken cancelToken = default)
        {
            return _sinkApiClientService.CallApiAsync<ManageTaskApiClient, ManageTaskInstanceDto>(
                client => client.GetScheduledTaskAsync(_unitKeyService.UnitKey, cancelToken), cancelToken);
        }

        public Task<bool> StartTaskAsync(ManageTaskInstanceDto taskInstance, CancellationToken cancelToken = default)
        {
            taskInstance.Status = ManageTaskStatus.Executing;
            taskInstance.StartTimestamp = DateTime.UtcNow;
            return _sinkApiClientService.CallApiAsync<ManageTaskApiClient, bool>(
                client => client.StartTaskAsync(_unitKeyService.UnitKey, taskInstance, cancelToken),
                response => Task.FromResult(response.IsSuccessStatusCode), false, cancelToken);
        }

        public Task<bool> CompleteTaskAsync(ManageTaskInstanceDto taskInstance, CancellationToken cancelToken = default)
        {
            return _sinkApiClientService.CallApiAsync<ManageTaskApiClient, bool>(
                client => client.CompleteTaskAsync(_unitKeyService.UnitKey, taskInstance, cancelToken),
                response => Task.FromResult(response.IsSuccessStatusCode), false, cancelToken);
        }

        public async Task<byte[]> GetTaskFileAsync(ManageTaskFile taskFile, CancellationToken cancelToken = default)
        {
            using (var stream = await GetTaskFileStreamAsync(taskFile, cancelToken).ConfigureAwait(false))
            using (var memoryStream = new MemoryStream())
            {
                await stream.CopyToAsync(memoryStream).ConfigureAwait(false);
                return memoryStream.ToArray();
            }
        }

        public Task<Stream> GetTaskFileStreamAsync(ManageTaskFile taskFile, CancellationToken cancelToken = default)
        {
            return _sinkApiClientService.CallApiStreamAsync<ManageTaskApiClient>(
                client => client.GetTaskFileAsync(_unitKeyService.UnitKey, taskFile, cancelToken), cancelToken);
        }

        private static T GetParams<T>(ManageTaskInstanceDto taskInstance) where T : new()
        {
            return string.IsNullOrEmpty(taskInstance.ManageTaskParameters) ? new T() : JsonConvert.DeserializeObject<T>(taskInstance.ManageTaskParameters);
        }

        private static void RunPowershell(string commandText, ExecutionType executionType, Hashtable parameters, TaskExecutionContext context)
        {
            var executionLine = PSUtility.Invoke(commandText, executionType, null, parameters);
            var output = string.Join(Environment.NewLine, (executionLine.Result.Output ?? new List<System.Management.Automation.PSObject>()).Select(o => o?.ToString()));
            if (executionLine.Result.Error)
            {
                context.Fail(executionLine.Result.ConcatExceptionMessages() ?? output);
                return;
            }
            context.Output = output;
        }

        /// <summary>
        /// Downloads the task's files into a new temporary folder and runs the command made for
        /// each, in order; the first one that exits with an error fails the task.
        /// </summary>
        private async Task RunTaskFilesAsync(ManageTaskInstanceDto taskInstance, Func<string, (string FileName, string Arguments)> command, TaskExecutionContext context, CancellationToken cancelToken)
        {
            var files = (taskInstance.ManageTaskFiles ?? new List<ManageTaskFile>()).OrderBy(f => f.Sequence ?? 0).ToList();
            if (!files.Any())
            {
                context.Fail("The task has no file.");
                return;
            }

            var folder = Path.Combine(Path.GetTempPath(), "ManageTask-" + taskInstance.ManageTaskInstanceId);
            Directory.CreateDirectory(folder);
            var outputs = new List<string>();
            foreach (var file in files)
            {
                var path = Path.Combine(folder, Path.GetFileName(file.FileName));
                File.WriteAllBytes(path, await GetTaskFileAsync(file, cancelToken).ConfigureAwait(false));

                var (fileName, arguments) = command(path);
                var (exitCode, output) = await RunProcessAsync(fileName, arguments, cancelToken).ConfigureAwait(false);
                outputs.Add(output);
                // 3010: done, a restart is required.
                if (exitCode != 0 && exitCode != 3010)
                {
                    context.Fail(string.Join(Environment.NewLine, outputs) + $"{Environment.NewLine}{Path.GetFileName(path)} exited with code {exitCode}.");
                    return;
                }
            }
            context.Output = string.Join(Environment.NewLine, outputs);
        }

        private static async Task<(int ExitCode, string Output)> RunProcessAsync(string fileName, string arguments, CancellationToken cancelToken)
        {
            using (var process = Process.Start(new ProcessStartInfo(fileName, arguments) { CreateNoWindow = true, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEndAsync();
                await Task.Run(() => process.WaitForExit(), cancelToken).ConfigureAwait(false);
                return (process.ExitCode, (await output.ConfigureAwait(false) + await error.ConfigureAwait(false)).Trim());
            }
        }

        /// <summary>
        /// Every log file in the folders of the agent's NLog file targets becomes an output file.
        /// </summary>
        private static void GatherLogs(TaskExecutionContext context)
        {
            var folders = (NLog.LogManager.Configuration?.AllTargets ?? Enumerable.Empty<Target>())
                .Select(t => (t as NLog.Targets.Wrappers.WrapperTargetBase)?.WrappedTarget ?? t)
                .OfType<FileTarget>()
                .Select(t => Path.GetDirectoryName(Path.GetFullPath(t.FileName.Render(new NLog.LogEventInfo { TimeStamp = DateTime.Now }))))
                .Distinct()
                .Where(Directory.Exists);

            foreach (var path in folders.SelectMany(folder => Directory.GetFiles(folder, "*.log")))
            {
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (var memoryStream = new MemoryStream())
                {
                    stream.CopyTo(memoryStream);
                    context.OutputFiles.Add(new ManageTaskFile
                    {
                        FileName = Path.GetFileName(path),
                        ContentType = "text/plain",
                        ContentBytes = memoryStream.ToArray(),
                        ContentLength = memoryStream.Length,
                        Timestamp = DateTime.UtcNow
                    });
                }
            }
            context.Output = $"Gathered {context.OutputFiles.Count} log files.";
        }
    }
}
