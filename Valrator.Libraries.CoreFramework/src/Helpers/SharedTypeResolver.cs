/*
 * Resolves types for data contract serialization, falling back to the type's full name and
 * assembly full name whenever the known-type resolver cannot name a type. TryResolveType writes
 * that pair as the XML type name and namespace. ResolveName reads the pair back and loads the type
 * with Type.GetType, so types can travel without being declared as known types.
 */
using System;
using System.Linq;
using System.Xml;
using System.Runtime.Serialization;


namespace Valrator.Libraries.CoreFramework.Helpers
{
    public class SharedTypeResolver : DataContractResolver
    {
        public override bool TryResolveType(Type type, Type declaredType, DataContractResolver knownTypeResolver, out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace)
        {
            var success = false;
            typeName = null;
            typeNamespace = null;

            try
            {
                // No nested resolver is passed down, and any exception from the known-type
                // resolver is swallowed and treated as a failed resolution.
                success = knownTypeResolver.TryResolveType(type, declaredType, null, out typeName, out typeNamespace);
            }
            catch
            {
            }

            if (!success)
            {
                // If resolution failed but both names were still set, those names are kept as they
                // are.
                if (typeName == null || typeNamespace == null)
                {
                    var dictionary = new XmlDictionary();
                    typeName = dictionary.Add(type.FullName);
                    typeNamespace = dictionary.Add(type.Assembly.FullName);
                }
            }

            // Reports success in every case, including when the known-type resolver failed.
            return true;
        }

        public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver)
        {
            var result = knownTypeResolver.ResolveName(typeName, typeNamespace, null, null);
            if (result != null)
                return result;

            // The namespace may arrive either as a URI or as the assembly-qualified name,
            // so always take the last path segment as the assembly name:
            var fixedNamespace = typeNamespace.Split('/').Last();

            try
            {
                // A namespace written by TryResolveType has no '/', so for typeName "A.B" and
                // namespace "MyAsm" this loads "A.B, MyAsm". Type.GetType returns null for a type
                // it cannot find, so this method may return null. Exceptions, such as a malformed
                // name, are rethrown as TypeLoadException with every input in the message.
                result = Type.GetType(typeName + ", " + fixedNamespace);
            }
            catch (Exception e)
            {
                throw new TypeLoadException(string.Format("Error while loading shared type. TypeName: {0} - TypeNamespace: {1} - FixedNamespace: {2} - DeclaredType: {3} - Message: {4}: {5}", typeName, typeNamespace, fixedNamespace, declaredType, e.GetType().Name, e.Message), e);
            }

            return result;
        }
    }
}
