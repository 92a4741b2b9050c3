/*
 * Two observable lists, the paths to load and the favourite folders, are bound to their list
 * controls, so each add or remove shows at once; callers read copies of both once the dialog
 * closes. Paths come from a file dialog, a folder dialog or a double-clicked favourite, all
 * through AddNew, which skips paths already listed. OK sets DialogResult to true, which closes a
 * window shown with ShowDialog.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace OTLoV
{
    /// <summary>
    /// Chooses the files and folders to load, and edits the favourite folders.
    /// </summary>
    public partial class LoadWindow : Window
    {
        private readonly ObservableCollection<string> _Selected, _Favorites;

        /// <summary>
        /// The files and folders to load.
        /// </summary>
        public List<string> SelectedItems => _Selected.ToList();
        public List<string> FavoriteFolders => _Favorites.ToList();

        /// <summary>
        /// Either list may be null; the previous choice is listed at the start.
        /// </summary>
        public LoadWindow(List<string> SelectedItems, List<string> FavoriteFolders)
        {
            InitializeComponent();
            // The caller's lists are copied into new collections, so edits made here do not change
            // them.
            _Selected = new ObservableCollection<string>(SelectedItems ?? new List<string>());
            _Favorites = new ObservableCollection<string>(FavoriteFolders ?? new List<string>());
            Selected_List.ItemsSource = _Selected;
            Favorites_List.ItemsSource = _Favorites;
        }

        /// <summary>
        /// Contains uses exact, case-sensitive string equality, so the same path written with other
        /// casing or a trailing separator is added again.
        /// </summary>
        private static void AddNew(ObservableCollection<string> List, IEnumerable<string> Paths)
        {
            foreach (string path in Paths)
                if (!List.Contains(path)) List.Add(path);
        }

        private void AddFiles_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog() { Multiselect = true, Title = "Choose files to load" };
            if (dialog.ShowDialog(this) == true) AddNew(_Selected, dialog.FileNames);
        }

        private void AddFolder_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog() { Description = "Choose a folder to load", ShowNewFolderButton = false };
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) AddNew(_Selected, new[] { dialog.SelectedPath });
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            // The selection is copied first, because removing from _Selected changes SelectedItems
            // while it would be enumerated.
            foreach (string path in Selected_List.SelectedItems.Cast<string>().ToList()) _Selected.Remove(path);
        }

        private void AddFavorite_Click(object sender, RoutedEventArgs e)
        {
            // Only entries that are existing folders at the time of the click become favourites;
            // files and missing folders are passed over.
            AddNew(_Favorites, Selected_List.SelectedItems.Cast<string>().Where(Directory.Exists).ToList());
        }

        private void RemoveFavorite_Click(object sender, RoutedEventArgs e)
        {
            if (Favorites_List.SelectedItem is string folder) _Favorites.Remove(folder);
        }

        private void Favorites_List_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (Favorites_List.SelectedItem is string folder) AddNew(_Selected, new[] { folder });
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
