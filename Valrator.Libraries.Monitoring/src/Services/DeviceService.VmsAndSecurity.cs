/*
 * Reconciles device data for the device service and reads host details through PowerShell. When a
 * VMS is not online, PostProcessVmsServices carries its earlier inventory onto a fresh scan, and
 * it downgrades camera and stream states when their parent can't report. It changes the VmsService
 * objects in the list it is given in place, so callers see the results through those same objects.
 * The PowerShell helpers run scripts through PSUtility.Invoke and log the outcome and elapsed time
 * through _logger. Instead of throwing, they turn errors into a null string or an empty or partial
 * list.
 */
namespace Valrator.Libraries.Monitoring.Services
{
	#region Usings

	using System;
	using System.Collections;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.Management.Automation;
	using Core;
	using CoreFramework;
	using CoreFramework.Helpers;
	using Newtonsoft.Json;
	using Valrator.Libraries.Model;
	using Powershell;
	using System.Management;
	using Services;

	#endregion

	public partial class DeviceService : UnitPipelineServiceBase, IDeviceService
	{
		#region Methods
		/// <summary>
		/// Pairs each VMS of oldUnit with one in vmsServices by cleaned ServerUri. It restores
		/// inventory for paired VMSs that are not Online, then marks cameras and streams
		/// NotMonitored where their recording server or camera could not report.
		/// </summary>
		private void PostProcessVmsServices(Unit oldUnit, IList<VmsService> vmsServices)
		{
			// With no previous unit there is nothing to carry forward, so the scanned list is left
			// as it is.
			if (oldUnit != null)
			{
				if (oldUnit.VmsServices?.Any() == true)
				{
					foreach (var oldVms in oldUnit.VmsServices)
					{
						try
						{
							// SingleOrDefault throws when two new entries share the same cleaned
							// ServerUri. The catch below logs this and moves on to the next old
							// VMS before any change is made to it.
							var newVms = vmsServices.SingleOrDefault(vms => oldVms.ServerUri.ValidationClean() == vms.ServerUri.ValidationClean());
							if (newVms == null) continue;
							// A VMS that did not answer as Online gets its last known details from
							// oldVms. The unit then keeps showing recording servers, cameras and
							// streams rather than whatever the failed scan returned.
							if (newVms.Status != VmsServiceStatus.Online)
							{
								// Without an old key there is nothing to restore, and this
								// continue also skips both alignment passes below for this VMS.
								if (string.IsNullOrEmpty(oldVms.VmsServiceKey)) continue;
								newVms.VmsServiceKey = oldVms.VmsServiceKey;
								newVms.Name = oldVms.Name;
								newVms.Description = oldVms.Description;
								newVms.ServerType = oldVms.ServerType;
								newVms.Hostname = oldVms.Hostname;
								newVms.Username = oldVms.Username;
								newVms.DomainName = oldVms.DomainName;
								newVms.MachineName = oldVms.MachineName;
								newVms.Timezone = oldVms.Timezone;
								newVms.ConnectionState = oldVms.ConnectionState;
								newVms.ProductName = oldVms.ProductName;
								newVms.ProductVersion = oldVms.ProductVersion;
								newVms.LicenseSlc = oldVms.LicenseSlc;
								newVms.LicenseExpiration = oldVms.LicenseExpiration;
								newVms.HandshakeTimestamp = oldVms.HandshakeTimestamp;
								// The child lists are replaced, not merged, so anything the new
								// scan found for a non-online VMS is dropped in favour of copies
								// of the old entries.
								newVms.RecordingServers = new List<RecordingServer>();
								newVms.Cameras = new List<Camera>();
								newVms.CameraStreams = new List<CameraStream>();

								if (oldVms.RecordingServers?.Any() == true)
								{
									foreach (var oldRecServer in oldVms.RecordingServers)
									{
										// Each old recording server is rebuilt as a new object
										// marked NotMonitored, with empty child lists. Its cameras
										// and streams are held only in the VMS-level lists.
										var newRecServer = new RecordingServer()
										{
											VmsServiceKey = oldRecServer.VmsServiceKey,
											RecordingServerKey = oldRecServer.RecordingServerKey,
											Name = oldRecServer.Name,
											Description = oldRecServer.Description,
											Hostname = oldRecServer.Hostname,
											WebServerUri = oldRecServer.WebServerUri,
											Enabled = oldRecServer.Enabled,
											Timezone = oldRecServer.Timezone,
											StorageCapacity = oldRecServer.StorageCapacity,
											StorageUsed = oldRecServer.StorageUsed,
											Cameras = new List<Camera>(),
											CameraStreams = new List<CameraStream>(),
											Status = RecordingServerStatus.NotMonitored,
											StatusMessage = "VMS Monitoring is not avaialble"
										};
										newVms.RecordingServers.Add(newRecServer);
									}
								}
								if (oldVms.Cameras?.Any() == true)
								{
									foreach (var oldCamera in oldVms.Cameras)
									{
										var newCamera = new Camera()
										{
											VmsServiceKey = oldCamera.VmsServiceKey,
											RecordingServerKey = oldCamera.RecordingServerKey,
											CameraKey = oldCamera.CameraKey,
											Name = oldCamera.Name,
											ModelName = oldCamera.ModelName,
											Address = oldCamera.Address,
											Username = oldCamera.Username,
											Channel = oldCamera.Channel,
											Enabled = oldCamera.Enabled,
											RecordingEnabled = oldCamera.RecordingEnabled,
											RecordingFramerate = oldCamera.RecordingFramerate,
											MacAddress = oldCamera.MacAddress,
											SerialNumber = oldCamera.SerialNumber,
											FirmwareVersion = oldCamera.FirmwareVersion,
											ProductId = oldCamera.ProductId,
											CameraStreams = new List<CameraStream>(),
											Status = CameraStatus.NotMonitored,
											StatusMessage = "VMS Monitoring is not avaialble"
										};
										newVms.Cameras.Add(newCamera);
									}
								}
								if (oldVms.CameraStreams?.Any() == true)
								{
									foreach (var oldCamStream in oldVms.CameraStreams)
									{
										var newCamStream = new CameraStream()
										{
											CameraKey = oldCamStream.CameraKey,
											CameraStreamKey = oldCamStream.CameraStreamKey,
											Name = oldCamStream.Name,
											RecordEnabled = oldCamStream.RecordEnabled,
											LiveDefault = oldCamStream.LiveDefault,
											LiveMode = oldCamStream.LiveMode,
											ProfileName = oldCamStream.ProfileName,
											Codec = oldCamStream.Codec,
											Resolution = oldCamStream.Resolution,
											Bitrate = oldCamStream.Bitrate,
											FramesPerSecond = oldCamStream.FramesPerSecond,
											MaxGopSize = oldCamStream.MaxGopSize,
											StreamingMode = oldCamStream.StreamingMode,
											Status = CameraStreamStatus.NotMonitored,
											StatusMessage = "VMS Monitoring is not avaialble"
										};
										newVms.CameraStreams.Add(newCamStream);
									}
								}
							}
							// This pass runs for online and restored VMSs alike. With no old
							// recording servers, this continue also skips the camera pass further
							// down.
							if (oldVms.RecordingServers?.Any() != true) continue;
							foreach (var oldRecServer in oldVms.RecordingServers)
							{
								//Intent: Align camera/stream states with recording server states if recording server not available.
								var newRecServer = newVms.RecordingServers.SingleOrDefault(rs => rs.RecordingServerKey == oldRecServer.RecordingServerKey);
								if (newRecServer == null) continue;
								// Only Unknown and NotConnected servers count as unavailable.
								// Servers restored above are NotMonitored and so are skipped here.
								if (newRecServer.Status != RecordingServerStatus.Unknown &&
								    newRecServer.Status != RecordingServerStatus.NotConnected) continue;
								// recServerCameras is a deferred query, so it runs again when
								// cameraStreams is built and yields the same cameras.
								var recServerCameras = newVms.Cameras?.Where(cam =>
									cam.RecordingServerKey == newRecServer.RecordingServerKey);

								if (recServerCameras?.Any() == true)
								{
									foreach (var camera in recServerCameras)
									{
										camera.Status = CameraStatus.NotMonitored;
										camera.StatusMessage = "Recording Server not available to provide state";
									}
								}
								// Streams are linked to a recording server only through their
								// camera, so the keys of that server's cameras select them.
								var cameraStreams = newVms.CameraStreams?.Where(cs => cs.CameraKey.In(recServerCameras?.Select(rsc => rsc.CameraKey).ToArray()));
								if (cameraStreams != null && cameraStreams.Any())
								{
									foreach (var cameraStream in cameraStreams)
									{
										cameraStream.Status = CameraStreamStatus.NotMonitored;
										cameraStream.StatusMessage = "Recording Server not available to provide state";
									}
								}
							}
							// The loop is driven by old camera keys looked up in the new lists, so
							// cameras that appear only in the new scan are not checked.
							foreach (var oldCamera in oldVms.Cameras)
							{
								//Intent: Align camera stream states with camera states if camera not available.
								var newCamera = newVms.Cameras.SingleOrDefault(cam => cam.CameraKey == oldCamera.CameraKey);
								if (newCamera == null) continue;
								// The same rule as for servers applies: only Unknown or
								// NotConnected cameras push NotMonitored onto their streams.
								if (newCamera.Status != CameraStatus.Unknown &&
								    newCamera.Status != CameraStatus.NotConnected) continue;
								var cameraStreams = newVms.CameraStreams?.Where(cs =>
									cs.CameraKey == newCamera.CameraKey);
								if (cameraStreams == null || cameraStreams.Any() != true) continue;
								foreach (var cameraStream in cameraStreams)
								{
									cameraStream.Status = CameraStreamStatus.NotMonitored;
									cameraStream.StatusMessage = "Camera not available to provide state";
								}
							}
						}
						catch (Exception e)
						{
							// Changes already made to newVms before the exception stay in place;
							// the loop continues with the next old VMS.
							_logger.Log(LogLevel.Error, e, $"Unable to post process VMS Service {oldVms.ServerUri}.");
						}
					}
				}
			}
			vmsServices = vmsServices?.Where(vms => !string.IsNullOrEmpty(vms.VmsServiceKey)).ToList();
		}

		/// <summary>
		/// Returns the string form of the host's PowerShell Version. It returns null when the
		/// script reports an error, yields no output, or throws.
		/// </summary>
		private string GetPowershellVersion()
		{
			try
			{
				var timer = Stopwatch.StartNew();
				// The script turns the Version object into a string itself, so the first output
				// item is already the text to return.
				var item = PSUtility.Invoke(@"(Get-Host).Version | %{ ""$_"" }", ExecutionType.Script);
				// A null Result counts as no error; the output lookup below then gives null and
				// the log says Not available.
				if (item.Result?.Error ?? false)
				{
					_logger.Log(LogLevel.Warning, $"Powershell Version / Powershell error :: {item.Result.ConcatExceptionMessages()} ({timer.ElapsedMilliseconds:n0}ms).");
					timer.Stop();
					return default(string);
				}
				var output = item.Result?.Output?.FirstOrDefault()?.ToString();
				_logger.Log(LogLevel.Information, $"Powershell Version: {(!output.IsNullOrEmpty() ? output : "Not available")} ({timer.ElapsedMilliseconds:n0}ms).");
				timer.Stop();
				return output;
			}
			catch (Exception e)
			{
				_logger.Log(LogLevel.Error, e, $"Error getting Powershell Version :: {ExceptionHelper.GetExceptionMessages(e)}).");
				return default(string);
			}
		}

		/// <summary>
		/// Lists the antivirus products known to Windows Security Center as MalwareProtection
		/// records. Protection and definition states are decoded from each product's ProductState.
		/// It returns an empty list when there is an error or no product.
		/// </summary>
		private List<MalwareProtection> GetWindowsSecurityCenterProtections()
		{
			var protections = new List<MalwareProtection>();
			Stopwatch timer = default(Stopwatch);
			try
			{
				timer = Stopwatch.StartNew();
				// The script prefers the SecurityCenter2 WMI namespace and falls back to
				// SecurityCenter. It returns nothing when neither namespace exists or no product
				// is registered. It also computes status fields, but the code below reads only
				// DisplayName, InstanceGuid, ProductState and Timestamp and derives both statuses
				// itself.
				var item = PSUtility.Invoke(@"
$secCenter = Get-WmiObject -Namespace root -Class __NAMESPACE -Filter ""name='SecurityCenter'""
$secCenter2 = Get-WmiObject -Namespace root -Class __NAMESPACE -Filter ""name='SecurityCenter2'""
 
if ($secCenter -eq $null -AND $secCenter2 -eq $null) {
	return $null
} elseif ($secCenter2 -ne $null) {
	$antivirusProducts = Get-WmiObject -Namespace root\SecurityCenter2 -Class AntiVirusProduct -ErrorAction Stop
} else {
	$antivirusProducts = Get-WmiObject -Namespace root\SecurityCenter -Class AntiVirusProduct -ErrorAction Stop
}

if ($antivirusProducts -eq $null) {
	return $null;
}

$results = @()
foreach ($antivirusProduct in $antivirusProducts) {
	$productState = $antivirusProduct.productState
	$hex = [convert]::ToString($productState[0], 16).PadLeft(6,'0')
	$protectionStatus = $hex.Substring(2,2)
	$definitionStatus = $hex.Substring(4,2)

	$results += $antivirusProduct | %{
		[PSCustomObject] @{
			Id = $_.Id
			DisplayName = $_.DisplayName
			InstanceGuid = $_.InstanceGuid
			ProductState = $_.ProductState
			Timestamp = $_.Timestamp
			ProtectionStatus = $protectionStatus
			DefinitionStatus = $definitionStatus
		}
	}
}

return $results
", ExecutionType.Script);

				if (item.Result?.Error ?? false)
				{
					_logger.Log(LogLevel.Warning, $"Malware Protection / Powershell error :: {item.Result.ConcatExceptionMessages()} ({timer.ElapsedMilliseconds:n0}ms).");
					timer.Stop();
					return protections;
				}
				// Empty output covers both a machine without a Security Center namespace and one
				// with no antivirus product registered.
				if (item.Result?.Output?.Any() != true)
				{
					_logger.Log(LogLevel.Information, $"Malware Protection: None found ({timer.ElapsedMilliseconds:n0}ms).");
					timer.Stop();
					return protections;
				}
				foreach (var i in item.Result.Output)
				{
					if (i == null) continue;
					// InstanceGuid loses its braces here, and the result becomes the record's key
					// after decoding.
					var protection = new MalwareProtection
					{
						ProductName = i?.Properties["DisplayName"]?.Value?.ToString(),
						ProductGuid = i?.Properties["InstanceGuid"]?.Value?.ToString().Replace("{", string.Empty).Replace("}", string.Empty),
						ProductState = i?.Properties["ProductState"]?.Value?.ToString(),
						ProductTimestamp = i?.Properties["Timestamp"]?.Value?.ToString()
					};
					// ProductState is rendered as at least six hex digits; the first digit of the
					// middle byte is the protection state and the last byte the definition state.
					// Example: 397568 gives "061100", so protection "1" and definitions "00". A
					// non-numeric or missing ProductState throws here and the catch drops every
					// product, including those already added.
					var hex = Convert.ToString(Convert.ToInt32(protection.ProductState), 16).PadLeft(6, '0');
					var protectionStatus = hex.Substring(2, 1);
					// Only the four listed state values map to a status; any other value, for
					// example "4", becomes Unknown.
					switch (protectionStatus)
					{
						case "0":
							protection.ProtectionStatus = MalwareProtectionStatus.Disabled;
							break;
						case "1":
							protection.ProtectionStatus = MalwareProtectionStatus.Enabled;
							break;
						case "2":
							protection.ProtectionStatus = MalwareProtectionStatus.Snoozed;
							break;
						case "3":
							protection.ProtectionStatus = MalwareProtectionStatus.Expired;
							break;
						default:
							protection.ProtectionStatus = MalwareProtectionStatus.Unknown;
							break;
					}
					// For example, 393472 gives "060100": protection "0" maps to Disabled and
					// definitions "00" to Current. Likewise, 266256 gives "041010", which is
					// Enabled with NotCurrent.
					var definitionStatus = hex.Substring(4, 2);
					switch (definitionStatus)
					{
						case "00":
							protection.DefinitionStatus = MalwareDefinitionStatus.Current;
							break;
						case "10":
							protection.DefinitionStatus = MalwareDefinitionStatus.NotCurrent;
							break;
						default:
							protection.DefinitionStatus = MalwareDefinitionStatus.Unknown;
							break;
					}
					// Because ProductGuid doubles as the key, two products reporting the same
					// InstanceGuid get the same key.
					protection.MalwareProtectionKey = protection.ProductGuid;
					protections.Add(protection);
					_logger.Log(LogLevel.Information, $"Malware Protection: {protection} ({timer.ElapsedMilliseconds:n0}ms).");
				}
				timer.Stop();
				return protections;
			}
			catch (Exception e)
			{
				_logger.Log(LogLevel.Error, e, $"Error getting Malware Protections :: {ExceptionHelper.GetExceptionMessages(e)}).");
				// The list returned holds every product added before the exception, so callers may
				// receive a partial result.
				return protections;
			}
		}
		#endregion Methods
	}
}
