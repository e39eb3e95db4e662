using System;
using System.Windows;

namespace S8_Assistant
{
    /// <summary>
    /// Splash window, shown with ShowDialog on its own thread while the main window starts.
    /// </summary>
    public partial class Win_Startup : Window
    {
        public Win_Startup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closes the splash from any thread, on the splash's own thread.
        /// </summary>
        public void DoClose()
        {
            this.Dispatcher.BeginInvoke(new Action(this.Close));
        }
    }
}
