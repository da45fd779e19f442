using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Mib;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.CoreFramework.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Valrator.Libraries.Snmp
{
    /// <summary>
    /// Resolves MIB object names to numeric OIDs and back through the shared SharpSnmpLib registry,
    /// loading model MIBs on demand.
    /// </summary>
    public class OidReferenceService : FrameworkServiceModelBase, IOidReferenceService
    {
        private DefaultObjectRegistry _registry;
        /// <summary>
        /// Filenames already compiled, so each model MIB is compiled at most once per service
        /// instance.
        /// </summary>
        private readonly List<string> _loadedMibs = new List<string>();
        public OidReferenceService(Logger logger) : base(logger)
        {
            LoadStandardMibs();
        }

        public void LoadStandardMibs()
        {
            try
            {
                // Uses the process-wide registry instance, so MIBs compiled here are visible to
                // every user of that registry.
                this._registry = DefaultObjectRegistry.Instance;
                var path = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Mibs");
                this._registry.CompileFolder(path, "*.mib");
            }
            catch (Exception ex)
            {
                // Failures are logged, not thrown, so the service still constructs; later lookups
                // may then fail to translate names.
                _logger.Log(LogLevel.Error, ex, "Unable to load standard mib files.");
            }
        }

        public void LoadModelMib(string filename)
        {
            try
            {
                if (!_loadedMibs.Contains(filename))
                {
                    var path = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Mibs", "Models", filename);
                    this._registry.Compile(path);
                    // Any module still pending means an imported MIB was not found; the file is
                    // then not recorded, so the next call retries it.
                    if (this._registry.Tree.PendingModules.Count > 0)
                    {
                        throw new Exception(string.Format("{0} SNMP module dependencies not satisfied", this._registry.Tree.PendingModules.Count));
                    }
                    _loadedMibs.Add(filename);
                }
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, ex, "Unable to load model mib file: {0}.", filename);
            }
        }

        public ObjectIdentifier GetOid(string name)
        {
            // Throws from the registry if the name was never compiled; names may carry an instance
            // suffix such as ".1".
            return new ObjectIdentifier(_registry.Translate(name));
        }

        public string GetName(ObjectIdentifier oid)
        {
            return _registry.Translate(oid.ToNumerical());
        }
    }
}
