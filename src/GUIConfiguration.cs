using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace RalvoNia
{
    /// <summary>
    /// The navigation file (..\OEM\Navigation.xml, or the embedded NavigationTORRITIX): the
    /// resource dictionaries App merges, and the named navigation nodes, among them the
    /// StartupPage that picks the first window.
    /// </summary>
    public class GUIConfiguration
    {
        [XmlArrayItem(typeof(EmbedResourceNode))]
        public ResourceNodeCollection ResourceNodeCollection { get; set; }

        [XmlArrayItem(typeof(NavigationNode))]
        [XmlArrayItem(typeof(ObjectNode))]
        public NavigationNodeCollection NavigationNodeCollection { get; set; }

        /// <summary>
        /// A file that is not a GUIConfiguration document throws InvalidOperationException.
        /// </summary>
        public static GUIConfiguration FromFile(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                return Read(stream);
            }
        }

        public static GUIConfiguration FromBytes(byte[] data)
        {
            using (MemoryStream stream = new MemoryStream(data))
            {
                return Read(stream);
            }
        }

        private static GUIConfiguration Read(Stream stream)
        {
            return (GUIConfiguration)new XmlSerializer(typeof(GUIConfiguration)).Deserialize(stream);
        }
    }

    public class ResourceNode
    {
    }

    /// <summary>
    /// A resource dictionary compiled into an assembly, loaded from
    /// pack://application:,,,/{AssemblyName};component/{FileName}.
    /// </summary>
    public class EmbedResourceNode : ResourceNode
    {
        [XmlAttribute]
        public string AssemblyName { get; set; }

        [XmlAttribute]
        public string FileName { get; set; }
    }

    public class ResourceNodeCollection : List<ResourceNode>
    {
    }

    public class NavigationNode
    {
        [XmlAttribute]
        public string Name { get; set; }
    }

    public class ObjectNode : NavigationNode
    {
        [XmlAttribute]
        public string ClassName { get; set; }
    }

    public class NavigationNodeCollection : List<NavigationNode>
    {
        /// <summary>
        /// The first node of that name, or null.
        /// </summary>
        public NavigationNode FindNavigationNode(string name)
        {
            return Find(node => node.Name == name);
        }
    }
}
