/*
 * Asks whether to overwrite an existing log file and writes the answer to the logger. Both
 * overwrite buttons set OVERWRITE mode; they differ only in ResetExistingLogFileAccessMode (true
 * for once, false for always). The stop button closes without answering, and when the dialog
 * unloads unanswered it sets IssueStop on the logger.
 */
using Fenreria.Interfaces;
using Fenreria.Logger.UI.Properties;
using Fenreria.Interfaces.Logger;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Fenreria.Logger.UI
{
    /// <summary>
    /// A Dialog asking what to do if a log file exists
    /// </summary>
    public partial class OverWriteDlg : Window
    {
        /// <summary>
        /// Set by the overwrite choices; when it is false at unload, the logger is told to stop.
        /// </summary>
        bool answered;
        ILogger l;
        public OverWriteDlg(ILogger logger)
        {
            CultureInfo ci = SPGlobalization.GetGlobalization().GetCulture;
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
            InitializeComponent();
            l = logger;
            _userMessage.Text = Properties.Resources.overwriteUsrMessage1 + "\n\n" + Properties.Resources.overwriteUsrMessage2;
        }

        private void stopClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void alwaysOverwriteClick(object sender, RoutedEventArgs e)
        {
            answered = true;
            l.ExistingLogFileAccessMode = LogFileAccessMode.OVERWRITE;
            l.ResetExistingLogFileAccessMode = false;
            Close();
        }

        private void overwriteOnceClick(object sender, RoutedEventArgs e)
        {
            answered = true;
            l.ExistingLogFileAccessMode = LogFileAccessMode.OVERWRITE;
            l.ResetExistingLogFileAccessMode = true;
            Close();
        }

        private void unloadingClicked(object sender, RoutedEventArgs e)
        {
            if (answered) return;
            // IssueStop is set on a new thread, so the UI thread does not wait for the setter.
            var thread = new Thread(() =>
            {
                 l.IssueStop=true;
            });
            thread.Start();
        }
    }
}
