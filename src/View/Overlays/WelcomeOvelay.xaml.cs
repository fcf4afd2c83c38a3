/*
 * An overlay whose view model is handed the main window's view model when it is constructed.
 */
using BelnoBex.ViewModel;
using System.Windows.Controls;

namespace BelnoBex.View.Overlays
{
    public partial class WelcomeOvelay : UserControl
    {
        public WelcomeOvelay(MainWindowVM mainWindow)
        {
            InitializeComponent();
            DataContext = new WelcomeVM { MainWindow = mainWindow };
        }
    }
}
