/*
 * Code-behind for the main window: it makes one view model the grid's data context and forwards
 * clicks to it, passing the password box text on refresh.
 */
using System;
using System.Windows;

namespace NationalInstruments.xnetIpStackInfo
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private IpStackInfoViewModel vm;

        public MainWindow()
        {
            InitializeComponent();

            vm = new IpStackInfoViewModel();
            mainGrid.DataContext = vm;
        }

        /// <summary>
        /// Chains to the parameterless constructor so vm exists before Target is set.
        /// </summary>
        public MainWindow(String target) : this()
        {
            vm.Target = target;
        }

        private async void OnRefreshIpStackInfoClick(object sender, RoutedEventArgs e)
        {
            // Export builds a new save dialog on each click.
            await vm.RefreshIpStackInfo(passwordBox.Password);
        }

        private void OnExportDataClick(object sender, RoutedEventArgs e)
        {
            vm.ExportDataToFile(new IpStackSaveFileDialog());
        }
    }
}
