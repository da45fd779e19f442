using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Valrator.Libraries.Model;
using Xunit;

namespace Valrator.Tests
{
    /// <summary>
    /// Each test builds its own model objects, so these tests share no state and need no fixture.
    /// </summary>
    public class ModelTests
    {
        /// <summary>
        /// The profile carries tags 1 and 2 and the unit only tag 1. All needs both tags, Any needs
        /// one shared tag, and None needs no shared tag.
        /// </summary>
        [Theory]
        [InlineData(MatchType.All, false)] // the unit lacks tag 2
        [InlineData(MatchType.Any, true)]  // the unit has tag 1
        [InlineData(MatchType.None, false)] // tag 1 is on the unit
        public void AlertProfile_MatchesAlert_AppliesTagMatchType(MatchType matchType, bool expected)
        {
            // Locations is empty, yet the Any case expects a match, so an empty location list does
            // not stop a match here.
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

            // Ids must run from 1 to 35 with no gap or repeat. Sorting makes the catalogue order
            // irrelevant. A new alert type must raise the 35.
            Assert.Equal(Enumerable.Range(1, 35).Select(i => (long)i), all.Select(t => t.AlertTypeId).OrderBy(i => i));
            Assert.All(all, t => Assert.Equal(t.Name, AlertType.GetAlertType(t.AlertTypeId).Name));
            // An unknown id gives null, not an exception.
            Assert.Null(AlertType.GetAlertType(0));
            Assert.Equal(AlertType.Categories.OnlineOffline, new Alert { AlertTypeId = 1 }.AlertTypeCategory);
        }

        [Fact]
        public void CsvColumn_EscapeValue_QuotesOnlyWhenNeeded()
        {
            // A value with nothing to escape comes back trimmed and unquoted.
            Assert.Equal("plain", CsvColumn<string>.EscapeValue(" plain "));
            // The comma forces quoting, and each inner quote is doubled: He said "hi", ok becomes
            // "He said ""hi"", ok".
            Assert.Equal("\"He said \"\"hi\"\", ok\"", CsvColumn<string>.EscapeValue("He said \"hi\", ok"));
            // An already quoted value is not quoted twice.
            Assert.Equal("\"a,b\"", CsvColumn<string>.EscapeValue("\"a,b\""));
            // The selector runs before escaping. "x" becomes "x,y", which holds a comma and so is
            // quoted.
            Assert.Equal("\"x,y\"", new CsvColumn<string>("H", s => s + ",y").Format("x"));
        }
    }
}
