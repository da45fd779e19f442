// Stand-in for the VideoOS.Platform.SDK.Proxy.Status2 namespace of the video management server's SDK
// (see VmsServers.cs): a recording server's status service. It answers from the RecorderStatus the
// stand-in state holds for the recording server at that web address, for a caller holding a login token
// of that server, within a status session it started.
using System;
using System.Collections.Generic;
using System.Linq;
using VideoOS.StandIn;

namespace VideoOS.Platform.SDK.Proxy.Status2
{
    public class AttachAndConnectionState
    {
        public string AttachState { get; set; }
        public string ConnectionState { get; set; }
    }

    public class StorageStatus
    {
        public bool Available { get; set; }
    }

    public class HardwareStatus
    {
        public Guid HardwareId { get; set; }
    }

    public class CurrentHardwareStatus
    {
        public HardwareStatus[] HardwareStatusArray { get; set; }
    }

    public class CameraDeviceStatus
    {
        public Guid DeviceId { get; set; }
        public bool Enabled { get; set; }
        public bool Started { get; set; }
        public bool Recording { get; set; }
        public bool Error { get; set; }
        public bool ErrorOverflow { get; set; }
        public bool ErrorWritingGop { get; set; }
        public bool ErrorNotLicensed { get; set; }
        public bool ErrorNoConnection { get; set; }
    }

    public class CurrentDeviceStatus
    {
        public CameraDeviceStatus[] CameraDeviceStatusArray { get; set; }
    }

    public class ImageResolution
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public class VideoStreamStatistics
    {
        public Guid StreamId { get; set; }
        public bool RecordingStream { get; set; }
        public bool LiveStream { get; set; }
        public ImageResolution ImageResolution { get; set; }
        public string VideoFormat { get; set; }
        public double FPS { get; set; }
        public long BPS { get; set; }
    }

    public class VideoDeviceStatistics
    {
        public Guid DeviceId { get; set; }
        public long UsedSpaceInBytes { get; set; }
        public VideoStreamStatistics[] VideoStreamStatisticsArray { get; set; }
    }

    public class RecorderStatusService2
    {
        private readonly Uri uri;

        public RecorderStatusService2(Uri uri) => this.uri = uri;

        public Guid StartStatusSession(string token)
        {
            var session = Guid.NewGuid();
            Status(token).Sessions.Add(session);
            return session;
        }

        public void StopStatusSession(string token, Guid sessionId) => Session(token, sessionId).Sessions.Remove(sessionId);

        /// <summary>
        /// The device ids are ignored and the call only checks the session, whereas the SDK's
        /// service subscribes to the listed devices.
        /// </summary>
        public void SubscribeDeviceStatus(string token, Guid sessionId, Guid[] deviceIds) => Session(token, sessionId);

        public void SubscribeHardwareStatus(string token, Guid sessionId, Guid[] hardwareIds) => Session(token, sessionId);

        public void SubscribeConfigurationStatus(string token, Guid sessionId, bool subscribe) => Session(token, sessionId);

        public AttachAndConnectionState GetRecorderStatus(string token)
        {
            var status = Status(token);
            return new AttachAndConnectionState { AttachState = status.AttachState, ConnectionState = status.ConnectionState };
        }

        public StorageStatus[] GetRecordingStorageStatus(string token) => Status(token).Storages.ToArray();

        public CurrentHardwareStatus GetCurrentHardwareStatus(string token, Guid[] hardwareIds) =>
            new CurrentHardwareStatus { HardwareStatusArray = Status(token).Hardware.Where(h => hardwareIds.Contains(h.HardwareId)).ToArray() };

        public CurrentDeviceStatus GetCurrentDeviceStatus(string token, Guid[] deviceIds) =>
            new CurrentDeviceStatus { CameraDeviceStatusArray = Status(token).Devices.Where(d => deviceIds.Contains(d.DeviceId)).ToArray() };

        public VideoDeviceStatistics[] GetVideoDeviceStatistics(string token, Guid[] deviceIds) =>
            Status(token).Statistics.Where(s => deviceIds.Contains(s.DeviceId)).ToArray();

        /// <summary>The status of the recording server at this address, for a valid token of its management server.</summary>
        private RecorderStatus Status(string token)
        {
            return VmsServers.Read(servers =>
            {
                var server = servers.FirstOrDefault(s => s.RecorderStatuses.Any(r => SameAddress(r.WebServerUri)))
                    ?? throw new System.Net.WebException($"No recording server answers at {uri}.", System.Net.WebExceptionStatus.ConnectFailure);
                if (token == null || !server.Tokens.Contains(token))
                    throw new UnauthorizedAccessException("The token is not valid on this recording server.");
                return server.RecorderStatuses.First(r => SameAddress(r.WebServerUri));
            });
        }

        private RecorderStatus Session(string token, Guid sessionId)
        {
            var status = Status(token);
            if (!status.Sessions.Contains(sessionId))
                throw new InvalidOperationException("No status session " + sessionId + ".");
            return status;
        }

        private bool SameAddress(string webServerUri) =>
            Uri.TryCreate(webServerUri, UriKind.Absolute, out Uri other) && Uri.Compare(other, uri,
                UriComponents.SchemeAndServer | UriComponents.Path, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;
    }
}
