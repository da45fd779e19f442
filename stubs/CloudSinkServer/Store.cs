// Stand-in server for the cloud and sink APIs (see CloudSinkServer.csproj): the in-memory state, seeded from
// cloudsink-seed.json, and the bearer tokens it has issued. Callers hold the lock (the Store object) around use.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace CloudSinkServer
{
    public class Store
    {
        private class Token
        {
            public string Api, Subject;
            public DateTime Expires;
        }

        private readonly Dictionary<string, Token> _tokens = new Dictionary<string, Token>();

        public JObject State { get; }
        public Uri SinkUri { get; }

        /// <summary>APIs that answer 503 to everything (a stand-in switch for tests).</summary>
        public HashSet<string> Unavailable { get; } = new HashSet<string>();

        public Store(JObject seed, Uri sinkUri)
        {
            State = seed;
            SinkUri = sinkUri;
        }

        public JArray List(string name) => (JArray)(State[name] ?? (State[name] = new JArray()));

        public long NextId(string list, string idName) => List(list).Select(item => (long)item[idName]).DefaultIfEmpty(0).Max() + 1;

        public TimeSpan TokenLifetime => TimeSpan.FromMinutes((double?)State["tokenLifetimeMinutes"] ?? 60);

        /// <summary>Issues a token in the shape of an OAuth password-grant answer.</summary>
        public JObject IssueToken(string api, string subject)
        {
            var issued = DateTime.UtcNow;
            var token = new Token { Api = api, Subject = subject, Expires = issued + TokenLifetime };
            var accessToken = Guid.NewGuid().ToString("N");
            _tokens[accessToken] = token;
            return new JObject
            {
                ["access_token"] = accessToken,
                ["token_type"] = "bearer",
                ["expires_in"] = (long)TokenLifetime.TotalSeconds,
                [".issued"] = issued,
                [".expires"] = token.Expires
            };
        }

        /// <summary>The subject of a current token of this API, else null.</summary>
        public string CheckToken(string api, string accessToken)
        {
            return _tokens.TryGetValue(accessToken, out var token) && token.Api == api && token.Expires > DateTime.UtcNow ? token.Subject : null;
        }

        public void RevokeToken(string accessToken) => _tokens.Remove(accessToken);

        // ---- cloud: users and the accounts they may see

        public JObject User(string email) => List("users").Cast<JObject>().FirstOrDefault(u => string.Equals((string)u["email"], email, StringComparison.OrdinalIgnoreCase));

        public JObject Account(long accountId) => List("accounts").Cast<JObject>().FirstOrDefault(a => (long)a["accountId"] == accountId);

        /// <summary>The user's own account and the accounts it provides for (providerAccountId).</summary>
        public List<long> VisibleAccountIds(string email)
        {
            var own = (long)User(email)["accountId"];
            return List("accounts").Where(a => (long)a["accountId"] == own || (long?)a["providerAccountId"] == own).Select(a => (long)a["accountId"]).ToList();
        }

        /// <summary>The account as answered: its subscription is unpaid (type None) unless one was set.</summary>
        public JObject AccountView(JObject account)
        {
            var view = (JObject)account.DeepClone();
            if (view["subscription"] == null || view["subscription"].Type == JTokenType.Null)
                view["subscription"] = new JObject { ["accountId"] = account["accountId"], ["type"] = 0, ["status"] = 0 };
            return view;
        }

        /// <summary>The account with its locations, tags and units.</summary>
        public JObject AccountData(JObject account)
        {
            var view = AccountView(account);
            var id = (long)account["accountId"];
            view["locations"] = new JArray(List("locations").Where(l => (long)l["accountId"] == id).Select(l => l.DeepClone()));
            view["tags"] = new JArray(List("tags").Where(t => (long)t["accountId"] == id).Select(t => t.DeepClone()));
            view["units"] = new JArray(List("units").Cast<JObject>().Where(u => (long)u["accountId"] == id).Select(UnitView));
            return view;
        }

        // ---- units, shared by the cloud (registration) and the sink (the unit's own calls)

        public JObject Unit(string idOrKey)
        {
            return List("units").Cast<JObject>().FirstOrDefault(u => long.TryParse(idOrKey, out var id) && (long)u["unitId"] == id
                || string.Equals((string)u["unitKey"], idOrKey, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The unit as answered: the unit data it last sent, with the registration fields over it.</summary>
        public JObject UnitView(JObject unit)
        {
            var view = unit["unit"] is JObject data ? (JObject)data.DeepClone() : new JObject();
            foreach (var name in new[] { "unitId", "unitKey", "name", "modelName", "accountId", "locationId", "tagIds", "pingTimestamp" })
                view[name] = unit[name]?.DeepClone();
            view["serialNumber"] = unit["unitKey"];
            var account = Account((long)unit["accountId"]);
            view["accountName"] = account?["name"];
            return view;
        }

        /// <summary>Registers a unit (or moves a registered one) into an account; answers the sink API address.</summary>
        public JObject RegisterUnit(string serialNumber, string modelName, string name, long accountId, long? userId, JToken unitData)
        {
            var unit = Unit(serialNumber);
            if (unit == null)
            {
                var unitId = NextId("units", "unitId");
                unit = new JObject { ["unitId"] = unitId, ["unitKey"] = serialNumber };
                unit["fields"] = new JObject
                {
                    ["unitFieldId"] = unitId,
                    ["unitKey"] = serialNumber,
                    ["unitId"] = unitId,
                    ["unitModel"] = modelName,
                    ["unitSerial"] = serialNumber,
                    ["registrationUserId"] = userId,
                    ["registrationTimestamp"] = DateTime.UtcNow
                };
                List("units").Add(unit);
            }
            unit["modelName"] = modelName;
            unit["name"] = name ?? (string)unit["name"] ?? serialNumber;
            unit["accountId"] = accountId;
            if (unitData != null && unitData.Type == JTokenType.Object)
                unit["unit"] = unitData.DeepClone();
            var fields = (JObject)unit["fields"];
            fields["accountId"] = accountId;
            fields["activationAccountId"] = accountId;
            fields["activationUserId"] = userId;
            fields["activationTimestamp"] = DateTime.UtcNow;
            return unit;
        }
    }
}
