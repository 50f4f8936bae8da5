/*
 * Opens the main window at startup; exactly one command-line argument becomes the target, while
 * zero or several arguments open it without one.
 */
using System.Windows;

namespace NationalInstruments.xnetIpStackInfo
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void App_Startup(object sender, StartupEventArgs args)
        {
            MainWindow mw;
            if (args.Args.Length == 1)
            {
                mw = new MainWindow(args.Args[0]);
            }
            else
            {
                mw = new MainWindow();
            }
            mw.Show();
        }
    }
}
