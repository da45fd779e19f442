// Stand-in for the VideoOS.Platform namespace of the video management server's SDK (see VmsServers.cs):
// the logged-in site's identity (Configuration, FQID, ServerId), its licence and the site item.
using System;
using System.Collections.Generic;
using System.Linq;
using VideoOS.StandIn;

namespace VideoOS.Platform
{
    public enum FolderType
    {
        No,
    }

    /// <summary>Kinds of items an FQID can name.</summary>
    public static class Kind
    {
        public static readonly Guid TriggerEvent = new Guid("0fcb1955-0e80-4fd4-a78a-3a5a4ab5cce3");
    }

    /// <summary>Fully qualified id of an item: its server, parent, own id, folder type and kind.</summary>
    public class FQID
    {
        public FQID(ServerId serverId, Guid parentId, Guid objectId, FolderType folderType, Guid kind)
        {
            ServerId = serverId;
            ParentId = parentId;
            ObjectId = objectId;
            FolderType = folderType;
            Kind = kind;
        }

        public ServerId ServerId { get; }
        public Guid ParentId { get; }
        public Guid ObjectId { get; }
        public FolderType FolderType { get; }
        public Guid Kind { get; }
    }

    /// <summary>A management server the SDK is logged in to.</summary>
    public class ServerId
    {
        internal ServerId(Guid id, Uri uri, string serverType, UserContext userContext)
        {
            Id = id;
            Uri = uri;
            ServerType = serverType;
            UserContext = userContext;
        }

        public Guid Id { get; }
        public Uri Uri { get; }
        public string ServerType { get; }
        public string ServerHostname => Uri.Host;
        public UserContext UserContext { get; }
    }

    public class UserContext
    {
        internal UserContext(IEnumerable<Login.LoginSettings> loginSettings) => LoginSettings = loginSettings.ToList();

        public List<Login.LoginSettings> LoginSettings { get; }
    }

    /// <summary>The SDK's configuration: which site it is logged in to.</summary>
    public class Configuration
    {
        public static Configuration Instance { get; } = new Configuration();

        /// <summary>The site logged in to last, or null before a login.</summary>
        public FQID ServerFQID => SDK.Environment.CurrentLogin?.FQID;
    }

    /// <summary>Present from SDK Initialize until UnInitialize.</summary>
    public class EnvironmentManager
    {
        public static EnvironmentManager Instance { get; internal set; }

        /// <summary>The licence of the site logged in to.</summary>
        public SystemLicense SystemLicense
        {
            get
            {
                var server = SDK.Environment.CurrentServer();
                return new SystemLicense { SLC = server.LicenseSlc, Expire = server.LicenseExpire };
            }
        }
    }

    public class SystemLicense
    {
        public string SLC { get; internal set; }
        public DateTime Expire { get; internal set; }
    }

    /// <summary>An item read from the server, with its properties.</summary>
    public class Item
    {
        internal Item(Dictionary<string, string> properties) => Properties = properties;

        public Dictionary<string, string> Properties { get; }
    }
}
