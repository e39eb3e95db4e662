namespace S8_Assistant
{
    using RendaRo;
    using System.Windows.Controls;

    /// <summary>
    /// The System page: the flight controller's description.
    /// </summary>
    public partial class Page_System : Page
    {
        public Page_System()
        {
            this.InitializeComponent();
        }

        public void ShowParameter()
        {
            this.TB_HwNumber.Text = SGlobalVariable.HwNumber.ToString();
            this.TB_Manufacturer.Text = SGlobalVariable.Manufacturer.ToString();
            this.TB_SwNumber.Text = SGlobalVariable.SwNumber.ToString();
            this.TB_IdNumber.Text = SGlobalVariable.IdNumber.ToString();
            this.TB_FlightTime.Text = SGlobalVariable.FlightTime.ToString();
            this.TB_FlightDes.Text = SGlobalVariable.FlightDesString;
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
