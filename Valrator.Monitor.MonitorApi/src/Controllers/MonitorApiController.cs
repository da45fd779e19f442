/*
 * Base class for monitor API controllers. It holds an optional app-state service and a reload
 * action, and it adds a readiness gate plus helpers over an alert log target's files. The log
 * helpers find every file sharing the target log's base name and ending in "log", then read them
 * in name order. One helper parses the lines into entries, and another concatenates the raw bytes.
 * The CSV helper writes entries under a short header block and escapes each field through the
 * nested Column type.
 */
using DynamicData.Binding;
using Valrator.Libraries.Core.Services;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.CoreFramework.Helpers;
using Valrator.Libraries.Model;
using Valrator.Libraries.WebApi.MonitorApi;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Valrator.Monitor.MonitorApi.Controllers
{
	public abstract class MonitorApiController : Libraries.WebApi.ApiControllerBase
	{
		#region public methods

		#endregion public methods

		#region protected methods

		protected async Task EnsureMonitorAgentIsReadyAsync(CancellationToken cancelToken = default)
		{
			if (_appStateService == null)
			{
				throw new InvalidOperationException("AppStateService is not available.");
			}

			// WhenValueChanged with true emits the current value first, so an already-running app
			// returns at once. On timeout, Catch substitutes Unknown, so the check below raises
			// InvalidOperationException instead of letting a TimeoutException escape.
			var appState = await _appStateService
				.WhenValueChanged(ss => ss.AppState, true)
				.Where(appState => appState >= AppState.Running)
				.Take(1)
				.Timeout(TimeSpan.FromSeconds(10))
				.Catch<AppState, TimeoutException>(_ => Observable.Return(AppState.Unknown));

			if (appState < AppState.Running)
			{
				throw new InvalidOperationException("MonitorAgent is not ready.");
			}
		}

		protected List<AlertLogEntryDto> GetAlertLogEntries(string targetName)
		{
			var entries = new List<AlertLogEntryDto>();

			var logFilename = Logger.GetLogFileName(targetName);
			if (string.IsNullOrEmpty(logFilename))
			{
				return entries;
			}

			var logDirectory = Path.GetDirectoryName(logFilename);
			var logFileNamespace = Path.GetFileNameWithoutExtension(logFilename);
			// For "alerts.log" the pattern is "alerts.*log", which matches "alerts.log" and
			// "alerts.1.log". Sorting is by full path as strings, so "alerts.10.log" comes before
			// "alerts.2.log".
			var logFiles = Directory.GetFiles(logDirectory, $"{logFileNamespace}.*log").OrderBy(f => f).ToList();

			foreach (var logFile in logFiles)
			{
				entries.AddRange(GetAlertLogEntriesFromFile(logFile));
			}

			return entries;
		}

		protected List<AlertLogEntryDto> GetAlertLogEntriesFromFile(string filename)
		{
			var entries = new List<AlertLogEntryDto>();

			if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
			{
				return entries;
			}

			string[] lines = null;

			// Opens read-only with FileShare.Read through the retry helper, so a file briefly held
			// by another process can still be read.
			using (var stream = FileHelper.GetFileAccesssWithRetry(filename, FileMode.Open, FileAccess.Read, FileShare.Read, 20, 50))
			{
				var text = FileHelper.ReadFileStreamText(stream);
				// Only "\r\n" splits lines, so a file with bare "\n" endings is read as a single
				// line. Blank lines are dropped.
				lines = text?.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
			}

			if (lines == null || !lines.Any())
			{
				return entries;
			}

			foreach (var line in lines)
			{
				// At most four fields, so commas in the description stay in it.
				var parts = line.Split(new[] { ',' }, 4);
				// Lines with fewer than three fields, or with a first field that is not a date,
				// are skipped silently. "ts,Error,Disk,Low, space" gives source "Disk" and
				// description "Low, space". "ts,Info,Started" gives a null source and description
				// "Started".
				if (parts.Length >= 3 && DateTime.TryParse(parts[0], out DateTime timestamp))
				{
					var entry = new AlertLogEntryDto()
					{
						Timestamp = DateTime.Parse(
							parts[0],
							null,
							System.Globalization.DateTimeStyles.AdjustToUniversal |
							System.Globalization.DateTimeStyles.AssumeLocal
						),
						EventType = parts[1],
						EventSource = parts.Length >= 4 ? parts[2] : null,
						Description = parts.Length >= 4 ? parts[3] : parts[2]
					};

					entries.Add(entry);
				}
			}

			return entries;
		}

		protected MemoryStream GetAlertLogFileStream(string targetName)
		{
			var logFilename = Logger.GetLogFileName(targetName);

			if (string.IsNullOrEmpty(logFilename))
			{
				return new MemoryStream();
			}

			var stream = new MemoryStream();
			var logDirectory = Path.GetDirectoryName(logFilename);
			var logFileNamespace = Path.GetFileNameWithoutExtension(logFilename);
			var logFiles = Directory.GetFiles(logDirectory, $"{logFileNamespace}.*log").OrderBy(f => f).ToList();

			foreach (var logFile in logFiles)
			{
				// Files are appended in sorted order, and empty or unreadable files contribute
				// nothing.
				using (var sourceStream = FileHelper.GetFileAccesssWithRetry(logFile, FileMode.Open, FileAccess.Read, FileShare.Read, 10, 50))
				{
					var bytes = FileHelper.ReadFileStreamBytes(sourceStream);

					if (bytes == null || !bytes.Any())
					{
						continue;
					}

					stream.Write(bytes, 0, bytes.Length);
				}
			}

			// Rewinds the stream so that callers read it from the start.
			stream.Seek(0, SeekOrigin.Begin);

			return stream;
		}

		protected MemoryStream GetAlertLogCSVStream(List<AlertLogEntryDto> entries)
		{
			var columns = new List<Column<AlertLogEntryDto>>()
			{
				new Column<AlertLogEntryDto>("Timestamp", (AlertLogEntryDto log) => $"{log.Timestamp.ToString("u").TrimEnd('Z')} UTC"),
				new Column<AlertLogEntryDto>("Event Type", log => log.EventType ?? ""),
				new Column<AlertLogEntryDto>("Event Source", log => log.EventSource ?? ""),
				new Column<AlertLogEntryDto>("Description", log => log.Description ?? "")
			};

			var stream = new MemoryStream();

			// Disposing the writer flushes it and closes the MemoryStream. ToArray still works on
			// a closed MemoryStream, so the copy below is a fresh, readable stream at position 0.
			using (var writer = new StreamWriter(stream))
			{
				writer.WriteLine("Alert Log Entry Export");
				writer.WriteLine("Generated at: " + DateTime.UtcNow.ToString("u").TrimEnd('Z') + " UTC");
				writer.WriteLine($"Total records: {entries.Count}");
				writer.WriteLine();

				writer.WriteLine(string.Join(",", columns.Select(c => c.Header)));

				foreach (var entry in entries)
				{
					writer.WriteLine(string.Join(",", columns.Select(c => c.Format(entry))));
				}
			}

			return new MemoryStream(stream.ToArray());
		}

		#endregion protected methods

		#region protected structures

		class Column<T>
		{
			public string Header { get; set; }
			public Func<T, string> Formatter { get; set; }

			public Column(string header, Func<T, string> formatter)
			{
				Header = header;
				Formatter = formatter;
			}

			public string Format(T item)
			{
				var value = Formatter(item);
				return EscapeValue(value);
			}

			/// <summary>
			/// Null or empty values are returned as-is. Otherwise, surrounding quotes and
			/// whitespace are stripped, and a value containing a quote, comma or newline is wrapped
			/// in quotes with inner quotes doubled. For example, He said "hi", ok becomes "He said
			/// ""hi"", ok".
			/// </summary>
			public static string EscapeValue(string value)
			{
				if (string.IsNullOrEmpty(value))
				{
					return value;
				}

				value = value.Trim('"').Trim();

				if (value.Contains('"') || value.Contains(',') || value.Contains('\n'))
				{
					value = $"\"{value.Replace("\"", "\"\"")}\"";
				}

				return value;
			}
		}

		#endregion protected structures

		#region private fields

		private readonly IAppStateService _appStateService;
		protected readonly Action _reload;

		#endregion private fields

		#region constructors

		/// <summary>
		/// With no app-state service supplied, EnsureMonitorAgentIsReadyAsync throws, so
		/// controllers that call it must use a constructor taking IAppStateService.
		/// </summary>
		public MonitorApiController(Logger logger) : this(logger, null, null) { }
		public MonitorApiController(Logger logger, Action reload) : this(logger, null, reload) { }
		public MonitorApiController(Logger logger, IAppStateService appStateService) : this(logger, appStateService, null) { }
		public MonitorApiController(Logger logger, IAppStateService appStateService, Action reload) : base(logger)
		{
			_appStateService = appStateService;
			_reload = reload;
		}

		#endregion constructors
	}
}
