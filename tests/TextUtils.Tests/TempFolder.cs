using System;
using System.IO;
using TextUtils;

namespace TextUtils.Tests
{
    /// <summary>
    /// Gives each test a folder of its own, removed afterwards, and writes templates into it.
    /// </summary>
    public abstract class TempFolder : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        protected TempFolder() => Directory.CreateDirectory(Folder);

        public void Dispose() => Directory.Delete(Folder, true);

        protected string Write(string Name, string Text)
        {
            string path = Path.Combine(Folder, Name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, Text);
            return path;
        }

        protected static string Template(string Rules, string Files = "*.log") =>
            $"<Template Name=\"Log\" Files=\"{Files}\">{Rules}</Template>";

        /// <summary>
        /// A library whose templates folder holds the given template.
        /// </summary>
        protected Library LibraryWith(string Template)
        {
            Write("templates/t.xml", Template);
            var library = new Library();
            library.Templates.Path = Path.Combine(Folder, "templates");
            return library;
        }

        /// <summary>
        /// Lines pasted as a fragment named a.log and cut by the given rules.
        /// </summary>
        protected dFile Cut(string Rules, params string[] Lines)
        {
            Library library = LibraryWith(Template(Rules));
            library.AddItem("a.log", Lines);
            return library.Items[0].Files[0];
        }
    }
}
