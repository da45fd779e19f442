// Stand-in for WUApiLib, the Windows Update Agent COM API (the interop assembly of wuapi.dll). The
// agent is a Windows host program, so this is a plain stand-in over a small state: the updates this
// "machine" knows of, each marked installed or hidden or not. A test sets
// WindowsUpdateAgentState.Updates; a run points the environment variable WUAPILIB_STATE at a JSON file
// holding a list of UpdateRecord objects (read on every search, so a run can change it). The searcher
// evaluates the criteria the callers pass ("IsInstalled=0 And IsHidden=0": conditions on IsInstalled
// and IsHidden joined by And) against that list.
// Only the members ScanService uses are here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace WUApiLib
{
    /// <summary>One update as the stand-in's state holds it.</summary>
    public class UpdateRecord
    {
        public string UpdateID { get; set; }
        public int RevisionNumber { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public List<string> Categories { get; set; } = new List<string>();
        public List<string> MoreInfoUrls { get; set; } = new List<string>();
        public decimal MaxDownloadSize { get; set; }
        public DateTime LastDeploymentChangeTime { get; set; }
        public List<string> KBArticleIDs { get; set; } = new List<string>();
        public List<string> SecurityBulletinIDs { get; set; } = new List<string>();
        public List<string> SupersededUpdateIDs { get; set; } = new List<string>();
        public string SupportUrl { get; set; }
        public string ReleaseNotes { get; set; }
        public bool IsUninstallable { get; set; }
        public string UninstallationNotes { get; set; }
        public List<string> UninstallationSteps { get; set; } = new List<string>();
        public List<string> Languages { get; set; } = new List<string>();
        public bool IsInstalled { get; set; }
        public bool IsHidden { get; set; }
    }

    /// <summary>The stand-in's state: the updates known to this machine.</summary>
    public static class WindowsUpdateAgentState
    {
        public const string StateFileVariable = "WUAPILIB_STATE";

        /// <summary>Used when WUAPILIB_STATE names no file.</summary>
        public static List<UpdateRecord> Updates { get; set; } = new List<UpdateRecord>();

        internal static List<UpdateRecord> Read()
        {
            string path = Environment.GetEnvironmentVariable(StateFileVariable);
            if (string.IsNullOrEmpty(path))
                return Updates;
            return JsonConvert.DeserializeObject<List<UpdateRecord>>(File.ReadAllText(path)) ?? new List<UpdateRecord>();
        }
    }

    public class UpdateSessionClass
    {
        public IUpdateSearcher CreateUpdateSearcher() => new UpdateSearcher();
    }

    public interface IUpdateSearcher
    {
        /// <summary>False searches the local metadata only; the stand-in's state is that metadata.</summary>
        bool Online { get; set; }

        ISearchResult Search(string criteria);
    }

    public interface ISearchResult
    {
        IUpdateCollection Updates { get; }
    }

    public interface IUpdateCollection : IEnumerable
    {
        int Count { get; }
    }

    public interface IUpdate
    {
        ICategoryCollection Categories { get; }
        IUpdateIdentity Identity { get; }
        string Title { get; }
        string Description { get; }
        IStringCollection MoreInfoUrls { get; }
        decimal MaxDownloadSize { get; }
        DateTime LastDeploymentChangeTime { get; }
        IStringCollection KBArticleIDs { get; }
        IStringCollection SecurityBulletinIDs { get; }
        IStringCollection SupersededUpdateIDs { get; }
        string SupportUrl { get; }
        string ReleaseNotes { get; }
        bool IsUninstallable { get; }
        string UninstallationNotes { get; }
        IStringCollection UninstallationSteps { get; }
        IStringCollection Languages { get; }
    }

    public interface IUpdateIdentity
    {
        string UpdateID { get; }
        int RevisionNumber { get; }
    }

    public interface ICategory
    {
        string Name { get; }
    }

    public interface ICategoryCollection : IEnumerable
    {
    }

    public interface IStringCollection : IEnumerable
    {
    }

    internal class UpdateSearcher : IUpdateSearcher
    {
        /// <summary>WU_E_INVALID_CRITERIA: the search criteria could not be understood.</summary>
        private const int InvalidCriteria = unchecked((int)0x80240032);

        /// <summary>
        /// Online is kept but never read, so every search gives the same result; the real agent
        /// reaches the update service when it is true.
        /// </summary>
        public bool Online { get; set; } = true;

        public ISearchResult Search(string criteria)
        {
            var conditions = ParseCriteria(criteria);
            var found = WindowsUpdateAgentState.Read()
                .Where(record => conditions.All(condition => condition(record)))
                .Select(record => (IUpdate)new Update(record))
                .ToList();
            return new SearchResult(new UpdateCollection(found));
        }

        private static List<Func<UpdateRecord, bool>> ParseCriteria(string criteria)
        {
            var conditions = new List<Func<UpdateRecord, bool>>();
            // Only IsInstalled and IsHidden compared with 0 or 1, joined by And, are accepted, and
            // anything else throws WU_E_INVALID_CRITERIA; the real agent also takes other
            // properties, quoted values and Or.
            foreach (string term in (criteria ?? "").Split(new[] { " And ", " and " }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = term.Split('=');
                if (parts.Length != 2 || !int.TryParse(parts[1].Trim(), out int wanted) || (wanted != 0 && wanted != 1))
                    throw new COMException("Invalid search criteria: " + term, InvalidCriteria);
                bool value = wanted == 1;
                switch (parts[0].Trim())
                {
                    case "IsInstalled":
                        conditions.Add(record => record.IsInstalled == value);
                        break;
                    case "IsHidden":
                        conditions.Add(record => record.IsHidden == value);
                        break;
                    default:
                        throw new COMException("Invalid search criteria: " + term, InvalidCriteria);
                }
            }
            return conditions;
        }
    }

    internal class SearchResult : ISearchResult
    {
        public SearchResult(IUpdateCollection updates) => Updates = updates;

        public IUpdateCollection Updates { get; }
    }

    internal class UpdateCollection : IUpdateCollection
    {
        private readonly List<IUpdate> updates;

        public UpdateCollection(List<IUpdate> updates) => this.updates = updates;

        public int Count => updates.Count;

        public IEnumerator GetEnumerator() => updates.GetEnumerator();
    }

    internal class Update : IUpdate, IUpdateIdentity
    {
        private readonly UpdateRecord record;

        public Update(UpdateRecord record) => this.record = record;

        public ICategoryCollection Categories => new CategoryCollection(record.Categories);
        public IUpdateIdentity Identity => this;
        public string UpdateID => record.UpdateID;
        public int RevisionNumber => record.RevisionNumber;
        public string Title => record.Title;
        public string Description => record.Description;
        public IStringCollection MoreInfoUrls => new StringCollection(record.MoreInfoUrls);
        public decimal MaxDownloadSize => record.MaxDownloadSize;
        public DateTime LastDeploymentChangeTime => record.LastDeploymentChangeTime;
        public IStringCollection KBArticleIDs => new StringCollection(record.KBArticleIDs);
        public IStringCollection SecurityBulletinIDs => new StringCollection(record.SecurityBulletinIDs);
        public IStringCollection SupersededUpdateIDs => new StringCollection(record.SupersededUpdateIDs);
        public string SupportUrl => record.SupportUrl;
        public string ReleaseNotes => record.ReleaseNotes;
        public bool IsUninstallable => record.IsUninstallable;
        public string UninstallationNotes => record.UninstallationNotes;
        public IStringCollection UninstallationSteps => new StringCollection(record.UninstallationSteps);
        public IStringCollection Languages => new StringCollection(record.Languages);
    }

    internal class Category : ICategory
    {
        public Category(string name) => Name = name;

        public string Name { get; }
    }

    internal class CategoryCollection : ICategoryCollection
    {
        private readonly List<ICategory> categories;

        public CategoryCollection(IEnumerable<string> names) =>
            categories = (names ?? Enumerable.Empty<string>()).Select(name => (ICategory)new Category(name)).ToList();

        public IEnumerator GetEnumerator() => categories.GetEnumerator();
    }

    internal class StringCollection : IStringCollection
    {
        private readonly List<string> strings;

        public StringCollection(IEnumerable<string> strings) => this.strings = (strings ?? Enumerable.Empty<string>()).ToList();

        public IEnumerator GetEnumerator() => strings.GetEnumerator();
    }
}
