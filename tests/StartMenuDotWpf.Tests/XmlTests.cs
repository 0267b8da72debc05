/*
 * Runs lorvoFen.xml's XmlReader and XmlNode against one sample config. AssertConfig is shared, so
 * loading from a string and from a file must give the same tree. Other tests check the debug log
 * written while loading, ToString formatting, the exception for values of the wrong type, and
 * XmlUtil's defaults for missing children.
 */
using System;
using System.IO;
using System.Linq;
using lorvoFen.log;
using lorvoFen.xml;
using Xunit;

namespace StartMenuDotWpf.Tests
{
    public class XmlTests
    {
        /// <summary>
        /// Only "small" has a position, so "large" gives the missing-child case; maxLevel holds the
        /// non-numeric text "three" for the type error test.
        /// </summary>
        private const string Config =
            "<config><windows>" +
            "<window name=\"small\"><visible>True</visible><position><x>12</x><y>34</y></position></window>" +
            "<window name=\"large\"><visible>False</visible></window>" +
            "</windows><common><maxLevel>three</maxLevel></common></config>";

        private static void AssertConfig(XmlNode root)
        {
            Assert.Equal("config", root.Name);
            // A path returns every node matching its last step: both window elements, in document
            // order.
            var windows = root.FindNodes("windows", "window");
            Assert.Equal(new[] { "small", "large" }, windows.Select(w => w.Attributes["name"]));
            Assert.Single(root.FindNodes("windows"));
            Assert.True(windows[0].FindNode("visible").BooleanValue);
            Assert.Equal(12, windows[0].FindNode("position", "x").IntValue);
            // The array overload takes the same path as the params form.
            Assert.Equal("34", windows[0].FindNode(new[] { "position", "y" }).Text);
            // A missing child yields null, not an exception.
            Assert.Null(windows[1].FindNode("position", "x"));
        }

        [Fact]
        public void ReaderLoadsAttributesTextAndNestedNodesFromStringAndFile()
        {
            XmlReader reader = new XmlReader();
            AssertConfig(reader.LoadFromString(Config));

            // GetTempFileName creates an empty file, which is then overwritten with the config.
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, Config);
                AssertConfig(reader.LoadFromFile(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void EmptyElementsCloseTheirLogNestingAndNodesFormatTheirContent()
        {
            ILogger logger = LoggerFactory.CreateLogger(LoggerName.ConsoleLogger);
            logger.OutputLogLevel = new[] { LogLevel.DEBUG };
            XmlNode root = null;
            string[] lines = LoggingTests.CaptureConsole(() =>
                root = new XmlReader { Logger = logger }.LoadFromString("<a><b/><c>x</c></a>"))
                .Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            // The last captured line must be the end marker for root "a", which holds only if the
            // empty <b/> left no nesting level open.
            Assert.EndsWith(LoggerPrefix.EndPrefix + "Load Node \"a\"", lines[^1]);

            // Each node prints as "{name text children}": b has no text and gives "{b }", c gives
            // "{c x}", and both sit inside a's braces.
            Assert.Equal("{a {b }{c x}}", $"{root}");
        }

        [Fact]
        public void ValuesOfTheWrongTypeThrowAndMissingChildrenGiveTheDefault()
        {
            XmlNode common = new XmlReader().LoadFromString(Config).FindNode("common");

            // The message must name both the node and its bad text.
            XmlInvalidTypeException e = Assert.Throws<XmlInvalidTypeException>(() => common.FindNode("maxLevel").IntValue);
            Assert.Contains("maxLevel", e.Message);
            Assert.Contains("three", e.Message);
            // A present but non-numeric node throws instead of falling back; the default applies
            // only when the child is missing, as the lines below show.
            Assert.Throws<XmlInvalidTypeException>(() => XmlUtil.GetNodeInt(common, "maxLevel", 3));

            Assert.Equal(5, XmlUtil.GetNodeInt(common, "missing", 5));
            Assert.True(XmlUtil.GetNodeBoolean(common, "missing", true));
            Assert.Equal("default", XmlUtil.GetNodeString(common, "missing", "default"));
            Assert.Equal("three", XmlUtil.GetNodeString(common, "maxLevel", "default"));
        }
    }
}
