/*
 * Checks that every resource key the programs look up by name exists in a resource dictionary. It
 * finds the repository root from the test assembly, loads each dictionary's x:Key entries into a
 * lookup, and scans source and XAML files with regular expressions for referenced keys.
 * Message-code names count as keys too: one test parses them from an enum's source text, the other
 * reads them by reflection. Any key not found is collected and reported together in a single
 * assertion.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace Selnevel.Tests
{
    public class ResourceKeysTests
    {
        /// <summary>
        /// The XAML language namespace, needed to read x:Key attributes.
        /// </summary>
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        /// <summary>
        /// Starts from the assembly's location and climbs parent folders until one holds the
        /// solution file.
        /// </summary>
        static string RepoRoot()
        {
            // CodeBase: the test runner may run a shadow copy of the assembly
            var dir = new DirectoryInfo(Path.GetDirectoryName(new System.Uri(typeof(ResourceKeysTests).Assembly.CodeBase).LocalPath));
            while (!File.Exists(Path.Combine(dir.FullName, "Selnevel.sln"))) dir = dir.Parent;
            return dir.FullName;
        }

        /// <summary>
        /// ToLookup tolerates duplicate keys. Each key maps to its elements' text, and Contains
        /// only asks whether the key is present.
        /// </summary>
        static ILookup<string, string> Keys(string xamlPath)
        {
            return XDocument.Load(xamlPath).Descendants().Where(e => e.Attribute(X + "Key") != null)
                .ToLookup(e => (string)e.Attribute(X + "Key"), e => e.Value);
        }

        // 001/003 のコードと xaml が名指しするキーと MessageCode 名が、すべて辞書にあること
        [Fact]
        public void EveryKeyTheCameraManagerLooksUpIsDefined()
        {
            string root = RepoRoot();
            var strings = Keys(Path.Combine(root, "CCMTResources", "Resources.xaml"));
            var common = Keys(Path.Combine(root, "002_SelnevelCommon", "src", "CommonResources.xaml"));
            var missing = new System.Collections.Generic.List<string>();
            foreach (string part in new[] { "001_SelnevelCameraMgr", "003_SelnevelCameraMgrProc" })
            {
                foreach (string file in Directory.GetFiles(Path.Combine(root, part), "*.*", SearchOption.AllDirectories))
                {
                    string text = File.ReadAllText(file);
                    // Source files are searched for lookup calls and XAML files for resource
                    // markup; other file types are skipped.
                    string pattern = file.EndsWith(".cs") ? @"(?:GetResourceString|FindResource)\(""(\w+)""\)"
                        : file.EndsWith(".xaml") ? @"\{(?:Static|Dynamic)Resource (\w+)\}" : null;
                    if (pattern == null) continue;
                    // A XAML file may define keys for its own use, and those count as defined.
                    var own = file.EndsWith(".xaml") ? Keys(file) : null;
                    missing.AddRange(Regex.Matches(text, pattern).Cast<Match>().Select(m => m.Groups[1].Value)
                        .Where(k => !strings.Contains(k) && !common.Contains(k) && (own == null || !own.Contains(k)))
                        .Select(k => Path.GetFileName(file) + ": " + k));
                }
            }

            string box = File.ReadAllText(Path.Combine(root, "003_SelnevelCameraMgrProc", "src", "Utilities", "Msg", "CameraMgrMessageBox.cs"));
            // Takes the enum body up to the first line that starts with a closing brace and strips
            // line comments. The next line then collects every name followed by a comma.
            string members = Regex.Replace(Regex.Match(box, @"enum MessageCode\s*\{(.*?)\n\s*\}", RegexOptions.Singleline).Groups[1].Value, "//.*", "");
            var codes = Regex.Matches(members, @"(\w+)\s*,").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            // Guards against the parse silently finding nothing: a known member must be among the
            // names.
            Assert.Contains("Information_ProblemsWithSecurityCertificate", codes);
            foreach (string code in codes)
            {
                if (!strings.Contains(code)) { missing.Add("MessageCode: " + code); continue; }
                // CameraMgrMessageBox は本文を string.Format(本文, "\n") に通すので {0} 以外の括弧は表示を止める
                string shown = string.Format(strings[code].First(), "\n");
                Assert.DoesNotContain("{", shown);
            }
            Assert.Empty(missing);
        }

        // 004 (record.exe) のコードと xaml が名指しするキー、MessageCode 名と使用許諾の文言が App.xaml にあること
        [Fact]
        public void EveryKeyTheRecordedVideoProgramLooksUpIsDefined()
        {
            string part = Path.Combine(RepoRoot(), "004_SelnevelRecordedVideoUtility", "src");
            var app = Keys(Path.Combine(part, "App.xaml"));
            // Only one of the two capture groups matches each time, so joining them yields the
            // key.
            var keys = Directory.GetFiles(part, "*.*", SearchOption.AllDirectories)
                .SelectMany(file => Regex.Matches(File.ReadAllText(file), @"FindResource\(\s*""(\w+)""\)|\{(?:Static|Dynamic)Resource (\w+)\}").Cast<Match>())
                .Select(m => m.Groups[1].Value + m.Groups[2].Value)
                .Concat(System.Enum.GetNames(typeof(Selnevel.RecordedVideoUtility.RecordedVideoUtilityMessageBox.MessageCode)).Skip(1))
                .Concat(new[] { "Other_License" });
            Assert.Empty(keys.Where(k => !app.Contains(k)).Distinct());
        }
    }
}
