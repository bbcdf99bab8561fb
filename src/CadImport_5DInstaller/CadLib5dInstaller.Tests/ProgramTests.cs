/*
 * Tests for the installer's private static Program methods, which are reached through reflection.
 * Each test runs in its own temporary folder, which Dispose removes. One test checks the rewrite
 * of a plugins.xml file: the 5D plugin entry is appended, an older 5D entry is repointed, and a
 * file without a Plugins root is left as it was. The other test writes a CadLib client path under
 * HKEY_LOCAL_MACHINE and expects plugins.xml in that folder to be found only while the file
 * exists.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Xunit;

namespace CadLib5dInstaller.Tests
{
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for every test, so each test gets a fresh, empty
        /// folder with a random name.
        /// </summary>
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// The methods are non-public static members of Program in the installer assembly, which is
        /// loaded by name; args must match the target's parameters, or Invoke throws.
        /// </summary>
        private static object CallProgram(string methodName, params object[] args)
        {
            var program = Assembly.Load("CadLib5dInstaller").GetType("CadLib5dInstaller.Program");
            return program.GetMethod(methodName, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        /// <summary>
        /// Writes plugins.xml, lets the installer rewrite it in place, and returns the resulting
        /// text.
        /// </summary>
        private string WritePlugin(string pluginsXml, string plugin5dPath)
        {
            var pluginsFilePath = Path.Combine(_folder, "plugins.xml");
            File.WriteAllText(pluginsFilePath, pluginsXml);
            CallProgram("WritePlugin5dToPlugins", plugin5dPath, pluginsFilePath);
            return File.ReadAllText(pluginsFilePath);
        }

        /// <summary>
        /// Gives only the name attributes of Plugin elements directly under a Plugins root, in
        /// document order.
        /// </summary>
        private static string[] PluginNames(string pluginsXml)
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(pluginsXml);
            return xmlDoc.SelectNodes("Plugins/Plugin/@name").Cast<XmlNode>().Select(n => n.Value).ToArray();
        }

        [Fact]
        public void WritePlugin5dToPluginsAddsOrRepointsThePlugin()
        {
            var plugin5dPath = Path.Combine(_folder, "CadLib5dPlugin.dll");

            // With no 5D entry present, the full plugin path is expected after the existing entry.
            var added = WritePlugin("<Plugins><Plugin name=\"Other.dll\" /></Plugins>", plugin5dPath);
            Assert.Equal(new[] { "Other.dll", plugin5dPath }, PluginNames(added));

            // An entry for CadLib5dPlugin.dll in another folder is expected to be replaced in
            // place, not duplicated.
            var repointed = WritePlugin("<Plugins><Plugin name=\"Other.dll\" /><Plugin name=\"old/CadLib5dPlugin.dll\" /></Plugins>", plugin5dPath);
            Assert.Equal(new[] { "Other.dll", plugin5dPath }, PluginNames(repointed));

            const string withoutPlugins = "<Settings><Plugin name=\"Other.dll\" /></Settings>";
            // With a different root element, the file text must come back unchanged.
            Assert.Equal(withoutPlugins, WritePlugin(withoutPlugins, plugin5dPath));
        }

        [Fact]
        public void GetCadLibPluginsFilePathsFindsCadLibFromRegistry()
        {
            const string viewerKeyName = @"SOFTWARE\WOW6432Node\CSoft\Model Studio CS\Viewer";
            var pluginsFilePath = Path.Combine(_folder, "plugins.xml");
            File.WriteAllText(pluginsFilePath, "<Plugins />");
            try
            {
                using (var key = Registry.LocalMachine.CreateSubKey(viewerKeyName))
                {
                    // CadLib.exe itself is never created; only its folder is expected to matter.
                    key.SetValue("Client64", Path.Combine(_folder, "CadLib.exe"));
                }
                Assert.Equal(new[] { pluginsFilePath }, (List<string>)CallProgram("GetCadLibPluginsFilePaths"));

                File.Delete(pluginsFilePath);
                // Once plugins.xml is gone, the method returns an empty list.
                Assert.Empty((List<string>)CallProgram("GetCadLibPluginsFilePaths"));
            }
            finally
            {
                // Passing false keeps cleanup from throwing if the key was never created.
                Registry.LocalMachine.DeleteSubKeyTree(viewerKeyName, false);
            }
        }
    }
}
