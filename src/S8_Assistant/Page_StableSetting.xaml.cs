/*
 * Connects six sliders to the stored gain values. ShowParameter copies the stored gains onto the
 * sliders, and UpdateParameterTable copies the slider values back into the stored fields. Changing
 * a slider turns its background red. ShowParameter clears that colour after setting each value, so
 * only the user's own changes stay marked. While the page is loaded, the timer callback rereads
 * the parameters.
 */
namespace S8_Assistant
{
    using RendaRo;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public partial class Page_StableSetting : Page
    {

        public Page_StableSetting()
        {
            this.InitializeComponent();
        }

        public void UpdateParameterTable()
        {
            // The array is ordered P, R, Y, V, H, B, and ShowParameter uses the same order.
            uint[] gains = new uint[] { (uint) this.S_GS_P_P.Value, (uint) this.S_GS_P_R.Value, (uint) this.S_GS_P_Y.Value, (uint) this.S_GS_P_V.Value, (uint) this.S_GS_P_H.Value, (uint) this.S_GS_P_B.Value };
            // For the X axis, the P and D gains both take the same slider value.
            SGlobalVariable.EP_ARPidX_P = (int) gains[0];
            SGlobalVariable.EP_ARPidX_D = (int) gains[0];
            SGlobalVariable.EP_BalancePid_P = (int) gains[5];
            SGlobalVariable.EP_ARPidY_P = (int) gains[1];
            SGlobalVariable.EP_ARPidY_D = (int) gains[1];
            SGlobalVariable.EP_BalancePid_P = (int) gains[5];
            SGlobalVariable.EP_ARPidZ_P = (int) gains[2];
            SGlobalVariable.EP_ASPid_P = gains[3];
            // The unchecked byte cast keeps only the low eight bits, so 300 would store 44.
            SGlobalVariable.EP_GpsCtrP = (byte) gains[4];
        }

        public void ShowParameter()
        {
            uint[] gains = new uint[] { (uint) SGlobalVariable.EP_ARPidX_P, (uint) SGlobalVariable.EP_ARPidY_P, (uint) SGlobalVariable.EP_ARPidZ_P, SGlobalVariable.EP_ASPid_P, SGlobalVariable.EP_GpsCtrP, (uint) SGlobalVariable.EP_BalancePid_P };
            Slider[] sliders = new Slider[] { this.S_GS_P_P, this.S_GS_P_R, this.S_GS_P_Y, this.S_GS_P_V, this.S_GS_P_H, this.S_GS_P_B };
            for (int i = 0; i < sliders.Length; i++)
            {
                // A stored gain above the slider's maximum is shown at that maximum.
                if (gains[i] > sliders[i].Maximum)
                {
                    gains[i] = (uint) sliders[i].Maximum;
                }
                sliders[i].Value = gains[i];
                // This runs after the Value is set, because setting the Value fires
                // Slider_ValueChanged and turns the slider red.
                sliders[i].Background = null;
            }
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ((Slider) sender).Background = Brushes.Red;
        }

        public void Time2CallEventHandler(object sender)
        {
        }

        public void TimeCallEventHandler(object sender)
        {
            if (base.IsLoaded)
            {
                SGlobalVariable.ReadParameterFromAircraft();
            }
        }
    }
}
