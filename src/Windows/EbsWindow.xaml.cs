/*
 * A window with two text blocks, each of which opens a fixed web address in Internet Explorer when
 * clicked.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace CheckReportClient.Windows
{
    /// <summary>
    /// Логика взаимодействия для EbsWindow.xaml
    /// </summary>
    public partial class EbsWindow : Window
    {
        public EbsWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Process.Start can return null; otherwise the handle is released at once because the
        /// window does not track the browser.
        /// </summary>
        private void tblockNorrotor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var proc = Process.Start(new ProcessStartInfo("iexplore.exe", "www.operator-site.example"));
            if (proc != null) proc.Dispose();
        }

        private void tblockTelvidor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var proc = Process.Start(new ProcessStartInfo("iexplore.exe", "www.developer-site.example"));
            if (proc != null) proc.Dispose();
        }
    }
}
