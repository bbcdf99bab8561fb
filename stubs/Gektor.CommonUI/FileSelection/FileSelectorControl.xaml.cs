// Stand-in for Gektor.CommonUI's FileSelectorControl (the maker's library, which can't be had):
// the path is valid only while it names an existing file, and each error is reported through Validation.ErrorEvent.
using Microsoft.Win32;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Gektor.CommonUI.FileSelection
{
    public partial class FileSelectorControl : UserControl
    {
        public static readonly DependencyProperty FilePathProperty =
            DependencyProperty.Register(nameof(FilePath), typeof(string), typeof(FileSelectorControl));

        public string FilePath
        {
            get { return (string)GetValue(FilePathProperty); }
            set { SetValue(FilePathProperty, value); }
        }

        public FileSelectorControl()
        {
            InitializeComponent();
            var binding = new Binding(nameof(FilePath))
            {
                Source = this,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                NotifyOnValidationError = true
            };
            binding.ValidationRules.Add(new ExistingFileRule());
            pathTextBox.SetBinding(TextBox.TextProperty, binding);
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            pathTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }

        private void OnButtonBrowseClick(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog();
            if (dialog.ShowDialog() == true)
            {
                pathTextBox.Text = dialog.FileName;
            }
        }

        private class ExistingFileRule : ValidationRule
        {
            public override ValidationResult Validate(object value, CultureInfo cultureInfo)
            {
                return File.Exists(value as string) ? ValidationResult.ValidResult : new ValidationResult(false, "Файл не найден");
            }
        }
    }
}
