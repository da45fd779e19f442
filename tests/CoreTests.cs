using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Ninject;
using NLog;
using NLog.Config;
using NLog.Targets;
using PhoneNumbers;
using Valrator.Libraries.Core;
using Valrator.Libraries.Core.Licensing;
using Valrator.Libraries.Core.Services;
using Valrator.Libraries.Core.Settings;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.CoreFramework.Helpers;
using Valrator.Libraries.CoreFramework.Services;
using Valrator.Libraries.Model;
using Xunit;
using Logger = Valrator.Libraries.CoreFramework.Logger;
using LogLevel = Valrator.Libraries.CoreFramework.LogLevel;

namespace Valrator.Tests
{
    /// <summary>
    /// Tests that change NLog's global configuration run in this collection, one at a time.
    /// </summary>
    [CollectionDefinition("NLog")]
    public class NLogCollection
    {
    }

    /// <summary>
    /// Every test here is in the "NLog" collection, so xUnit runs them one after another and the
    /// swap of LogManager.Configuration cannot reach another test's logging.
    /// </summary>
    [Collection("NLog")]
    public class CoreTests
    {
        [Fact]
        public void Logger_WritesEveryLevelNameToFileTarget_AndGetLogFileNameFindsTheFile()
        {
            // A fresh folder per run keeps files from earlier or concurrent runs out of the line
            // count below.
            var dir = Path.Combine(Path.GetTempPath(), "core-tests-" + Guid.NewGuid().ToString("N"));
            var target = new FileTarget("Audit")
            {
                FileName = Path.Combine(dir, "audit-${event-properties:serial}.log"),
                Layout = "${level}|${message}",
                LineEnding = LineEndingMode.CRLF
            };
            var config = new LoggingConfiguration();
            // The rule matches only the logger named "Audit", which Logger.GetLogger("Audit")
            // produces.
            config.AddRule(NLog.LogLevel.Trace, NLog.LogLevel.Fatal, target, "Audit");
            // The configuration is process-wide, so it is kept here and restored in finally.
            var previous = LogManager.Configuration;
            LogManager.Configuration = config;
            try
            {
                var properties = new Dictionary<object, object> { ["serial"] = "S1" };
                var logger = Logger.GetLogger("Audit");
                // Off is a threshold, not a level an entry can carry, so it is left out.
                var levels = Enum.GetValues(typeof(LogLevel)).Cast<LogLevel>().Where(l => l != LogLevel.Off).ToList();
                // Each entry carries serial=S1, so all of them land in audit-S1.log.
                levels.ForEach(level => logger.Log(level, properties, "{0} message", level));
                // This entry has no serial property, so it is written to a different file from the
                // per-level entries. It is read below through the file name built without
                // properties.
                Observable.Return(TimeSpan.FromMinutes(5)).Log(logger, LogLevel.Notice, "every {interval}").Subscribe();
                // Flushed before reading so that buffered writes are on disk.
                LogManager.Flush();

                // Target names match without regard to case; properties fill the file name.
                var file = Logger.GetLogFileName("audit", properties);
                Assert.Equal(Path.Combine(dir, "audit-S1.log"), file);
                var lines = File.ReadAllText(file).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                // Exactly one line per level, because the Observable entry went to the other file.
                Assert.Equal(levels.Count, lines.Length);
                // The library's own levels map onto NLog's: Debug2 is written as Trace, Notice as
                // Info, Exception as Error and Critical as Fatal.
                Assert.Contains("Trace|Debug2 message", lines);
                Assert.Contains("Info|Notice message", lines);
                Assert.Contains("Error|Exception message", lines);
                Assert.Contains("Fatal|Critical message", lines);
                // A TimeSpan of five minutes renders as 00:05:00 in the message.
                Assert.Contains("Info|every 00:05:00", File.ReadAllLines(Logger.GetLogFileName("Audit")));
                // A target that is not configured has no log file (the log endpoints then show none).
                Assert.Null(Logger.GetLogFileName("MonitorCloud"));
            }
            finally
            {
                // Restored before the folder is deleted, so NLog no longer writes there.
                LogManager.Configuration = previous;
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void LicenseFile_RefusesUnsignedAndTamperedFiles()
        {
            var license = new License("Model X", "SN123", new List<string> { Features.Monitor }) { Ports = 8 };
            Assert.Equal("Model X (SN123) - Monitor License (8 ports)", license.Name);

            // Unsigned: the signature is required.
            Assert.Throws<JsonSerializationException>(() => LicenseFile.Deserialize(JsonConvert.SerializeObject(new { license })));

            // Tampered: a signature value that was never made over this licence, beside a public CA
            // certificate of this machine (its private key exists nowhere here).
            var certificate = PublicRsaCertificate();
            // Certificate and signature travel as Base64. The signature is all zero bytes, sized
            // to the key (a 2048-bit key gives 256 bytes), which is the length a real RSA
            // signature over it would have.
            var signature = new Signature("SHA256withRSA", Convert.ToBase64String(certificate.RawData),
                Convert.ToBase64String(new byte[certificate.PublicKey.Key.KeySize / 8]));
            // The round trip shows that a signed file deserializes, and that only Verify refuses
            // it.
            var file = LicenseFile.Deserialize(LicenseFile.Serialize(new LicenseFile(license, signature)));
            var error = Assert.Throws<CryptographicException>(() => LicenseFile.Verify(file));
            Assert.Equal("Unable to verify the license signature.", error.Message);
        }

        [Fact]
        public void HashEngine_HashesPasswordsWithSaltAndTextWithSha256()
        {
            // The digest of "abc" as 64 lowercase hex characters, which is 32 bytes.
            Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", HashEngine.HashSha256("abc"));

            var salt = HashEngine.CreateSalt();
            var hash = HashEngine.HashPassword("secret", salt);
            // The hash length is fixed at 28 characters.
            Assert.Equal(28, hash.Length);
            // The same password and salt always give the same hash, and a new salt gives another.
            Assert.Equal(hash, HashEngine.HashPassword("secret", salt));
            Assert.NotEqual(hash, HashEngine.HashPassword("secret", HashEngine.CreateSalt()));
            // Random passwords contain letters and digits only, at the requested length.
            Assert.Matches("^[A-Za-z0-9]{12}$", HashEngine.CreateRandomPassword(12));
        }

        [Fact]
        public void IPUtility_ConvertsSubnetsAndMacAddresses()
        {
            Assert.Equal(24, IPUtility.SubnetToCidr(IPAddress.Parse("255.255.255.0")));
            // A mask whose one-bits are not contiguous has no prefix length, so it throws.
            Assert.Throws<InvalidOperationException>(() => IPUtility.SubnetToCidr(IPAddress.Parse("255.0.255.0")));

            // Dashes and colons may be mixed in the input.
            var mac = IPUtility.StringToMac("00-25-4C:01:02:0A");
            // MacToString writes colons and uppercase hex.
            Assert.Equal("00:25:4C:01:02:0A", IPUtility.MacToString(mac));
            Assert.Equal("00-25-4C-01-02-0A", mac.ToString("-"));
        }

        [Fact]
        public void PhoneNumberHelper_AcceptsUsAndInternationalNumbersOnly()
        {
            // A US number comes back in international format with its +1 prefix.
            Assert.Equal("+1 650-253-0000", PhoneNumberHelper.ParseNumberDomesticUS("(650) 253-0000"));
            // Without a country code only the US reading applies.
            Assert.Null(PhoneNumberHelper.ParseNumberInternational("650 253 0000"));

            var util = PhoneNumberUtil.GetInstance();
            // An example number from the phone library's own metadata, in E.164, serves as a valid
            // non-US number.
            Assert.True(PhoneNumberHelper.PhoneNumberIsValid(util.Format(util.GetExampleNumber("GB"), PhoneNumberFormat.E164)));
            Assert.False(PhoneNumberHelper.PhoneNumberIsValid("not a number"));
        }

        [Fact]
        public void ServiceHost_StartsReloadsAndStopsTheComponentTree()
        {
            var host = new TestHost();
            host.StartHost();
            var component = host.Component;

            Assert.Equal(StatusLevel.Running, component.Status);
            // The child's hooks run between the parent's "-ing" and "-ed" hooks. The child
            // overrides no "initialized" or "started" hook, so none is logged for it.
            Assert.Equal(new[] { "initializing", "child initializing", "initialized", "starting", "child starting", "started" }, component.Calls);

            component.Calls.Clear();
            component.Reload();
            Assert.Equal(StatusLevel.Running, component.Status);
            Assert.Equal(new[] { "reloading", "child reloading", "reloaded" }, component.Calls);

            component.Calls.Clear();
            // The token is taken before stopping, because afterwards the host has dropped the
            // component.
            var cancelToken = component.CancelToken;
            host.StopHost();
            Assert.Equal(new[] { "stopping", "child stopping", "stopped" }, component.Calls);
            Assert.True(cancelToken.IsCancellationRequested);
            Assert.True(component.IsDisposed);
            Assert.Null(host.Component);
        }

        [Fact]
        public void CoreNinjectModule_InjectsLoggersAndOneAppStateService()
        {
            var released = false;
            using (var kernel = new StandardKernel(new CoreNinjectModule()))
            {
                var service = kernel.Get<ProbeService>();
                // The constructor and a direct request both get the same IAppStateService
                // instance.
                Assert.Same(service.AppStateService, kernel.Get<IAppStateService>());
                Assert.NotNull(service.MelLogger);

                var states = new List<AppState>();
                service.AppStateService.PropertyChanged += (sender, e) => states.Add(service.AppStateService.AppState);
                service.AppStateService.SetAppState(AppState.Starting);
                // Setting the state it already has raises no PropertyChanged.
                service.AppStateService.SetAppState(AppState.Starting);
                service.AppStateService.SetAppState(AppState.Stopping);
                Assert.Equal(new List<AppState> { AppState.Starting, AppState.Stopping }, states);

                var changed = new List<string>();
                service.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
                service.Value = 1;
                // An unchanged value raises no notification either.
                service.Value = 1;
                Assert.Equal(new[] { nameof(ProbeService.Value) }, changed);

                // Whatever Track registers is disposed together with the service.
                service.Track(Disposable.Create(() => released = true));
                service.Dispose();
                Assert.True(service.IsDisposed);
            }

            // This is checked again after the kernel itself is disposed.
            Assert.True(released);
        }

        private static X509Certificate2 PublicRsaCertificate()
        {
            // The folder of a Debian-style system's CA bundle, with one PEM certificate per file.
            foreach (var path in Directory.GetFiles("/etc/ssl/certs", "*.pem"))
            {
                // Joins the Base64 lines between the first BEGIN and END markers into the
                // certificate's DER body.
                var base64 = string.Concat(File.ReadAllLines(path).SkipWhile(l => !l.StartsWith("-----BEGIN")).Skip(1).TakeWhile(l => !l.StartsWith("-----END")));
                var certificate = new X509Certificate2(Convert.FromBase64String(base64));
                // Keeps the first certificate whose key algorithm is RSA and skips the others.
                if (certificate.PublicKey.Oid.Value == "1.2.840.113549.1.1.1")
                {
                    return certificate;
                }
            }

            throw new InvalidOperationException("No RSA CA certificate in /etc/ssl/certs.");
        }

        public class ProbeService : FrameworkServiceModelBase
        {
            private int _value;

            public ProbeService(Logger logger, ILogger<ProbeService> melLogger, IAppStateService appStateService)
                : base(logger)
            {
                MelLogger = melLogger;
                AppStateService = appStateService;
            }

            public ILogger<ProbeService> MelLogger { get; }

            public IAppStateService AppStateService { get; }

            public int Value { get => _value; set => SetProperty(ref _value, value); }

            public void Track(IDisposable disposable) => RegisterForDispose(disposable);
        }

        public class LifecycleComponent : ValratorComponent
        {
            public LifecycleComponent()
                : base("Lifecycle")
            {
                // The child writes to the parent's list, so a single list records the order of
                // both.
                AddChild(new ChildComponent(Calls));
            }

            public List<string> Calls { get; } = new List<string>();

            protected override void OnInitializing() => Calls.Add("initializing");
            protected override void OnInitialized() => Calls.Add("initialized");
            protected override void OnStarting() => Calls.Add("starting");
            protected override void OnStarted() => Calls.Add("started");
            protected override void OnReloading() => Calls.Add("reloading");
            protected override void OnReloaded() => Calls.Add("reloaded");
            protected override void OnStopping() => Calls.Add("stopping");
            protected override void OnStopped() => Calls.Add("stopped");
        }

        public class ChildComponent : ValratorComponent
        {
            private readonly List<string> _calls;

            public ChildComponent(List<string> calls)
                : base("Child")
            {
                _calls = calls;
            }

            protected override void OnInitializing() => _calls.Add("child initializing");
            protected override void OnStarting() => _calls.Add("child starting");
            protected override void OnReloading() => _calls.Add("child reloading");
            protected override void OnStopping() => _calls.Add("child stopping");
        }

        private class TestHost : ServiceBaseEx<LifecycleComponent>
        {
            /// <summary>
            /// Starts with no command-line arguments.
            /// </summary>
            public void StartHost() => OnStart(new string[0]);

            public void StopHost() => OnStop();
        }
    }
}
