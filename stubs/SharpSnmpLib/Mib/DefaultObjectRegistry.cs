// Stand-in for Lextm.SharpSnmpLib.Mib.DefaultObjectRegistry (the MIB compiler; not served by NuGet here):
// reads the OID assignments of SMIv2 modules (RFC 2578): "name OBJECT IDENTIFIER ::= { parent n }" and the
// OBJECT-TYPE / MODULE-IDENTITY / ... macros ending in "::= { parent n }". A module waits in
// Tree.PendingModules until every module it IMPORTS from is loaded. Names translate as "MODULE::name[.n...]";
// module names are matched ignoring case. Types, syntax and access are not read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Lextm.SharpSnmpLib.Mib
{
    public sealed class DefaultObjectRegistry
    {
        private static readonly Regex CommentOrString = new Regex("\"[^\"]*\"|--.*?(?:--|$)", RegexOptions.Multiline);
        private static readonly Regex Module = new Regex(@"([A-Za-z][\w-]*)\s+DEFINITIONS\s*::=\s*BEGIN(.*?)\bEND\b", RegexOptions.Singleline);
        private static readonly Regex Imports = new Regex(@"\bIMPORTS\b(.*?);", RegexOptions.Singleline);
        private static readonly Regex From = new Regex(@"\bFROM\s+([A-Za-z][\w-]*)");
        private static readonly Regex Assignment = new Regex(
            @"\b([A-Za-z][\w-]*)\s+(?:OBJECT\s+IDENTIFIER|OBJECT-TYPE|MODULE-IDENTITY|OBJECT-IDENTITY|NOTIFICATION-TYPE|OBJECT-GROUP|NOTIFICATION-GROUP|MODULE-COMPLIANCE|AGENT-CAPABILITIES)\b(?:(?!::=).)*::=\s*\{([^}]*)\}",
            RegexOptions.Singleline);

        public static DefaultObjectRegistry Instance { get; } = new DefaultObjectRegistry();

        public ObjectTree Tree { get; } = new ObjectTree();

        public void CompileFolder(string folder, string pattern)
        {
            foreach (var file in Directory.GetFiles(folder, pattern).OrderBy(f => f, StringComparer.Ordinal))
            {
                Read(file);
            }
            Tree.Resolve();
        }

        public void Compile(string fileName)
        {
            Read(fileName);
            Tree.Resolve();
        }

        /// <summary>"IF-MIB::ifDescr" or "SNMPv2-MIB::sysDescr.0" to its numeric OID; throws for a name no loaded module defines.</summary>
        public uint[] Translate(string textual)
        {
            var separator = textual.IndexOf("::", StringComparison.Ordinal);
            var path = textual.Substring(separator + 2).Split('.');
            var oid = separator > 0 ? Tree.Find(textual.Substring(0, separator), path[0]) : null;
            if (oid == null) throw new ArgumentException(textual + " is not defined by a loaded MIB module");
            return oid.Concat(path.Skip(1).Select(uint.Parse)).ToArray();
        }

        /// <summary>The longest defined prefix as "MODULE::name" plus the remaining arcs; the dotted form when none is defined.</summary>
        public string Translate(uint[] numerical)
        {
            for (var length = numerical.Length; length > 0; length--)
            {
                var name = Tree.NameOf(string.Join(".", numerical.Take(length)));
                if (name != null) return name + string.Concat(numerical.Skip(length).Select(n => "." + n));
            }
            return string.Join(".", numerical);
        }

        private void Read(string fileName)
        {
            var text = CommentOrString.Replace(File.ReadAllText(fileName), m => m.Value.StartsWith("\"") ? "\"\"" : " ");
            foreach (Match module in Module.Matches(text))
            {
                var body = module.Groups[2].Value;
                var imports = Imports.Match(body);
                Tree.Add(new ObjectTree.PendingModule
                {
                    Name = module.Groups[1].Value,
                    Imports = From.Matches(imports.Groups[1].Value).Cast<Match>().Select(m => m.Groups[1].Value).ToList(),
                    Assignments = Assignment.Matches(body, imports.Success ? imports.Index + imports.Length : 0).Cast<Match>()
                        .Select(m => Tuple.Create(m.Groups[1].Value, m.Groups[2].Value.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)))
                        .ToList()
                });
            }
        }
    }

    public sealed class ObjectTree
    {
        private static readonly Dictionary<string, uint[]> Roots = new Dictionary<string, uint[]>
        {
            { "ccitt", new uint[] { 0 } }, { "iso", new uint[] { 1 } }, { "joint-iso-ccitt", new uint[] { 2 } }
        };
        private static readonly Regex NamedNumber = new Regex(@"^(?:[a-z][\w-]*\()?(\d+)\)?$");

        private readonly Dictionary<string, Dictionary<string, uint[]>> _modules = new Dictionary<string, Dictionary<string, uint[]>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> _names = new Dictionary<string, string>();
        private readonly List<PendingModule> _pending = new List<PendingModule>();

        /// <summary>Modules read but not loaded, because a module they import from is missing.</summary>
        public IList<string> PendingModules => _pending.Select(m => m.Name).ToList();

        internal void Add(PendingModule module) => _pending.Add(module);

        internal uint[] Find(string module, string name) =>
            _modules.TryGetValue(module, out var names) && names.TryGetValue(name, out var oid) ? oid : null;

        internal string NameOf(string dotted) => _names.TryGetValue(dotted, out var name) ? name : null;

        internal void Resolve()
        {
            PendingModule ready;
            while ((ready = _pending.FirstOrDefault(m => m.Imports.All(_modules.ContainsKey))) != null)
            {
                _pending.Remove(ready);
                Load(ready);
            }
        }

        /// <summary>Gives each assignment its OID: parent from the roots, this module or an imported one, then the arcs.</summary>
        private void Load(PendingModule module)
        {
            var oids = new Dictionary<string, uint[]>();
            var left = module.Assignments.ToList();
            while (left.RemoveAll(assignment =>
            {
                var value = assignment.Item2;
                var parent = NamedNumber.Match(value[0]) is var number && number.Success ? new[] { uint.Parse(number.Groups[1].Value) }
                    : Roots.TryGetValue(value[0], out var root) ? root
                    : oids.TryGetValue(value[0], out var own) ? own
                    : module.Imports.Select(i => Find(i, value[0])).FirstOrDefault(oid => oid != null);
                if (parent == null) return false;
                oids[assignment.Item1] = parent.Concat(value.Skip(1).Select(arc => uint.Parse(NamedNumber.Match(arc).Groups[1].Value))).ToArray();
                return true;
            }) > 0)
            {
            }
            _modules[module.Name] = oids;
            foreach (var pair in oids)
            {
                _names[string.Join(".", pair.Value)] = module.Name + "::" + pair.Key;
            }
        }

        internal sealed class PendingModule
        {
            internal string Name;
            internal List<string> Imports;
            internal List<Tuple<string, string[]>> Assignments;
        }
    }
}
