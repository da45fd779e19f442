// Stand-in server for the cloud and sink APIs (see CloudSinkServer.csproj): the routes of each API, answered
// from the Store. Paths are the ones the Valrator.Libraries.WebApi clients call.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace CloudSinkServer
{
    public static class Apis
    {
        /// <summary>The token endpoint of the cloud and sink APIs: an OAuth password grant.</summary>
        public const string TokenPath = "token";

        public static void Register(StandInServer server)
        {
            var store = server.Store;
            RegisterStandIn(server, store);
            RegisterCloud(server, store);
            RegisterSink(server, store);
            RegisterCylance(server, store);
            RegisterRecaptcha(server, store);
        }

        /// <summary>The stand-in's own switch, for tests: an API unavailable (503).</summary>
        private static void RegisterStandIn(StandInServer server, Store store)
        {
            server.Map(null, "PUT", "stand-in/unavailable/{api}/{on}", c =>
            {
                if (bool.Parse(c["on"])) store.Unavailable.Add(c["api"]); else store.Unavailable.Remove(c["api"]);
                return Answer.Empty();
            }, anonymous: true);
        }

        private static Answer Version(Store store, string api) => Answer.Ok(store.State["versions"][api].DeepClone());

        private static void RegisterCloud(StandInServer server, Store store)
        {
            const string api = StandInServer.Cloud;

            server.Map(api, "POST", TokenPath, c =>
            {
                var form = c.Form();
                var user = store.User(form["username"]);
                if (form["grant_type"] != "password" || user == null || user["password"] == null || (string)user["password"] != form["password"])
                    return Answer.Ok(new JObject { ["error"] = "invalid_grant", ["error_description"] = "The user name or password is incorrect." }).WithStatus(400);
                return Answer.Ok(store.IssueToken(api, (string)user["email"]));
            }, anonymous: true);
            server.Map(api, "GET", "api/version", c => Version(store, api), anonymous: true);
            MapLogout(server, store, api, "api/users/logout");

            // accounts
            Func<Call, long, JObject> visibleAccount = (c, id) => store.VisibleAccountIds(c.Subject).Contains(id) ? store.Account(id) : null;
            Func<Call, long> ownAccount = c => (long)store.User(c.Subject)["accountId"];
            server.Map(api, "GET", "api/accounts", c => Answer.Ok(new JArray(store.VisibleAccountIds(c.Subject).Select(id => store.AccountView(store.Account(id))))));
            server.Map(api, "GET", "api/accounts/current", c => Answer.Ok(store.AccountView(store.Account(ownAccount(c)))));
            server.Map(api, "GET", "api/accounts/current/data", c => Answer.Ok(store.AccountData(store.Account(ownAccount(c)))));
            server.Map(api, "GET", "api/accounts/{id}", c => Found(visibleAccount(c, c.Long("id")), store.AccountView, "account"));
            server.Map(api, "GET", "api/accounts/{id}/data", c => Found(visibleAccount(c, c.Long("id")), store.AccountData, "account"));
            server.Map(api, "PUT", "api/accounts/data", c =>
            {
                // A null body asks for every account the user may see.
                var visible = store.VisibleAccountIds(c.Subject);
                var ids = c.Json()?.ToObject<List<long>>() ?? visible;
                return Answer.Ok(new JArray(ids.Where(visible.Contains).Select(id => store.AccountData(store.Account(id)))));
            });

            // locations, tags, users: of every visible account, or of one
            foreach (var list in new[] { "locations", "tags" })
            {
                server.Map(api, "GET", "api/" + list, c => Answer.Ok(ByAccount(store, list, store.VisibleAccountIds(c.Subject))));
                server.Map(api, "GET", "api/" + list + "/account/{id}", c => visibleAccount(c, c.Long("id")) == null
                    ? Answer.Error(404, "The account was not found.") : Answer.Ok(ByAccount(store, list, new List<long> { c.Long("id") })));
            }
            Func<JArray, JArray> withoutPasswords = users => { foreach (var u in users) ((JObject)u).Remove("password"); return users; };
            server.Map(api, "GET", "api/users", c => Answer.Ok(withoutPasswords(ByAccount(store, "users", store.VisibleAccountIds(c.Subject)))));
            server.Map(api, "GET", "api/users/current", c => Answer.Ok(withoutPasswords(new JArray(store.User(c.Subject).DeepClone()))[0]));
            server.Map(api, "GET", "api/users/{id}", c => visibleAccount(c, c.Long("id")) == null
                ? Answer.Error(404, "The account was not found.") : Answer.Ok(withoutPasswords(ByAccount(store, "users", new List<long> { c.Long("id") }))));

            // units
            Func<Call, string, JObject> visibleUnit = (c, idOrKey) =>
            {
                var unit = store.Unit(idOrKey);
                return unit != null && store.VisibleAccountIds(c.Subject).Contains((long)unit["accountId"]) ? unit : null;
            };
            Func<Call, JObject> unitOfAccount = c =>
            {
                var unit = visibleUnit(c, c["unit"]);
                return unit != null && (long)unit["accountId"] == c.Long("account") ? unit : null;
            };
            server.Map(api, "POST", "api/units/register", c =>
            {
                var dto = (JObject)c.Json();
                if (dto == null || string.IsNullOrEmpty((string)dto["serialNumber"]) || string.IsNullOrEmpty((string)dto["modelName"]))
                    return Answer.Error(400, "The serial number and model name must be specified.");
                var accountId = (long?)dto["accountId"] ?? ownAccount(c);
                if (!store.VisibleAccountIds(c.Subject).Contains(accountId))
                    return Answer.Error(403, "The user may not register units in this account.");
                var existing = store.Unit((string)dto["serialNumber"]);
                if (existing != null && !store.VisibleAccountIds(c.Subject).Contains((long)existing["accountId"]))
                    return Answer.Error(409, "The unit is registered to another account.");
                var unit = store.RegisterUnit((string)dto["serialNumber"], (string)dto["modelName"], (string)dto["name"], accountId, (long)store.User(c.Subject)["userId"], dto["unit"]);
                ApplyUpdate(store, unit, dto);
                return Answer.Ok(new JObject { ["value"] = store.SinkUri.ToString() });
            });
            server.Map(api, "POST", "api/units/register/assembly", c =>
            {
                var dto = (JObject)c.Json();
                var data = dto?["unit"] as JObject;
                var resellerId = (long?)dto?["resellerId"] ?? -1;
                if (data == null || string.IsNullOrEmpty((string)data["serialNumber"]))
                    return Answer.Error(400, "The unit must be specified.");
                if (!store.VisibleAccountIds(c.Subject).Contains(resellerId))
                    return Answer.Error(403, "The user may not register units in this account.");
                store.RegisterUnit((string)data["serialNumber"], (string)data["modelName"], (string)data["name"], resellerId, (long)store.User(c.Subject)["userId"], data);
                return Answer.Ok(new JObject { ["value"] = store.SinkUri.ToString() });
            });
            server.Map(api, "PUT", "api/units/vms-services/accounts", c =>
            {
                var visible = store.VisibleAccountIds(c.Subject);
                var ids = c.Json()?.ToObject<List<long>>() ?? visible;
                return Answer.Ok(new JArray(store.List("units").Where(u => ids.Contains((long)u["accountId"]) && visible.Contains((long)u["accountId"]))
                    .Select(u => new JObject { ["accountId"] = u["accountId"], ["unitId"] = u["unitId"], ["unitKey"] = u["unitKey"], ["vmsServices"] = u["unit"]?["vmsServices"]?.DeepClone() ?? new JArray() })));
            });
            server.Map(api, "GET", "api/units", c => Answer.Ok(new JArray(store.List("units").Cast<JObject>()
                .Where(u => store.VisibleAccountIds(c.Subject).Contains((long)u["accountId"])).Select(store.UnitView))));
            server.Map(api, "GET", "api/units/account/{id}", c => visibleAccount(c, c.Long("id")) == null ? Answer.Error(404, "The account was not found.")
                : Answer.Ok(new JArray(store.List("units").Cast<JObject>().Where(u => (long)u["accountId"] == c.Long("id")).Select(store.UnitView))));
            server.Map(api, "GET", "api/units/{unit}", c => Found(visibleUnit(c, c["unit"]), store.UnitView, "unit"));
            server.Map(api, "GET", "api/units/{unit}/account/{account}", c => Found(unitOfAccount(c), store.UnitView, "unit"));
            server.Map(api, "GET", "api/units/{unit}/fields", c => Found(visibleUnit(c, c["unit"]), u => (JObject)u["fields"].DeepClone(), "unit"));
            server.Map(api, "GET", "api/units/{unit}/account/{account}/fields", c => Found(unitOfAccount(c), u => (JObject)u["fields"].DeepClone(), "unit"));
            server.Map(api, "PUT", "api/units/{unit}", c => Update(store, c, visibleUnit(c, c["unit"])));
            server.Map(api, "PUT", "api/units/{unit}/account/{account}", c => Update(store, c, unitOfAccount(c)));
            server.Map(api, "DELETE", "api/units/{unit}", c => Delete(store, visibleUnit(c, c["unit"])));
            server.Map(api, "DELETE", "api/units/{unit}/account/{account}", c => Delete(store, unitOfAccount(c)));
            server.Map(api, "PUT", "api/units/{unit}/warranty", c => Warranty(c, visibleUnit(c, c["unit"])));
            server.Map(api, "PUT", "api/units/{unit}/account/{account}/warranty", c => Warranty(c, unitOfAccount(c)));

            // setup: registration of a unit with a new account, and the application files; no sign-in
            server.Map(api, "POST", "api/setup/register", c =>
            {
                var dto = (JObject)c.Json();
                var result = new JObject { ["unitModelName"] = dto?["unitModelName"], ["unitSerialNumber"] = dto?["unitSerialNumber"], ["success"] = false, ["errors"] = new JArray() };
                var account = dto?["registrationAccount"] as JObject;
                var user = dto?["registrationUser"] as JObject;
                if (string.IsNullOrEmpty((string)dto?["unitSerialNumber"]) || string.IsNullOrEmpty((string)dto?["unitModelName"]))
                    ((JArray)result["errors"]).Add("The unit serial number and model name must be specified.");
                if (string.IsNullOrEmpty((string)account?["name"]) || string.IsNullOrEmpty((string)user?["email"]))
                    ((JArray)result["errors"]).Add("The registration account name and user email must be specified.");
                else if (store.User((string)user["email"]) != null)
                    ((JArray)result["errors"]).Add("A user with this email already exists.");
                if (store.Unit((string)dto?["unitSerialNumber"] ?? "") != null)
                    ((JArray)result["errors"]).Add("The unit is already registered.");
                if (((JArray)result["errors"]).Count > 0)
                    return Answer.Ok(result);

                var accountId = store.NextId("accounts", "accountId");
                var userId = store.NextId("users", "userId");
                store.List("accounts").Add(new JObject { ["accountId"] = accountId, ["name"] = account["name"], ["type"] = 1, ["status"] = 1, ["primaryUserId"] = userId });
                // The new user has no password until they set one, so it can't sign in yet.
                store.List("users").Add(new JObject { ["userId"] = userId, ["accountId"] = accountId, ["email"] = user["email"], ["firstName"] = user["firstName"], ["lastName"] = user["lastName"] });
                var unit = store.RegisterUnit((string)dto["unitSerialNumber"], (string)dto["unitModelName"], null, accountId, userId, null);
                result["registeredAccount"] = store.AccountView(store.Account(accountId));
                result["unitfields"] = unit["fields"].DeepClone();
                result["success"] = true;
                return Answer.Ok(result);
            }, anonymous: true);
            RegisterSetup(server, store, api, anonymous: true);
        }

        private static void RegisterSetup(StandInServer server, Store store, string api, bool anonymous)
        {
            var setup = (JObject)store.State["setup"];
            server.Map(api, "GET", "api/setup", c => Answer.Ok(new JObject { ["version"] = setup["version"], ["appFiles"] = AppFiles(setup) }), anonymous);
            server.Map(api, "GET", "api/setup/version", c => Answer.Ok(new JObject { ["version"] = setup["version"] }), anonymous);
            server.Map(api, "GET", "api/setup/app-files", c => Answer.Ok(AppFiles(setup)), anonymous);
            server.Map(api, "GET", "api/setup/app-file/{id}", c =>
            {
                var file = setup["appFiles"].FirstOrDefault(f => (string)f["id"] == c["id"]);
                return file == null ? Answer.Error(404, "The application file was not found.") : Answer.File(Convert.FromBase64String((string)file["contentBase64"]), "application/octet-stream");
            }, anonymous);
        }

        private static JArray AppFiles(JObject setup)
        {
            return new JArray(setup["appFiles"].Select(f => { var dto = (JObject)f.DeepClone(); dto.Remove("contentBase64"); return dto; }));
        }

        private static void MapLogout(StandInServer server, Store store, string api, string path)
        {
            server.Map(api, "POST", path, c => { store.RevokeToken(c.AccessToken); return Answer.Empty(200); });
        }

        private static void RegisterSink(StandInServer server, Store store)
        {
            const string api = StandInServer.Sink;

            // A unit signs in with its key and model name.
            server.Map(api, "POST", TokenPath, c =>
            {
                var form = c.Form();
                var unit = form["grant_type"] == "password" ? store.Unit(form["username"] ?? "") : null;
                if (unit == null || !string.Equals((string)unit["unitKey"], form["username"], StringComparison.OrdinalIgnoreCase) || (string)unit["modelName"] != form["password"])
                    return Answer.Ok(new JObject { ["error"] = "invalid_grant", ["error_description"] = "The unit key or model name is incorrect." }).WithStatus(400);
                return Answer.Ok(store.IssueToken(api, (string)unit["unitKey"]));
            }, anonymous: true);
            server.Map(api, "GET", "api/version", c => Version(store, api), anonymous: true);
            MapLogout(server, store, api, "api/unit/logout");

            // Every unit route names the unit, which must be the signed-in one.
            Action<string, string, Func<Call, JObject, Answer>> unitRoute = (method, template, handler) =>
                server.Map(api, method, template, c => string.Equals(c["unitKey"], c.Subject, StringComparison.OrdinalIgnoreCase)
                    ? handler(c, store.Unit(c.Subject)) : Answer.Error(403, "The unit may only act for itself."));

            unitRoute("GET", "api/account/{unitKey}", (c, unit) => Answer.Ok(store.AccountView(store.Account((long)unit["accountId"]))));
            unitRoute("PUT", "api/alert/{unitKey}", (c, unit) =>
            {
                var alert = c.Json() as JObject;
                if (alert == null) return Answer.Error(400, "The alert must be specified.");
                alert["alertId"] = store.NextId("alerts", "alertId");
                alert["unitKey"] = unit["unitKey"];
                store.List("alerts").Add(alert);
                return Answer.Ok(alert);
            });
            // No licence is ever issued by this stand-in.
            unitRoute("GET", "api/license/{unitKey}", (c, unit) => Answer.Error(404, "No license was found for this unit."));
            unitRoute("GET", "api/ping/{unitKey}", (c, unit) =>
            {
                unit["pingTimestamp"] = DateTime.UtcNow;
                return Answer.Ok(new JObject { ["value"] = unit["pingTimestamp"] });
            });
            unitRoute("GET", "api/settings/{unitKey}", (c, unit) =>
            {
                var settings = (JObject)store.State["agentSettings"].DeepClone();
                settings["sinkApiUri"] = store.SinkUri.ToString();
                return Answer.Ok(settings);
            });
            unitRoute("PUT", "api/unit/{unitKey}", (c, unit) =>
            {
                var data = c.Json() as JObject;
                if (data == null) return Answer.Error(400, "The unit must be specified.");
                unit["unit"] = data;
                return Answer.Empty(200);
            });
            unitRoute("GET", "api/unit/{unitKey}/fields", (c, unit) => Answer.Ok(unit["fields"].DeepClone()));

            // manage tasks: an instance per task and unit, started and completed by the unit
            unitRoute("GET", "api/manage/{unitKey}", (c, unit) =>
            {
                var instance = Instances(store, unit).FirstOrDefault(i => (int)i["status"] == 0);
                return instance == null ? Answer.Empty() : Answer.Ok(instance);
            });
            unitRoute("PUT", "api/manage/{unitKey}/start", (c, unit) => ChangeInstance(store, c, unit, instance =>
            {
                instance["status"] = 1;
                instance["startTimestamp"] = DateTime.UtcNow;
            }));
            unitRoute("PUT", "api/manage/{unitKey}/complete", (c, unit) => ChangeInstance(store, c, unit, instance =>
            {
                var status = (int?)c.Json()["status"];
                instance["status"] = status == 3 || status == 4 ? status : 2;
                instance["output"] = c.Json()["output"];
                instance["completeTimestamp"] = DateTime.UtcNow;
            }));
            unitRoute("POST", "api/manage/{unitKey}/uploadFile", (c, unit) => ChangeInstance(store, c, unit, instance =>
            {
                var files = (JArray)(instance["outputFiles"] ?? (instance["outputFiles"] = new JArray()));
                foreach (var file in c.Json()["outputFiles"] ?? new JArray())
                    files.Add(file.DeepClone());
            }));
            unitRoute("GET", "api/manage/{unitKey}/file/{fileId}", (c, unit) =>
            {
                var file = store.List("manageTasks").Where(t => t["unitKeys"].Any(k => (string)k == (string)unit["unitKey"]))
                    .SelectMany(t => t["files"]).FirstOrDefault(f => (long)f["manageTaskFileId"] == c.Long("fileId"));
                return file == null ? Answer.Error(404, "The task file was not found.") : Answer.File(Convert.FromBase64String((string)file["contentBase64"]), (string)file["contentType"]);
            });

            RegisterSetup(server, store, api, anonymous: false);
        }

        /// <summary>The unit's task instances, made on first sight from the tasks that name the unit.</summary>
        private static List<JObject> Instances(Store store, JObject unit)
        {
            var instances = store.List("manageTaskInstances");
            foreach (var task in store.List("manageTasks").Where(t => t["unitKeys"].Any(k => (string)k == (string)unit["unitKey"])))
            {
                if (instances.Any(i => (long)i["manageTaskId"] == (long)task["manageTaskId"] && (long)i["unitId"] == (long)unit["unitId"]))
                    continue;
                instances.Add(new JObject
                {
                    ["manageTaskInstanceId"] = store.NextId("manageTaskInstances", "manageTaskInstanceId"),
                    ["manageTaskId"] = task["manageTaskId"],
                    ["unitId"] = unit["unitId"],
                    ["status"] = 0,
                    ["manageTaskGuid"] = task["manageTaskGuid"],
                    ["manageTaskTypeId"] = task["manageTaskTypeId"],
                    ["manageTaskName"] = task["name"],
                    ["manageTaskParameters"] = task["parameters"],
                    ["manageTaskFiles"] = new JArray(task["files"].Select(f => { var file = (JObject)f.DeepClone(); file.Remove("contentBase64"); file["manageTaskId"] = task["manageTaskId"]; return file; })),
                    ["unitName"] = unit["name"],
                    ["unitStatus"] = 0
                });
            }
            return instances.Cast<JObject>().Where(i => (long)i["unitId"] == (long)unit["unitId"]).ToList();
        }

        private static Answer ChangeInstance(Store store, Call c, JObject unit, Action<JObject> change)
        {
            var id = (long?)c.Json()?["manageTaskInstanceId"];
            var instance = Instances(store, unit).FirstOrDefault(i => (long)i["manageTaskInstanceId"] == id);
            if (instance == null) return Answer.Error(404, "The task instance was not found.");
            change(instance);
            instance["updateTimestamp"] = DateTime.UtcNow;
            return Answer.Ok(instance);
        }

        private static void RegisterCylance(StandInServer server, Store store)
        {
            const string api = StandInServer.Cylance;
            var cylance = (JObject)store.State["cylance"];

            server.Map(api, "POST", "v1/token/get", c =>
            {
                var login = c.Json();
                var user = cylance["users"].FirstOrDefault(u => (string)u["username"] == (string)login?["username"] && (string)u["password"] == (string)login?["password"]);
                return user == null ? Answer.Error(400, "Invalid credentials.") : Answer.Ok(store.IssueToken(api, (string)user["username"]));
            }, anonymous: true);
            server.Map(api, "POST", "v1/device/get", c => Page(cylance["devices"], c.Json()));
            server.Map(api, "POST", "v1/threat/get", c => Page(cylance["threats"], c.Json()));
            server.Map(api, "POST", "v1/devicethreat/get", c =>
            {
                var serial = (string)c.Json()?["serial_number"];
                var hashes = cylance["deviceThreats"].Where(l => (string)l["serial_number"] == serial).Select(l => (string)l["sha256"]).ToList();
                return Page(new JArray(cylance["threats"].Where(t => hashes.Contains((string)t["sha256"]))), c.Json());
            });
            server.Map(api, "POST", "v1/threatdevice/get", c =>
            {
                var sha256 = (string)c.Json()?["sha256"];
                var serials = cylance["deviceThreats"].Where(l => (string)l["sha256"] == sha256).Select(l => (string)l["serial_number"]).ToList();
                return Page(new JArray(cylance["devices"].Where(d => serials.Contains((string)d["serial_number"]))), c.Json());
            });
        }

        /// <summary>One page of the items: query_options page_number (from 1) and page_size; all when absent.</summary>
        private static Answer Page(JToken items, JToken request)
        {
            var all = items.ToList();
            var options = request?["query_options"] as JObject;
            var size = (int?)options?["page_size"] ?? 0;
            var number = Math.Max((int?)options?["page_number"] ?? 1, 1);
            var page = size > 0 ? all.Skip((number - 1) * size).Take(size) : all;
            var answer = new JObject { ["data"] = new JArray(page.Select(i => i.DeepClone())), ["total"] = all.Count };
            if (options != null)
                answer["query_options"] = options.DeepClone();
            return Answer.Ok(answer);
        }

        private static void RegisterRecaptcha(StandInServer server, Store store)
        {
            const string api = StandInServer.Recaptcha;
            var issued = new Dictionary<string, DateTime>();

            // Stands in for the browser widget: a solved challenge gives a response token, good once for two minutes.
            server.Map(api, "POST", "widget/solve", c =>
            {
                var token = Guid.NewGuid().ToString("N");
                issued[token] = DateTime.UtcNow;
                return Answer.Ok(new JObject { ["token"] = token });
            }, anonymous: true);
            server.Map(api, "POST", "api/siteverify", c =>
            {
                var errors = new JArray();
                if (c.Query["secret"] != (string)store.State["recaptcha"]["secret"])
                    errors.Add("invalid-input-secret");
                var response = c.Query["response"] ?? "";
                if (!issued.TryGetValue(response, out var solved))
                    errors.Add("invalid-input-response");
                else if (solved.AddMinutes(2) < DateTime.UtcNow)
                    errors.Add("timeout-or-duplicate");
                // A token is removed at its first verify, so a reused token reports
                // invalid-input-response here. reCAPTCHA reports timeout-or-duplicate for a token
                // that has already been used.
                issued.Remove(response);
                return Answer.Ok(new JObject { ["success"] = errors.Count == 0, ["challenge_ts"] = solved == default ? DateTime.UtcNow : solved, ["hostname"] = "127.0.0.1", ["error-codes"] = errors });
            }, anonymous: true);
        }

        private static Answer Found(JObject item, Func<JObject, JObject> view, string what)
        {
            return item == null ? Answer.Error(404, $"The {what} was not found.") : Answer.Ok(view(item));
        }

        private static JArray ByAccount(Store store, string list, List<long> accountIds)
        {
            return new JArray(store.List(list).Where(i => accountIds.Contains((long)i["accountId"])).Select(i => i.DeepClone()));
        }

        /// <summary>Applies the name, location and tags of an update or registration.</summary>
        private static void ApplyUpdate(Store store, JObject unit, JObject dto)
        {
            foreach (var name in new[] { "name", "locationId", "tagIds" })
                if (dto[name] != null && dto[name].Type != JTokenType.Null)
                    unit[name] = dto[name].DeepClone();
        }

        private static Answer Update(Store store, Call c, JObject unit)
        {
            if (unit == null) return Answer.Error(404, "The unit was not found.");
            var dto = c.Json() as JObject;
            if (dto == null) return Answer.Error(400, "The update must be specified.");
            var accountId = (long?)dto["accountId"];
            if (accountId.HasValue && !store.VisibleAccountIds(c.Subject).Contains(accountId.Value))
                return Answer.Error(403, "The user may not move units to this account.");
            if (accountId.HasValue)
                unit["accountId"] = unit["fields"]["accountId"] = accountId.Value;
            ApplyUpdate(store, unit, dto);
            return Answer.Ok(store.UnitView(unit));
        }

        private static Answer Delete(Store store, JObject unit)
        {
            if (unit == null) return Answer.Error(404, "The unit was not found.");
            unit.Remove();
            return Answer.Empty(200);
        }

        private static Answer Warranty(Call c, JObject unit)
        {
            if (unit == null) return Answer.Error(404, "The unit was not found.");
            var dto = c.Json() as JObject;
            if (dto == null) return Answer.Error(400, "The warranty must be specified.");
            var fields = (JObject)unit["fields"];
            foreach (var name in new[] { "manufactureTimestamp", "activationTimestamp", "warrantyExpiration", "applianceDefenseExpiration" })
                if (dto[name] != null && dto[name].Type != JTokenType.Null)
                    fields[name] = dto[name].DeepClone();
            return Answer.Ok(fields.DeepClone());
        }
    }
}
