// Stand-in of the Android resource system: reads the app's own resource files and maps their
// names to the ids of the app's Resource class.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android.StandIn
{
    public static class AppResources
    {
        private static Type _resource;
        private static string _directory;

        /// <summary>
        /// resourceClass is the app's Resource class; directory holds the app's Resources/ and
        /// Properties/AndroidManifest.xml.
        /// </summary>
        public static void Load(Type resourceClass, string directory)
        {
            _resource = resourceClass;
            _directory = directory;
        }

        public static int IdOf(string kind, string name)
        {
            var field = _resource.GetNestedType(kind)?.GetField(name, BindingFlags.Public | BindingFlags.Static);
            if (field == null)
            {
                throw new InvalidOperationException($"Resource.{kind}.{name} is not defined");
            }

            return (int)field.GetValue(null);
        }

        public static string NameOf(string kind, int id)
        {
            return _resource.GetNestedType(kind)?.GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(f => (int)f.GetValue(null) == id)?.Name;
        }

        public static XElement Xml(string folder, string kind, int id)
        {
            var name = NameOf(kind, id) ?? throw new InvalidOperationException($"No Resource.{kind} with id {id}");
            return XDocument.Load(Path.Combine(_directory, "Resources", folder, name + ".xml")).Root;
        }

        public static string PackageName => (string)XDocument.Load(Path.Combine(_directory, "Properties", "AndroidManifest.xml")).Root.Attribute("package");

        public static string GetString(int id)
        {
            var name = NameOf("String", id);
            return XDocument.Load(Path.Combine(_directory, "Resources", "values", "strings.xml")).Root
                .Elements("string").FirstOrDefault(e => (string)e.Attribute("name") == name)?.Value
                ?? throw new InvalidOperationException($"No string with id {id}");
        }

        /// <summary>
        /// The value of an attribute by its local name, with "@string/name" read from strings.xml.
        /// </summary>
        public static string Attribute(XElement element, string localName)
        {
            var value = element.Attributes().FirstOrDefault(a => a.Name.LocalName == localName)?.Value;
            return value != null && value.StartsWith("@string/") ? GetString(IdOf("String", value.Substring(8))) : value;
        }

        /// <summary>
        /// The id that an "@+id/name", "@id/name" or "@menu/name" reference names, or -1.
        /// </summary>
        public static int Reference(XElement element, string localName, string kind)
        {
            var value = Attribute(element, localName);
            return value == null ? -1 : IdOf(kind, value.Substring(value.IndexOf('/') + 1));
        }
    }
}
