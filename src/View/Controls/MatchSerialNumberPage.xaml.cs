using BelnoBex.ViewModel;
using System.Windows.Controls;

namespace BelnoBex.View.Controls
{
    /// <summary>
    /// Shown while the printer is looked for; its view model starts the match.
    /// </summary>
    public partial class MatchSerialNumberPage : UserControl
    {
        public MatchSerialNumberPage()
        {
            InitializeComponent();
            DataContext = new MatchSerialNumberPageVM();
        }
    }
}
