/*
 * Tests GUIConfiguration parsing through FromBytes. The first test takes the embedded navigation
 * text from Resources.resx and checks three things: its single resource dictionary names the
 * launcher assembly, every DataTemplate_ key quoted in the MainWindow code-behind files is an
 * x:Key in that dictionary, and no StartupPage node exists. The other tests cover node lookup by
 * name and a truncated document.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace RalvoNia.Launcher.Tests
{
    public class GUIConfigurationTests
    {
        private static GUIConfiguration Parse(string xml)
        {
            // The UTF-8 bytes carry no XML declaration. XmlSerializer accepts them because UTF-8
            // is XML's default encoding.
            return GUIConfiguration.FromBytes(Encoding.UTF8.GetBytes(xml));
        }

        [Fact]
        public void EmbeddedNavigationLoadsTheTemplatesEveryWindowLooksUp()
        {
            // App parses this text when ..\OEM\Navigation.xml is absent.
            string navigation = XDocument.Load(Path.Combine(Source.Src, "Properties", "Resources.resx")).Root
                .Elements("data").Single(data => (string)data.Attribute("name") == "NavigationTORRITIX")
                .Element("value").Value;

            GUIConfiguration config = Parse(navigation);

            EmbedResourceNode node = Assert.IsType<EmbedResourceNode>(Assert.Single(config.ResourceNodeCollection));
            Assert.Equal("RalvoNia.Launcher", node.AssemblyName);
            Assert.True(File.Exists(Path.Combine(Source.Src, "RalvoNia.Launcher.csproj")), "the assembly is named after its project file");
            XNamespace xaml = "http://schemas.microsoft.com/winfx/2006/xaml";
            // The keys come only from the root's direct children. A child without x:Key gives
            // null, which the later Contains checks ignore.
            string[] keys = XDocument.Load(Path.Combine(Source.Src, node.FileName)).Root.Elements()
                .Select(template => (string)template.Attribute(xaml + "Key")).ToArray();
            // Any quoted literal such as "DataTemplate_X" yields DataTemplate_X. Distinct makes a
            // key used by several windows count once.
            string[] lookedUp = Directory.GetFiles(Source.Src, "MainWindow*.xaml.cs")
                .SelectMany(file => Regex.Matches(File.ReadAllText(file), "\"(DataTemplate_\\w+)\"").Select(match => match.Groups[1].Value))
                .Distinct().ToArray();
            // Pinning the count makes a dropped or misspelled lookup fail here, so the set being
            // checked cannot silently shrink.
            Assert.Equal(7, lookedUp.Length);
            Assert.All(lookedUp, key => Assert.Contains(key, keys));
            // No StartupPage, so App opens MainWindowTorritix.
            Assert.Null(config.NavigationNodeCollection?.FindNavigationNode("StartupPage"));
        }

        [Fact]
        public void StartupPageNodeGivesItsClassNameAndAnUnknownNameGivesNull()
        {
            GUIConfiguration config = Parse(
                "<GUIConfiguration><NavigationNodeCollection>" +
                "<NavigationNode Name=\"Other\" />" +
                "<ObjectNode Name=\"StartupPage\" ClassName=\"RalvoNia.Torritix.TorritixCSMBLayout\" />" +
                "</NavigationNodeCollection></GUIConfiguration>");

            // IsType demands exactly ObjectNode, which shows the element name was mapped to the
            // subclass. The node named Other is passed over because its name differs.
            ObjectNode node = Assert.IsType<ObjectNode>(config.NavigationNodeCollection.FindNavigationNode("StartupPage"));
            Assert.Equal("RalvoNia.Torritix.TorritixCSMBLayout", node.ClassName);
            Assert.Null(config.NavigationNodeCollection.FindNavigationNode("MissingPage"));
        }

        [Fact]
        public void MalformedFileThrows()
        {
            // The elements are never closed, so the reader fails at end of input, and
            // XmlSerializer reports that as InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => Parse("<GUIConfiguration><NavigationNodeCollection>"));
        }
    }
}
