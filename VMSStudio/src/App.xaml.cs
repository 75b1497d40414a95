using System.Windows;

namespace VMSStudio
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// MainWindow is built in code, so it is created here. Its constructor shows the size
        /// dialog and closes the window when no size is chosen; a closed window leaves Windows
        /// and is not shown.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            MainWindow window = new MainWindow();
            if (Windows.Count > 0) window.Show();
        }
    }
}
