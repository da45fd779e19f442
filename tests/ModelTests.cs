using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Valrator.Libraries.Model;
using Xunit;

namespace Valrator.Tests
{
    public class ModelTests
    {
        [Theory]
        [InlineData(MatchType.All, false)] // the unit lacks tag 2
        [InlineData(MatchType.Any, true)]  // the unit has tag 1
        [InlineData(MatchType.None, false)] // tag 1 is on the unit
        public void AlertProfile_MatchesAlert_AppliesTagMatchType(MatchType matchType, bool expected)
        {
            var profile = new AlertProfile
            {
                Enabled = true,
                MatchType = matchType,
                AlertTypes = new List<AlertType> { AlertType.DiskHealth },
                Locations = new List<Location>(),
                Tags = new List<Tag> { new Tag { TagId = 1 }, new Tag { TagId = 2 } },
            };
            var unit = new Unit { Tags = new List<Tag> { new Tag { TagId = 1 } } };
            var alert = new Alert { AlertTypeId = AlertType.DiskHealth.AlertTypeId };

            Assert.Equal(expected, profile.MatchesAlert(alert, unit));
            // Another alert type never matches a profile that lists types.
            Assert.False(profile.MatchesAlert(new Alert { AlertTypeId = AlertType.RaidHealth.AlertTypeId }, unit));
        }

        [Fact]
        public void AlertType_Catalogue_ListsEveryTypeOnceAndLooksUpById()
        {
            var all = AlertType.GetAllAlertTypes();

            Assert.Equal(Enumerable.Range(1, 35).Select(i => (long)i), all.Select(t => t.AlertTypeId).OrderBy(i => i));
            Assert.All(all, t => Assert.Equal(t.Name, AlertType.GetAlertType(t.AlertTypeId).Name));
            Assert.Null(AlertType.GetAlertType(0));
            Assert.Equal(AlertType.Categories.OnlineOffline, new Alert { AlertTypeId = 1 }.AlertTypeCategory);
        }

        [Fact]
        public void CsvColumn_EscapeValue_QuotesOnlyWhenNeeded()
        {
            Assert.Equal("plain", CsvColumn<string>.EscapeValue(" plain "));
            Assert.Equal("\"He said \"\"hi\"\", ok\"", CsvColumn<string>.EscapeValue("He said \"hi\", ok"));
            // An already quoted value is not quoted twice.
            Assert.Equal("\"a,b\"", CsvColumn<string>.EscapeValue("\"a,b\""));
            Assert.Equal("\"x,y\"", new CsvColumn<string>("H", s => s + ",y").Format("x"));
        }

        [Fact]
        public void Unit_WithSwitch_SurvivesJsonRoundTripAndClone()
        {
            var unit = new Unit
            {
                UnitKey = "SN1", Name = "Unit 1", Manufacturer = "M", ModelName = "Model", SerialNumber = "SN1",
                Type = UnitType.Later_2023, SwitchType = SwitchType.Managed, MachineName = "host", OperatingSystem = "OS",
                TimeZone = "UTC", Bios = "1.0",
                Memory = new Memory { MemoryKey = "mem", Name = "Memory", Capacity = 1024, Quantity = 1 },
                PowerSupplies = new List<PowerSupply>(), Disks = new List<Disk>(), Volumes = new List<Volume>(),
                Switch = new Switch
                {
                    SwitchKey = "Switch", Name = "8 Port Switch", Status = SwitchStatus.Warning, Ports = 8,
                    SerialNumber = "SW1", IsLicensed = true, CameraDefenseStatus = new CameraDefenseStatus(),
                    LldpNeighborsTable = new[] { new LldpNeighborsTableEntry { ArrivalPortIndex = 3, MacAddress = "001122334455" } },
                },
            };

            var copy = JsonConvert.DeserializeObject<Unit>(JsonConvert.SerializeObject(unit));

            Assert.Equal(UnitType.Later_2023, copy.Type);
            Assert.Equal(SwitchStatus.Warning, copy.Switch.Status);
            Assert.Equal("SW1", copy.Switch.SerialNumber);
            Assert.True(copy.Switch.IsLicensed);
            Assert.Equal(3u, copy.Switch.LldpNeighborsTable.Single().ArrivalPortIndex);

            // Clone gives the copy its own switch, so a status change on it leaves the source.
            var clone = unit.Clone();
            clone.Switch.Status = SwitchStatus.Offline;
            Assert.Equal(SwitchStatus.Warning, unit.Switch.Status);
            Assert.Contains("[Licensed: True]", unit.ToPrettyString());
        }

        [Fact]
        public void AccountSubscription_IsValidAndIsPaid_FollowTypeAndStatus()
        {
            Assert.True(new AccountSubscription { Type = AccountSubscriptionType.Monitor, Status = AccountSubscriptionStatus.Expiring }.IsValid);
            Assert.False(new AccountSubscription { Type = AccountSubscriptionType.None, Status = AccountSubscriptionStatus.Active }.IsValid);
            Assert.False(new AccountSubscription { Type = AccountSubscriptionType.Manage }.IsValid);
            Assert.True(new AccountSubscription { Type = AccountSubscriptionType.Manage }.IsPaid);
            // A new alert is open until it is closed.
            Assert.True(new Alert().IsOpen);
            Assert.False(new Alert { Status = AlertStatus.Closed }.IsOpen);
        }

        [Fact]
        public void AppState_EveryGateOpensDuringTheStartSequence()
        {
            // The states MonitorAgent sets while it starts, in order.
            var started = new[] { AppState.Starting, AppState.SettingsStarted, AppState.ClientsStarting, AppState.ClientsStarted,
                AppState.ServicesStarting, AppState.ServicesStarted, AppState.Running };
            Assert.Equal(started.OrderBy(s => s).ToArray(), started);

            // A service waiting for appState >= gate starts when the first of them reaches it.
            AppState OpensAt(AppState gate) => started.FirstOrDefault(s => s >= gate);
            Assert.Equal(AppState.SettingsStarted, OpensAt(AppState.Initialized));
            Assert.Equal(AppState.ClientsStarting, OpensAt(AppState.Authenticating));
            Assert.Equal(AppState.ClientsStarting, OpensAt(AppState.ApiUnitRegistered));
            Assert.Equal(AppState.ClientsStarted, OpensAt(AppState.Started));
            Assert.All(new[] { AppState.Connected, AppState.Configured, AppState.XStreamInitialized, AppState.WaitingForFailover,
                AppState.UnitSetup, AppState.Shutdown }, gate => Assert.Equal(AppState.ServicesStarted, OpensAt(gate)));
            Assert.True(AppState.Stopping > AppState.Running);
        }
    }
}
