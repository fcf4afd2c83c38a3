// The ads banner's host: a Windows Forms control on top of the WPF content. The ad service is not rebuilt
// here: the banner is a blank stand-in control (see README).
using BelnoBex.Utils;
using System.Windows;
using System.Windows.Controls;

namespace BelnoBex.View.Overlays
{
    public partial class WindowsFormsHostOverlay : UserControl
    {
        public WindowsFormsHostOverlay()
        {
            InitializeComponent();
        }

        public void ShowAdsBanner()
        {
            BannerHost.Child = new System.Windows.Forms.Panel();
            CommonUtils.MainVMInstance.WebBrowserOverlayVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Removes and disposes the banner on the window's dispatcher; called from a worker thread.
        /// </summary>
        public void UnloadAdsBanner()
        {
            Dispatcher.Invoke(() =>
            {
                System.Windows.Forms.Control banner = BannerHost.Child;
                BannerHost.Child = null;
                banner?.Dispose();
            });
        }
    }
}
