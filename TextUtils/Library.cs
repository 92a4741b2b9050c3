using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TextUtils
{
    /// <summary>
    /// The templates and the data they were applied to. Loading runs in three stages: Test
    /// matches the templates to the files, Load reads the files and Process cuts them.
    /// </summary>
    public class Library
    {
        private volatile bool _WorkInProgress;
        private StateObject _Running;

        public Templates Templates { get; } = new Templates();
        /// <summary>
        /// The templates with files of the last load, then any pasted fragments.
        /// </summary>
        public List<dTemplate> Items { get; private set; } = new List<dTemplate>();
        /// <summary>
        /// Raised with the path of a binary file as sender.
        /// </summary>
        public event EventHandler OnItemSkipped;
        public bool WorkInProgress => _WorkInProgress;

        /// <summary>
        /// Gives every file of each source, a file or a folder with its sub-folders, to each
        /// template whose masks match its name.
        /// </summary>
        public void Test(List<string> Sources, StateObject State)
        {
            if (State.Cancelled) return;
            Items = new List<dTemplate>();
            var items = new List<dTemplate>();
            var work = new List<(dTemplate[] Targets, string File)>();
            foreach (string source in Sources)
            {
                string full = Path.GetFullPath(source);
                dTemplate[] targets = Templates.Select(t => new dTemplate(t, full.TrimEnd('\\', '/'))).ToArray();
                items.AddRange(targets);
                string[] files = Directory.Exists(full) ? Directory.GetFiles(full, "*", SearchOption.AllDirectories)
                    : File.Exists(full) ? new[] { full } : new string[0];
                work.AddRange(files.Select(f => (targets, f)));
            }
            RunStage(State, work, item =>
            {
                List<dTemplate> matching = item.Targets.Where(t => t.Template.Matches(item.File)).ToList();
                if (matching.Count == 0) return;
                if (IsBinary(item.File)) OnItemSkipped?.Invoke(item.File, EventArgs.Empty);
                else foreach (dTemplate target in matching) target.Children.Add(new dFile(item.File, target.Rules));
            });
            Items = items.Where(t => t.Files.Count > 0).ToList();
        }

        public void Load(StateObject State) => RunStage(State, AllFiles(), file => file.Source = File.ReadAllLines(file.Name));

        public void Process(StateObject State) => RunStage(State, AllFiles(), file => Cut(file, file.Rules));

        /// <summary>
        /// Cancels the state of the stage that runs.
        /// </summary>
        public void Cancel()
        {
            StateObject running = _Running;
            if (running != null) running.Cancelled = true;
        }

        /// <summary>
        /// A pasted fragment is a file of that name and lines, processed at once for each template
        /// whose masks match the name.
        /// </summary>
        public void AddItem(string Name, string[] Lines)
        {
            foreach (Template template in Templates.Where(t => t.Matches(Name)))
            {
                var item = new dTemplate(template, Name);
                var file = new dFile(Name, template.Rules) { Source = Lines };
                Cut(file, file.Rules);
                item.Children.Add(file);
                Items.Add(item);
            }
        }

        private List<dFile> AllFiles() => Items.SelectMany(t => t.Files).ToList();

        private void RunStage<T>(StateObject State, List<T> Work, Action<T> Step)
        {
            if (State.Cancelled) return;
            _Running = State;
            _WorkInProgress = true;
            try
            {
                State.Total = Work.Count;
                State.Current = 0;
                State.Started = true;
                foreach (T item in Work)
                {
                    if (State.Cancelled) return;
                    Step(item);
                    State.Current++;
                }
                State.Finished = true;
            }
            finally
            {
                _Running = null;
                _WorkInProgress = false;
            }
        }

        private static bool IsBinary(string FileName)
        {
            var buffer = new byte[8000];
            using (FileStream stream = File.OpenRead(FileName))
                return Array.IndexOf(buffer, (byte)0, 0, stream.Read(buffer, 0, buffer.Length)) >= 0;
        }

        /// <summary>
        /// Cuts the source of an element by the given rules: a line that a section rule starts
        /// opens a section up to the first line its End matches, or up to the next section start;
        /// every other line is a line of its own. Then the value rules give the element its values
        /// and the highlight rules mark the lines under it that they match.
        /// </summary>
        private static void Cut(dElement Element, List<iElement> Rules)
        {
            string[] source = Element.Source;
            List<iSection> sections = Rules.OfType<iSection>().ToList();
            iSection StartedBy(string line) => sections.FirstOrDefault(r => r.Start.IsMatch(line));
            var children = new List<dElement>();
            for (int i = 0; i < source.Length;)
            {
                iSection rule = StartedBy(source[i]);
                if (rule == null)
                {
                    children.Add(new dLine(source[i++]));
                    continue;
                }
                int last = i;
                if (rule.End != null)
                    while (last < source.Length - 1 && !rule.End.IsMatch(source[last])) last++;
                else
                    while (last < source.Length - 1 && StartedBy(source[last + 1]) == null) last++;
                var section = new dSection(rule, source.Skip(i).Take(last - i + 1).ToArray());
                Cut(section, rule.Rules);
                children.Add(section);
                i = last + 1;
            }
            Element.Children = children;

            List<iValue> values = Rules.OfType<iValue>().ToList();
            foreach (string line in source)
                foreach (iValue rule in values) Element.Values.AddRange(rule.GetValues(line));

            List<dLine> lines = Element.Descendants().OfType<dLine>().ToList();
            foreach (iHighlightRule rule in Rules.OfType<iHighlightRule>())
                foreach (dLine line in lines)
                    if (rule.Pattern.IsMatch(line.Name)) line.Highlights.Add(rule);
        }
    }
}
