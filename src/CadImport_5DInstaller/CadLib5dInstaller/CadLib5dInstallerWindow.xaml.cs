/*
 * A dialog that asks for a file path and lets the user confirm only while no validation errors are
 * pending. It counts validation errors that bubble up from its child bindings and enables or
 * disables the OK button after each change. Its height is fixed once the window is created. OK
 * sets DialogResult to true, so a caller's ShowDialog returns true and the caller can read
 * CadLibFilePath.
 */
using Gektor.CommonUI.FileSelection;
using Gektor.CommonUI.Windows;
using System;
using System.Windows;
using System.Windows.Controls;

namespace CadLib5dInstaller
{
    /// <summary>
    /// Логика взаимодействия для CadLib5dInstallerWindow.xaml
    /// </summary>
    public partial class CadLib5dInstallerWindow : BaseConverterWindow
    {
        /// <summary>
        /// Net number of outstanding validation errors; OK is enabled only while it is zero.
        /// </summary>
        private int _errorCount = 0;

        public string CadLibFilePath
        {
            get { return cadLibFileSelector.FilePath; }
            set { cadLibFileSelector.FilePath = value; }
        }

        public CadLib5dInstallerWindow()
        {
            InitializeComponent();
            AddHandler(Validation.ErrorEvent, new RoutedEventHandler(OnErrorEvent));
            SourceInitialized += OnSourceInitialized;
        }

        private void OnSourceInitialized(object sender, EventArgs e)
        {
            // Min and max height are set to the same rounded-up value, so the user can't change
            // the window's height.
            MinHeight = MaxHeight = Math.Ceiling(ActualHeight);
        }

        private void OnErrorEvent(object sender, RoutedEventArgs e)
        {
            // An Added action raises the count and any other action lowers it. For example, two
            // errors followed by one removal leaves 1, so OK stays disabled.
            if (e is ValidationErrorEventArgs validationEventArgs)
            {
                if (validationEventArgs.Action == ValidationErrorEventAction.Added)
                {
                    _errorCount += 1;
                }
                else
                {
                    _errorCount -= 1;
                }
            }
            okButton.IsEnabled = _errorCount == 0;
        }

        private void OnButtonOkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
