using BelnoBex.Utils;
using BelnoBex.ViewModel;
using System.Windows;

namespace BelnoBex.View
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // The ads banner host must exist before the printer match completes and shows the banner.
            CommonUtils.WindowsFormsHostOverlay = AdsBanner;
            CommonUtils.SetFlowDirection(this);
            var viewModel = new MainWindowVM { MainWindow = this };
            DataContext = viewModel;
            Closing += (sender, args) => viewModel.CloseApp.Execute(null);
        }
    }
}
