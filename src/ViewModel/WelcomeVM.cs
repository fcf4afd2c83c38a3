/*
 * Backs the welcome overlay. IsHideWelcome maps a per-user registry value, and MainWindowVM's
 * constructor reads it to decide whether to show the overlay. SaveCommand closes the overlay and
 * goes to the serial number matching page. When the checkbox is ticked, it also saves that the
 * welcome should be hidden next time.
 */
using HP.SupportFramework.Common.Utilities;
using HP.SupportFramework.UI.ViewModel;
using BelnoBex.Utils;
using Microsoft.Win32;
using System;
using System.Windows.Input;
using BelnoBex.View;

namespace BelnoBex.ViewModel
{
    /// <summary>
    /// This class binds all the controls(Checkbox and OK button) present in the welcome overlay
    /// </summary>
    public class WelcomeVM : ViewModelBase
    {
        #region Declaration

        private bool _chkIsDoNotShowMessageSelected;
        private ICommand m_SaveCommand;
        private MainWindowVM _mainWindow;
        #endregion

        #region Property
        /// <summary>
        /// Property of the ICommand which is used in Agreement View
        /// </summary>
        public ICommand SaveCommand
        {
            get { return m_SaveCommand; }
            set { m_SaveCommand = value; }
        }
        /// <summary>
        /// Property of the Mainwindow
        /// </summary>
        public MainWindowVM MainWindow
        {
            get { return _mainWindow; }
            set { _mainWindow = value; }
        }

        public bool IsHideWelcome
        {
            get
            {
                // Opened read-only: a missing key or a missing value (defaulting to "True") both
                // give false, so the welcome shows. A stored "False" converts to false and returns
                // true, which hides it.
                using (RegistryKey hideWelcomeRk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\" + CommonUtils.GetHPPath() + "\\HPSF\\BelnoBex\\", false))
                {
                    if (hideWelcomeRk != null)
                    {
                        object welcome = hideWelcomeRk.GetValue("welcome", "True");
                        return !Convert.ToBoolean(welcome);
                    }
                }
                return false;
            }
            set
            {
                try
                {
                    // Opened for writing and created when missing; any exception is caught below
                    // and only logged, leaving the setting unchanged.
                    RegistryKey editRegistry = Registry.CurrentUser.OpenSubKey("SOFTWARE\\" + CommonUtils.GetHPPath() + "\\HPSF\\BelnoBex\\", true);
                    if (editRegistry == null)
                        editRegistry = Registry.CurrentUser.CreateSubKey("SOFTWARE\\" + CommonUtils.GetHPPath() + "\\HPSF\\BelnoBex\\");

                    // The stored value means "show the welcome", so hiding it stores "False".
                    using (editRegistry)
                    {
                        if (value == true)
                        {
                            editRegistry.SetValue("welcome", "False");
                        }
                        else
                            editRegistry.SetValue("welcome", "True");
                    }
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("exception in WelcomeVM IsHideWelcome property: " + Environment.NewLine + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Property sets as true on select of don't show again agreement check box
        /// </summary>
        public bool ChkIsDoNotShowMessageSelected
        {
            get { return _chkIsDoNotShowMessageSelected; }
            set
            {
                // Returning early on an equal value avoids a redundant change notice to the bound
                // checkbox.
                if (_chkIsDoNotShowMessageSelected == value)
                {
                    return;
                }
                _chkIsDoNotShowMessageSelected = value;
                OnPropertyChanged("ChkIsDoNotShowMessageSelected");
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// parameterless Consturction
        /// </summary>
        public WelcomeVM()
        {
            SaveCommand = new RelayCommand(HandleSave);
        }
        #endregion Constructor

        #region Methods

        /// <summary>
        /// Runs on the UI thread, where the command is invoked, so the Invoke runs inline. The
        /// overlay is hidden and navigation happens before the hide flag is saved. An unticked box
        /// writes nothing, so a hide setting saved earlier stays in place.
        /// </summary>
        private void HandleSave(object sender)
        {
            try
            {
                System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(() =>
                {
                    HP.SupportFramework.UI.Navigation.Navigator.SetOverlayVisibility(false);
                    HP.SupportFramework.UI.Navigation.Navigator.NavigateToUserControl(CommonUtils.GetMatchSerialNumberPage());
                    if (ChkIsDoNotShowMessageSelected)
                    {
                        IsHideWelcome = true;
                    }
                });
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("exception in WelcomeVM HandleSave(): " + Environment.NewLine + ex.ToString());
            }
        }
        #endregion
    }
}
