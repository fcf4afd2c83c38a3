using BelnoBex.Model;
using BelnoBex.Utils;
using BelnoBex.View;
using System.Windows;

namespace BelnoBex
{
    /// <summary>
    /// The start: /register and /unregister do their work and end; any other launch opens the main window.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var protocolManager = new CustomProtocolManager();
            if (protocolManager.ParsingError || protocolManager.RegisteringActionRequested() || protocolManager.UnregisteringActionRequested())
            {
                Shutdown();
                return;
            }
            PSDRAssemblyLoader.Load();
            // A silent launch runs the reset without showing the window.
            var mainWindow = new MainWindow();
            if (!CommandLineParser.IsSilentMode)
                mainWindow.Show();
        }
    }
}
