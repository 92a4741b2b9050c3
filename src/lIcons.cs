using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace OTLoV
{
    /// <summary>
    /// Icons of the navigation tree's top nodes. The images are placeholders: blank 16x16 PNGs.
    /// They are frozen, since the tree is built off the UI thread.
    /// </summary>
    public static class lIcons
    {
        public static ImageSource FileIcon { get; } = Load("file.png");
        public static ImageSource FolderIcon { get; } = Load("folder.png");

        private static ImageSource Load(string Name)
        {
            var image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri("pack://application:,,,/OTLoV;component/Icons/" + Name);
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            image.Freeze();
            return image;
        }
    }
}
