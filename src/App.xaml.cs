using System.Windows;

namespace PhotoViewer
{
    /// <summary>
    /// The start: MainWindow decides for itself whether it shows, hides or shuts the program down.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            new MainWindow();
        }
    }
}
