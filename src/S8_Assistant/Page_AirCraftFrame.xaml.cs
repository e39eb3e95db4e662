/*
 * Lets the user pick one of eight multirotor frame layouts and edit a 32-value motor mix, keeping
 * both in the EEPROM image held in SGlobalVariable. Clicking a frame outline calls switchmap,
 * which highlights it, stores its index in the upper nibble of EP_FType_FS, and copies that
 * frame's row of FrameMixTable into the EEPROM words and the text boxes. ShowParameter reads the
 * frame index, mix words and start throttle back out to the page. UpdateParameterTable writes the
 * edited boxes and slider back. WriteMotorMix packs the values four signed bytes per word, and
 * ShowParameter unpacks them in the same byte order.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using RendaRo;

namespace S8_Assistant
{
    /// <summary>
    /// Frame selection and motor mixing page.
    /// </summary>
    public partial class Page_AirCraftFrame : Page
    {
        // One row per frame type (X4, I4, I6, X6, X8, I8, Y6, X8_2):
        // 8 pitch, 8 roll, 8 yaw and 8 throttle factors.
        private static readonly sbyte[,] FrameMixTable = new sbyte[,]
        {
            { 100, -100, -100, 100, 0, 0, 0, 0, -100, -100, 100, 100, 0, 0, 0, 0, -100, 100, -100, 100, 0, 0, 0, 0, 100, 100, 100, 100, 0, 0, 0, 0 },
            { 100, 0, -100, 0, 0, 0, 0, 0, 0, -100, 0, 100, 0, 0, 0, 0, -100, 100, -100, 100, 0, 0, 0, 0, 100, 100, 100, 100, 0, 0, 0, 0 },
            { 100, 100, -100, -100, -100, 100, 0, 0, 0, -100, -100, 0, 100, 100, 0, 0, -100, 100, -100, 100, -100, 100, 0, 0, 100, 100, 100, 100, 100, 100, 0, 0 },
            { 100, 0, -100, -100, 0, 100, 0, 0, -100, -100, -100, 100, 100, 100, 0, 0, -100, 100, -100, 100, -100, 100, 0, 0, 100, 100, 100, 100, 100, 100, 0, 0 },
            { 50, -50, -50, 50, 50, -50, -50, 50, -50, -50, 50, 50, -50, -50, 50, 50, -50, -50, -50, -50, 50, 50, 50, 50, 50, 50, 50, 50, 50, 50, 50, 50 },
            { 100, 100, 0, -100, -100, -100, 0, 100, 0, -100, -100, -100, 0, 100, 100, 100, -100, 100, -100, 100, -100, 100, -100, 100, 100, 100, 100, 100, 100, 100, 100, 100 },
            { 50, -100, 50, 50, -100, 50, 0, 0, -50, 0, 50, -50, 0, 50, 0, 0, -100, -100, -100, 100, 100, 100, 0, 0, 100, 100, 100, 100, 100, 100, 0, 0 },
            { 100, 100, -100, -100, -100, -100, 100, 100, -100, -100, -100, -100, 100, 100, 100, 100, -100, 100, -100, 100, -100, 100, -100, 100, 100, 100, 100, 100, 100, 100, 100, 100 }
        };

        public Page_AirCraftFrame()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Order matters: index i is factor group i/8 (pitch, roll, yaw, throttle) for motor i%8,
        /// matching the columns of FrameMixTable and the byte order in the EEPROM words.
        /// </summary>
        private TextBox[] GetMotorTextBoxes()
        {
            return new TextBox[]
            {
                TB_Motor0P, TB_Motor1P, TB_Motor2P, TB_Motor3P, TB_Motor4P, TB_Motor5P, TB_Motor6P, TB_Motor7P,
                TB_Motor0R, TB_Motor1R, TB_Motor2R, TB_Motor3R, TB_Motor4R, TB_Motor5R, TB_Motor6R, TB_Motor7R,
                TB_Motor0Y, TB_Motor1Y, TB_Motor2Y, TB_Motor3Y, TB_Motor4Y, TB_Motor5Y, TB_Motor6Y, TB_Motor7Y,
                TB_Motor0T, TB_Motor1T, TB_Motor2T, TB_Motor3T, TB_Motor4T, TB_Motor5T, TB_Motor6T, TB_Motor7T
            };
        }

        private Path[] GetFramePaths()
        {
            // The position in this array is the frame number stored in EP_FType_FS and passed to
            // switchmap.
            return new Path[] { FS_X4, FS_I4, FS_I6, FS_X6, FS_X8, FS_I8, FS_Y6, FS_X8_2 };
        }

        /// <summary>
        /// Packs each run of four signed values into one int, lowest byte first, at consecutive
        /// words from EP_MotorMix, so 32 values fill 8 words and the length must be a multiple of
        /// four; for example 100, -100, -100, 100 become bytes 0x64, 0x9C, 0x9C, 0x64 and the word
        /// 0x649C9C64.
        /// </summary>
        private static void WriteMotorMix(sbyte[] mix)
        {
            int word = 0;
            for (int i = 0; i < mix.Length; i += 4)
            {
                // Masking with 255 drops the sign extension of negative values so they don't spill
                // into the higher bytes.
                SGlobalVariable.SysEEPRom[SGlobalVariable.EP_MotorMix + word] =
                    (mix[i] & 255) | (mix[i + 1] & 255) << 8 | (mix[i + 2] & 255) << 16 | (mix[i + 3] & 255) << 24;
                word++;
            }
        }

        public void UpdateParameterTable()
        {
            TextBox[] boxes = GetMotorTextBoxes();
            sbyte[] mix = new sbyte[32];
            bool valid = true;
            for (int i = 0; i < mix.Length; i++)
            {
                // The &= still parses every box after a failure; a failed parse leaves 0 in that
                // slot, but then the whole mix is discarded.
                valid &= sbyte.TryParse(boxes[i].Text, out mix[i]);
            }
            // A box that holds no number from -128 to 127 leaves the stored mix as it is.
            if (valid) WriteMotorMix(mix);

            // The slider value is truncated to an int and then narrowed to sbyte.
            SGlobalVariable.EP_GasBias = (sbyte)(int)SD_StartGas.Value;
        }

        public void ShowParameter()
        {
            Path[] paths = GetFramePaths();
            foreach (Path path in paths)
            {
                path.Fill = Brushes.Red;
            }

            // The frame number is the upper nibble of EP_FType_FS, 0 to 15, and anything above 7
            // is shown as the last frame; for example 0x63 gives 6, the Y6 outline.
            int frame = (int)(SGlobalVariable.EP_FType_FS >> 4 & 15);
            if (frame > paths.Length - 1)
            {
                frame = paths.Length - 1;
            }
            // Only the frame is marked; the stored motor mix is shown as read, not the frame's
            // default table.
            paths[frame].Fill = new SolidColorBrush(Color.FromArgb(255, 8, 255, 0));

            sbyte[] mix = new sbyte[32];
            int word = 0;
            for (int i = 0; i < mix.Length; i += 4)
            {
                int value = SGlobalVariable.SysEEPRom[SGlobalVariable.EP_MotorMix + word];
                // Casting the masked byte back to sbyte restores the sign, so 0x9C reads as -100.
                mix[i] = (sbyte)(value & 255);
                mix[i + 1] = (sbyte)(value >> 8 & 255);
                mix[i + 2] = (sbyte)(value >> 16 & 255);
                mix[i + 3] = (sbyte)(value >> 24 & 255);
                word++;
            }

            TextBox[] boxes = GetMotorTextBoxes();
            for (int i = 0; i < boxes.Length; i++)
            {
                // The format pads to three digits after any sign, so 5 shows as 005 and -100 as
                // -100, which TryParse in UpdateParameterTable accepts again.
                boxes[i].Text = mix[i].ToString("000");
            }

            SD_StartGas.Value = SGlobalVariable.EP_GasBias;
        }

        /// <summary>
        /// x must be 0 to 7; a larger index throws at paths[x], after every outline has already
        /// turned red.
        /// </summary>
        public void switchmap(int x)
        {
            Path[] paths = GetFramePaths();
            foreach (Path path in paths)
            {
                path.Fill = Brushes.Red;
            }
            paths[x].Fill = new SolidColorBrush(Color.FromArgb(255, 8, 255, 0));

            // Keeps the lower nibble and replaces the upper one; with EP_FType_FS at 0x23 and x at
            // 6 the result is 0x63.
            SGlobalVariable.EP_FType_FS = (byte)(SGlobalVariable.EP_FType_FS & 15 | x << 4);

            sbyte[] mix = new sbyte[32];
            for (int i = 0; i < mix.Length; i++)
            {
                mix[i] = FrameMixTable[x, i];
            }
            // The EEPROM image changes at once, before any call to UpdateParameterTable.
            WriteMotorMix(mix);

            // The boxes show the frame's table, so UpdateParameterTable takes it.
            TextBox[] boxes = GetMotorTextBoxes();
            for (int i = 0; i < boxes.Length; i++)
            {
                boxes[i].Text = mix[i].ToString("000");
            }
        }

        private void FS_X4_MouseDown(object sender, MouseButtonEventArgs e)
        {
            switchmap(0);
        }

        private void FS_I4_MouseDown(object sender, MouseButtonEventArgs e)
        {
            switchmap(1);
        }

        private void FS_I6_MouseDown(object sender, MouseButtonEventArgs e)
        {
            switchmap(2);
        }

        private void FS_X6_MouseDown(object sender, MouseButtonEventArgs e)
        {
            switchmap(3);
        }

        private void FS_X8_MouseDown(object sender, MouseButtonEventArgs e)
        {
            switchmap(4);
        }

        private void FS_I8_MouseDown(object sender, MouseButtonEventArgs e)
        {
            switchmap(5);
        }

        private void FS_Y6_MouseDown(object sender, MouseButtonEventArgs e)
        {
            switchmap(6);
        }

        private void FS_X8_2_MouseDown(object sender, MouseButtonEventArgs e)
        {
            switchmap(7);
        }

        public void TimeCallEventHandler(object sender)
        {
            // The read request goes out only while this page is shown.
            if (this.IsLoaded)
            {
                SGlobalVariable.ReadParameterFromAircraft.Invoke();
            }
        }

        public void Time2CallEventHandler(object sender)
        {
        }

        // Only digits and the minus sign reach the text box.
        private void TextBox_KeyDown_1(object sender, KeyEventArgs e)
        {
            // Every key is swallowed first, and only the two minus keys and the main and keypad
            // digit keys are let through, so Backspace, Delete and the arrow keys are blocked as
            // well.
            e.Handled = true;
            if (e.Key == Key.Subtract || e.Key == Key.OemMinus)
            {
                e.Handled = false;
            }
            if ((e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || (e.Key >= Key.D0 && e.Key <= Key.D9))
            {
                e.Handled = false;
            }
        }
    }
}
