using System.Windows.Controls;

namespace S8_Assistant
{
    /// <summary>
    /// Sensor oscilloscope page.
    /// </summary>
    public partial class Page_SensorView : Page
    {
        public Page_SensorView()
        {
            InitializeComponent();
        }
    }
}
