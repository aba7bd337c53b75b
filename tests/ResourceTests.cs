/*
 * Each test loads a built executable and lists the keys of its compiled .g.resources stream. It
 * then fails on any quoted Images or MUI path in the project's .cs and .xaml sources that has no
 * matching key. The IDCard test also requires each MUI dictionary to define AppTitle and MsgGuest
 * and to contain a {0} placeholder.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using Xunit;

namespace tests
{
    /// <summary>
    /// The windows open only when every image, dictionary and icon their code and XAML name is a
    /// resource of the built assembly.
    /// </summary>
    public class ResourceTests
    {
        private static string[] Missing(string assemblyName, string sourceDir)
        {
            Assembly assembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assemblyName));
            string[] keys;
            using (ResourceReader reader = new ResourceReader(assembly.GetManifestResourceStream(assembly.GetName().Name + ".g.resources")))
            {
                keys = reader.Cast<DictionaryEntry>().Select(e => (string)e.Key).ToArray();
            }
            // Four levels up from the test output folder is taken as the repository root that
            // holds the source folders.
            string root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", sourceDir);
            Regex named = new Regex("\"(?:pack://application:,,,)?(?:/" + assembly.GetName().Name + ";component)?/?((?:Images|MUI)[^\"+]*\\.(?:png|ico|xaml))\"");
            // WPF stores resource keys in lowercase and stores compiled XAML as .baml, so each
            // match is lowercased and its .xaml ending mapped to .baml before the lookup.
            return Directory.GetFiles(root, "*.cs").Concat(Directory.GetFiles(root, "*.xaml"))
                .SelectMany(file => named.Matches(File.ReadAllText(file)).Cast<Match>())
                .Select(m => m.Groups[1].Value.ToLowerInvariant().Replace(".xaml", ".baml"))
                .Distinct().Where(path => !keys.Contains(path)).ToArray();
        }

        [Fact]
        public void UpdaterResourcesAreAllInTheAssembly()
        {
            Assert.Empty(Missing("updater.exe", Path.Combine("001_updater", "src")));
        }

        [Fact]
        public void IDCardResourcesAreAllInTheAssembly()
        {
            Assert.Empty(Missing("IDCard.exe", Path.Combine("002_IDCard", "src")));
            string mui = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "002_IDCard", "src", "MUI");
            Assert.All(Directory.GetFiles(mui, "*.xaml"), file =>
            {
                string text = File.ReadAllText(file);
                Assert.Contains("x:Key=\"AppTitle\"", text);
                Assert.Contains("x:Key=\"MsgGuest\">", text);
                Assert.Contains("{0}", text);
            });
        }
    }
}
