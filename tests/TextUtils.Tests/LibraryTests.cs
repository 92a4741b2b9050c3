/*
 * Runs a Library through its stages on real files. LoadedFolder writes a template and a data
 * folder and runs Test, which picks the matching files. The tests then call Load and Process in
 * that order, or cancel a stage, and check the Items and the StateObject that reports progress for
 * each stage.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace TextUtils.Tests
{
    public class LibraryTests : TempFolder
    {
        private const string Rules = "<Section Start=\"^\\d\"/>";

        /// <summary>
        /// B.LOG sits in a subfolder and has an upper-case extension, yet it is expected to match
        /// *.log. c.dat does not match *.log. d.log contains a NUL character and is reported
        /// through OnItemSkipped with its path as the sender.
        /// </summary>
        private Library LoadedFolder(out string Data, out List<string> Skipped)
        {
            Library library = LibraryWith(Template(Rules));
            Data = Path.Combine(Folder, "data");
            Write("data/a.log", "head\n1 one\n  more\n2 two\n");
            Write("data/sub/B.LOG", "3 three\n");
            Write("data/c.dat", "4 four\n");
            Write("data/d.log", "bin\0ary");
            var skipped = new List<string>();
            library.OnItemSkipped += (sender, e) => skipped.Add((string)sender);
            // The target is passed with a trailing separator, but the item's Target is expected
            // without it.
            library.Test(new List<string> { Data + Path.DirectorySeparatorChar }, new StateObject("Testing", 0));
            Skipped = skipped;
            return library;
        }

        [Fact]
        public void LoadsAFolderIntoSectionsAndLines()
        {
            Library library = LoadedFolder(out string data, out List<string> skipped);
            var state = new StateObject("Processing", 0);
            library.Load(new StateObject("Loading", 0));
            library.Process(state);

            dTemplate item = Assert.Single(library.Items);
            Assert.Equal("Log", item.Name);
            Assert.Equal(data, item.Target);
            // Only a.log and sub/B.LOG are kept. The skipped d.log is missing from the Files list
            // too.
            Assert.Equal(new[] { Path.Combine(data, "a.log"), Path.Combine(data, "sub", "B.LOG") }, item.Files.Select(f => f.Name).OrderBy(n => n));
            Assert.Equal(item.Files, item.Children);
            Assert.Equal(new[] { Path.Combine(data, "d.log") }, skipped);

            dFile a = item.Files.Single(f => f.Name.EndsWith("a.log"));
            // "head" matches no Start and stays a line. "1 one" opens a section that takes "
            // more" and stops before "2 two", which starts the next section.
            Assert.Equal(new[] { "head", "1 one", "  more", "2 two" }, a.Source);
            Assert.IsType<dLine>(a.Children[0]);
            Assert.Equal(new[] { "1 one", "  more" }, Assert.IsType<dSection>(a.Children[1]).Source);
            Assert.Equal("2 two", a.Children[2].Name);
            // After a completed stage, Current equals Total and Percent is 100.
            Assert.True(state.Finished);
            Assert.Equal(state.Total, state.Current);
            Assert.Equal(100, state.Percent);
        }

        [Fact]
        public void APastedFragmentIsCutForEachTemplateThatTakesItsName()
        {
            Library library = LibraryWith(Template(Rules));
            // "notes.txt" does not match *.log, so no template takes it and no item is made.
            library.AddItem("notes.txt", new[] { "1 one" });
            Assert.Empty(library.Items);

            // "Pasted.log" matches, and its name becomes both the item's Target and the file's
            // Name. "text" matches no Start and joins the section opened by "1 one".
            library.AddItem("Pasted.log", new[] { "1 one", "text" });
            dTemplate item = Assert.Single(library.Items);
            Assert.Equal("Pasted.log", item.Target);
            dFile file = Assert.Single(item.Files);
            Assert.Equal("Pasted.log", file.Name);
            Assert.Equal(new[] { "1 one", "text" }, Assert.IsType<dSection>(Assert.Single(file.Children)).Source);
        }

        [Fact]
        public void AStageThatStartsCancelledReturnsAtOnce()
        {
            Library library = LoadedFolder(out _, out _);
            // Because the state is cancelled before Test runs, Started stays false and the two
            // files found earlier are kept.
            var state = new StateObject("Testing", 0) { Cancelled = true };
            library.Test(new List<string> { Folder }, state);

            Assert.False(state.Started);
            Assert.Equal(2, library.Items.Single().Files.Count);
        }

        [Fact]
        public void CancelStopsTheStageThatRuns()
        {
            Library library = LoadedFolder(out _, out _);
            var state = new StateObject("Loading", 0);
            bool busy = false;
            // The handler runs once the stage has started. It records that WorkInProgress is set
            // and then cancels, so the state is never finished and no file has its Source read.
            state.OnStarted += (sender, e) => { busy = library.WorkInProgress; library.Cancel(); };
            library.Load(state);

            Assert.True(busy);
            Assert.True(state.Cancelled);
            Assert.False(state.Finished);
            Assert.False(library.WorkInProgress);
            Assert.All(library.Items.Single().Files, f => Assert.Null(f.Source));
        }
    }
}
