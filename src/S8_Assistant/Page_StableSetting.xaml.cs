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
            uint[] numArray = new uint[] { (uint) this.S_GS_P_P.Value, (uint) this.S_GS_P_R.Value, (uint) this.S_GS_P_Y.Value, (uint) this.S_GS_P_V.Value, (uint) this.S_GS_P_H.Value, (uint) this.S_GS_P_B.Value };
            SGlobalVariable.EP_ARPidX_P = (int) numArray[0];
            SGlobalVariable.EP_ARPidX_D = (int) numArray[0];
            SGlobalVariable.EP_BalancePid_P = (int) numArray[5];
            SGlobalVariable.EP_ARPidY_P = (int) numArray[1];
            SGlobalVariable.EP_ARPidY_D = (int) numArray[1];
            SGlobalVariable.EP_BalancePid_P = (int) numArray[5];
            SGlobalVariable.EP_ARPidZ_P = (int) numArray[2];
            SGlobalVariable.EP_ASPid_P = numArray[3];
            SGlobalVariable.EP_GpsCtrP = (byte) numArray[4];
        }

        public void ShowParameter()
        {
            uint[] numArray = new uint[] { (uint) SGlobalVariable.EP_ARPidX_P, (uint) SGlobalVariable.EP_ARPidY_P, (uint) SGlobalVariable.EP_ARPidZ_P, SGlobalVariable.EP_ASPid_P, SGlobalVariable.EP_GpsCtrP, (uint) SGlobalVariable.EP_BalancePid_P };
            Slider[] sliderArray = new Slider[] { this.S_GS_P_P, this.S_GS_P_R, this.S_GS_P_Y, this.S_GS_P_V, this.S_GS_P_H, this.S_GS_P_B };
            for (int i = 0; i < sliderArray.Length; i++)
            {
                if (numArray[i] > sliderArray[i].Maximum)
                {
                    numArray[i] = (uint) sliderArray[i].Maximum;
                }
                sliderArray[i].Value = numArray[i];
                sliderArray[i].Background = null;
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
