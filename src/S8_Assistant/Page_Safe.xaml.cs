/*
 * Shows and edits the failsafe, voltage, range-limit, speed and stick-scale settings kept in
 * SGlobalVariable, turning stored integers into display units and back. ShowParameter fills the
 * controls from the stored values and turns the text boxes black. UpdateParameterTable reverses
 * each conversion and writes the results back. If any conversion throws, it copies a snapshot of
 * SysEEPRom back over the array. Typing in a box turns it red until the next ShowParameter. While
 * the page is loaded, the timer callback asks the aircraft for its parameters again.
 */
namespace S8_Assistant
{
    using RendaRo;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    public partial class Page_Safe : Page
    {
        public Page_Safe()
        {
            this.InitializeComponent();
        }

        public void ShowParameter()
        {
            // Only the low four bits hold the failsafe choice, and bit 0 picks between the two.
            // For example, 0x31 & 15 gives 1, which selects go-home.
            uint failsafe = SGlobalVariable.EP_FType_FS & 15;
            if ((failsafe & 1) == 0)
            {
                this.RB_Hover.IsChecked = true;
            }
            else
            {
                this.RB_GoHome.IsChecked = true;
            }
            // Voltages are stored in tenths of a volt, so a stored 105 shows as "10.5".
            this.TB_AlarmVol.Text = (((double) SGlobalVariable.EP_AlarmVol) / 10).ToString();
            this.TB_LandVol.Text = (((double) SGlobalVariable.EP_LandingVol) / 10).ToString();
            this.TB_LandVol.Foreground = Brushes.Black;
            this.TB_AlarmVol.Foreground = Brushes.Black;
            this.TB_Diameter.Foreground = Brushes.Black;
            this.TB_Altitude.Foreground = Brushes.Black;
            // List index 0 stands for a stored value of 3, which matches the +3 in
            // UpdateParameterTable.
            this.CB_SafeAltitude.SelectedIndex = SGlobalVariable.EP_SafeAltitude - 3;
            // The radius is stored in units of four, so a stored 25 shows as a diameter of "100".
            this.TB_Diameter.Text = (SGlobalVariable.EP_RadiusLimit * 4).ToString();
            this.TB_Altitude.Text = SGlobalVariable.EP_AltitudeLimit.ToString();
            // The speed is clamped into 4..12 so the list index stays in 0..8. The clamped value
            // is also written back to the global.
            if (SGlobalVariable.EP_NavMaxSpeed < 4)
            {
                SGlobalVariable.EP_NavMaxSpeed = 4;
            }
            if (SGlobalVariable.EP_NavMaxSpeed > 12)
            {
                SGlobalVariable.EP_NavMaxSpeed = 12;
            }
            this.CB_MFSpeed.SelectedIndex = SGlobalVariable.EP_NavMaxSpeed - 4;
            // Only the value 2 selects the circle option; every other value shows AOC.
            if (SGlobalVariable.EP_AOC_CIR == 2)
            {
                this.RB_CH62_Cir.IsChecked = true;
            }
            else
            {
                this.RB_CH62_AOC.IsChecked = true;
            }
            this.S_StickScale.Value = SGlobalVariable.EP_Stick_Scale;
        }

        public void Time2CallEventHandler(object sender)
        {
        }

        public void TimeCallEventHandler(object sender)
        {
            // The read runs only while this page is loaded, so the timer does nothing while
            // another page is shown.
            if (base.IsLoaded)
            {
                SGlobalVariable.ReadParameterFromAircraft();
            }
        }

        public void UpdateParameterTable()
        {
            // The snapshot is taken before the first write. Without the rollback, fields written
            // before a failing box would keep their new values.
            int[] before = (int[]) SGlobalVariable.SysEEPRom.Clone();
            try
            {
                // The checked cast turns an out-of-range value into an exception. "12.6" stores
                // 126, but "26" gives 260, overflows the byte and goes to the catch.
                SGlobalVariable.EP_AlarmVol = checked((byte) (Convert.ToDouble(this.TB_AlarmVol.Text) * 10));
                SGlobalVariable.EP_LandingVol = checked((byte) (Convert.ToDouble(this.TB_LandVol.Text) * 10));
                // The high four bits are kept and the low four are cleared. Hover therefore writes
                // 0 to the low bits, and go-home sets bit 0.
                uint typeAndFailsafe = SGlobalVariable.EP_FType_FS & 240;
                if (this.RB_GoHome.IsChecked == true)
                {
                    typeAndFailsafe |= 1;
                }
                SGlobalVariable.EP_FType_FS = (byte) typeAndFailsafe;
                SGlobalVariable.EP_SafeAltitude = (byte) (this.CB_SafeAltitude.SelectedIndex + 3);
                // Dividing by four and casting truncates the result, so "102" gives 25.5, stores
                // 25 and shows again as 100.
                SGlobalVariable.EP_RadiusLimit = checked((byte) (Convert.ToDouble(this.TB_Diameter.Text) / 4));
                SGlobalVariable.EP_AltitudeLimit = checked((byte) Convert.ToDouble(this.TB_Altitude.Text));
                SGlobalVariable.EP_NavMaxSpeed = (byte) (this.CB_MFSpeed.SelectedIndex + 4);
                if (this.RB_CH62_Cir.IsChecked == true)
                {
                    SGlobalVariable.EP_AOC_CIR = 2;
                }
                else
                {
                    SGlobalVariable.EP_AOC_CIR = 1;
                }
                SGlobalVariable.EP_Stick_Scale = (byte) this.S_StickScale.Value;
            }
            catch (Exception)
            {
                // A box that holds no number, or one beyond its byte, leaves all of this page's
                // values as they were.
                Array.Copy(before, SGlobalVariable.SysEEPRom, before.Length);
            }
        }

        /// <summary>
        /// Red marks an edit that has not been saved; ShowParameter turns the box black again.
        /// </summary>
        private void TB_KeyDown(object sender, KeyEventArgs e)
        {
            ((TextBox) sender).Foreground = Brushes.Red;
        }

        private void TB_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            double value;
            // Text that is not a number is left unchanged.
            if (!double.TryParse(((TextBox) sender).Text, out value))
            {
                return;
            }
            // Each wheel notch moves the value by 0.1, up for a positive delta and down otherwise.
            // This path does not turn the box red.
            if (e.Delta > 0)
            {
                value += 0.1;
            }
            else
            {
                value -= 0.1;
            }
            ((TextBox) sender).Text = value.ToString();
        }
    }
}
