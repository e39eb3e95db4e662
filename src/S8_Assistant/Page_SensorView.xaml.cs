using System.Windows.Controls;
using RendaRo;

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
            Osc1.CreateLine(new string[] { "Att X", "Att Y", "Att Z", "Pitch", "Roll", "Throttle", "Yaw", "Battery" }, 2000);
            Osc1.StartWork(20);
        }

        // Asks the flight controller for record data while the page is shown.
        public void Time2CallEventHandler(object sender)
        {
            if (this.IsLoaded)
            {
                byte[] data = new byte[1];
                SGlobalVariable.mUsbCommunication.SenderPackToUsart(ref data, SGlobalVariable.CI_GetRecData, 0);
            }
        }

        // Charts one sample of the record data.
        public void ShowParameter()
        {
            SGlobalVariable.tRecordData record = SGlobalVariable.RecordData;
            Osc1.WriteData(new int[] { (int)record.fAttX, (int)record.fAttY, (int)record.fAttZ,
                record.RcInput[0], record.RcInput[1], record.RcInput[2], record.RcInput[3], record.BatteryVoltage });
        }
    }
}
