using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace TextUtils
{
    /// <summary>
    /// One template file: its name, the file masks it takes and its rules.
    /// </summary>
    public class Template
    {
        public string Name { get; }
        public List<iElement> Rules { get; }
        private readonly List<Regex> _Masks;

        public Template(string FileName)
        {
            XElement root = XDocument.Load(FileName).Root;
            if (root.Name != "Template") throw new FormatException($"<{root.Name}> is not a <Template>.");
            Name = iElement.Required(root, "Name");
            _Masks = ((string)root.Attribute("Files") ?? "*").Split(';').Select(m => m.Trim()).Where(m => m.Length > 0)
                .Select(m => new Regex("^" + Regex.Escape(m).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase))
                .ToList();
            Rules = iElement.ReadRules(root);
        }

        /// <summary>
        /// Whether a mask matches the file name of the path, without case.
        /// </summary>
        public bool Matches(string Path)
        {
            string name = Path.Substring(Path.LastIndexOfAny(new[] { '\\', '/' }) + 1);
            return _Masks.Any(m => m.IsMatch(name));
        }
    }

    /// <summary>
    /// The templates loaded from one folder, and the files that failed to load with their errors.
    /// </summary>
    public class Templates : List<Template>
    {
        private string _Path = "";

        public Dictionary<string, string> FailedToLoad { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Setting it, even to itself, loads every *.xml of the folder anew; a missing folder
        /// throws.
        /// </summary>
        public string Path
        {
            get => _Path;
            set
            {
                string[] files = Directory.GetFiles(value, "*.xml");
                Array.Sort(files, StringComparer.OrdinalIgnoreCase);
                _Path = value;
                Clear();
                FailedToLoad.Clear();
                foreach (string file in files)
                    try { Add(new Template(file)); }
                    catch (Exception e) { FailedToLoad[file] = e.Message; }
            }
        }
    }
}
