/*
 * Registers a plugin DLL that sits beside this executable in one or more plugins.xml files of a
 * host application. Main collects existing plugins.xml paths from a registry value and from a
 * fixed install folder. If neither exists, it shows the window so the user can pick a file, and a
 * plugins.xml must sit in that file's folder. Each collected file is then updated by
 * WritePlugin5dToPlugins and saved. Any exception stops the run with an error message; otherwise a
 * success message is shown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml;

namespace CadLib5dInstaller
{
    class Program
    {
        private const string PLUGIN_NAME = "CadLib5dPlugin.dll";
        private const string PRODUCT_NAME = "5D Смета";

        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                var installedPlugins = GetCadLibPluginsFilePaths();
                if (!installedPlugins.Any())
                {
                    var window = new CadLib5dInstallerWindow();
                    // ShowDialog returns true only after OK is clicked; cancelling or closing the
                    // window ends the program with no message.
                    if (window.ShowDialog() == true)
                    {
                        // Only the folder of the chosen file is used, and plugins.xml is expected
                        // to be in that folder.
                        var pluginsFilename = Path.Combine(Path.GetDirectoryName(window.CadLibFilePath), "plugins.xml");
                        if (!File.Exists(pluginsFilename))
                        {
                            MessageBox.Show("Путь к файлу плагинов CADLib не найден!\n" +
                                "Переустановка CADLib может решить проблему.",
                                PRODUCT_NAME, MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                        else
                        {
                            installedPlugins.Add(pluginsFilename);
                        }
                    }
                    else
                    {
                        return;
                    }
                }

                // The path written into each file is absolute and built from this executable's
                // folder, so the host loads the DLL from that location.
                var plugin5dPath = Path.Combine(GetCurrentDirectory(), PLUGIN_NAME);
                foreach (var filePath in installedPlugins)
                {
                    WritePlugin5dToPlugins(plugin5dPath, filePath);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show($"Ошибка при установке плагина для CADLib:\n{e.Message}", PRODUCT_NAME, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            MessageBox.Show("Настройка успешно завершена", PRODUCT_NAME);
        }

        private static string GetCurrentDirectory()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        private static List<string> GetCadLibPluginsFilePaths()
        {
            var results = new List<string>();
            
            var cadLibLocation = GetCadLibLocation();
            if (!string.IsNullOrEmpty(cadLibLocation))
            {
                results.Add(Path.Combine(cadLibLocation, "plugins.xml"));
            }

            var newCadLibLocation = GetNewCadLibLocation();
            if (!string.IsNullOrEmpty(newCadLibLocation))
            {
                results.Add(Path.Combine(newCadLibLocation, "plugins.xml"));
            }
            // Candidates whose plugins.xml does not exist are dropped, so the result may hold
            // zero, one or two paths.
            return results.Where(l => File.Exists(l)).ToList();
        }

        private static string GetCadLibLocation()
        {
            try
            {
                // If the key is missing, OpenSubKey returns null and the call on it throws; the
                // catch turns that, and any other registry failure, into null.
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\CSoft\Model Studio CS\Viewer", false))
                {
                    if (key.GetValue("Client64") is string path && !string.IsNullOrEmpty(path))
                    {
                        // The registry value holds a file path, and its directory is taken as the
                        // install folder.
                        return Path.GetDirectoryName(path);
                    }
                }
            }
            catch
            {
                return null;
            }
            return null;
        }

        private static string GetNewCadLibLocation()
        {
            return @"C:\Program Files\CSoft\Model Studio CS\3.0\MIA\bin";
        }

        private static void WritePlugin5dToPlugins(string plugin5dPath, string cadLibPluginsFilePath)
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.Load(cadLibPluginsFilePath);
            // Called on the document, this path matches only a root element named Plugins; without
            // one, the file is left unchanged and is not saved.
            var nodePlugins = xmlDoc.SelectSingleNode("Plugins");
            if (nodePlugins == null)
                return;


            var isCadLibPluginFound = false;

            foreach (XmlNode nodePlugin in nodePlugins.ChildNodes)
            {
                if (nodePlugin.Name == "Plugin")
                {
                    foreach (XmlAttribute attrPlugin in nodePlugin.Attributes)
                    {
                        if (attrPlugin.Name != "name")
                            continue;
                        // Matching is a case-sensitive suffix check on the name attribute, so an
                        // entry pointing to the same DLL name in any folder is redirected here.
                        // The break leaves only the attribute loop, so every matching Plugin
                        // element is updated.
                        if (attrPlugin.Value.EndsWith(PLUGIN_NAME))
                        {
                            attrPlugin.Value = plugin5dPath;
                            isCadLibPluginFound = true;
                            break;
                        }
                    }
                }
            }


            if (!isCadLibPluginFound)
            {
                // When no entry matched, a new Plugin element carrying only a name attribute is
                // appended under the root.
                var newNode = xmlDoc.CreateElement("Plugin");
                var attr = xmlDoc.CreateAttribute("name");
                attr.Value = plugin5dPath;
                newNode.Attributes.Append(attr);
                nodePlugins.AppendChild(newNode);
            }

            xmlDoc.Save(cadLibPluginsFilePath);
        }
    }
}
