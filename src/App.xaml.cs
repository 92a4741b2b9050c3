using System.Windows;

namespace OTLoV
{
    /// <summary>
    /// The application; it opens MainWindow.
    /// </summary>
    public partial class App : Application
    {
    }
}
