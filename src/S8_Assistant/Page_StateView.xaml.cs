/*
 * Shows live flight data from SGlobalVariable.RecordData. This includes two rotated models, a
 * compass, channel readouts, a throttle bar, the battery voltage and highlighted mode icons.
 * Time2CallEventHandler sends the request for fresh record data. TimeCallEventHandler rereads the
 * parameters. Both act only while the page is loaded, and ShowParameter only draws whatever
 * RecordData holds at that moment.
 */
namespace S8_Assistant
{
    using RendaRo;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;

    public partial class Page_StateView : Page
    {
        public Page_StateView()
        {
            this.InitializeComponent();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
        }

        public void ShowParameter()
        {
            // The roll and pitch angles are negated before the model is rotated, and its third
            // axis stays at zero.
            this.QModel_Attitude.Rotation(-SGlobalVariable.RecordData.fAttX, -SGlobalVariable.RecordData.fAttY, 0.0);
            // The compass image is rotated by the negative yaw angle.
            RotateTransform transform = new RotateTransform(-SGlobalVariable.RecordData.fAttZ);
            this.IMG_Compass.RenderTransform = transform;
            // Each label is taken from the first merged resource dictionary and followed by the
            // raw value of RcInput entries 10 to 16.
            this.TB_CH_Pitch.Text = Application.Current.Resources.MergedDictionaries[0]["LS_SV_CH_Pitch"].ToString() + ":" + SGlobalVariable.RecordData.RcInput[10];
            this.TB_CH_Roll.Text = Application.Current.Resources.MergedDictionaries[0]["LS_SV_CH_Roll"].ToString() + ":" + SGlobalVariable.RecordData.RcInput[11];
            this.TB_CH_Thr.Text = Application.Current.Resources.MergedDictionaries[0]["LS_SV_CH_Throttle"].ToString() + ":" + SGlobalVariable.RecordData.RcInput[12];
            this.TB_CH_Yaw.Text = Application.Current.Resources.MergedDictionaries[0]["LS_SV_CH_Yaw"].ToString() + ":" + SGlobalVariable.RecordData.RcInput[13];
            this.TB_CH_CH5.Text = Application.Current.Resources.MergedDictionaries[0]["LS_SV_CH_CH5"].ToString() + ":" + SGlobalVariable.RecordData.RcInput[14];
            this.TB_CH_CH6.Text = Application.Current.Resources.MergedDictionaries[0]["LS_SV_CH_CH6"].ToString() + ":" + SGlobalVariable.RecordData.RcInput[15];
            this.TB_CH_CH7.Text = Application.Current.Resources.MergedDictionaries[0]["LS_SV_CH_CH7"].ToString() + ":" + SGlobalVariable.RecordData.RcInput[16];
            // Stick entries 0, 1 and 3 are scaled by a tenth for the model. Entry 2, the throttle,
            // goes to the progress bar unscaled.
            this.QModel_RC.Rotation(-(SGlobalVariable.RecordData.RcInput[0] / 10.0), -(SGlobalVariable.RecordData.RcInput[1] / 10.0), -(SGlobalVariable.RecordData.RcInput[3] / 10.0));
            this.PB_Thrittle.Value = SGlobalVariable.RecordData.RcInput[2];
            // The voltage is in tenths, so 126 shows as "12.6v".
            this.TB_BatteryVoltage.Text = (((double) SGlobalVariable.RecordData.BatteryVoltage) / 10).ToString("F1") + "v";
            this.ShowWorkMode();
        }

        public void TimeCallEventHandler(object sender)
        {
            if (base.IsLoaded)
            {
                SGlobalVariable.ReadParameterFromAircraft();
            }
        }

        // Asks the flight controller for record data while the page is shown.
        public void Time2CallEventHandler(object sender)
        {
            if (base.IsLoaded)
            {
                // A one-byte buffer is passed by reference together with the CI_GetRecData
                // command.
                byte[] data = new byte[1];
                SGlobalVariable.mUsbCommunication.SenderPackToUsart(ref data, SGlobalVariable.CI_GetRecData, 0);
            }
        }

        private void ShowWorkMode()
        {
            // The masks pair by index with the icons below, and bit 0x10 has no icon.
            byte[] modeBits = new byte[] { 1, 2, 4, 8, 0x20 };
            Path[] modeIcons = new Path[] { this.IMG_M_Att, this.IMG_M_Alt, this.IMG_M_GPS, this.IMG_M_RTH, this.IMG_M_AOC };
            for (int i = 0; i < modeIcons.Length; i++)
            {
                // Each icon is reset to grey on every call, so a mode whose bit has cleared goes
                // dark. For example, FlightMode 0x05 lights Att and GPS.
                modeIcons[i].Fill = new SolidColorBrush(Color.FromArgb(0xff, 0x89, 0x8d, 0x87));
                if ((SGlobalVariable.RecordData.FlightMode & modeBits[i]) != 0)
                {
                    modeIcons[i].Fill = new SolidColorBrush(Color.FromArgb(0xff, 100, 0xff, 0));
                }
            }
        }
    }
}
