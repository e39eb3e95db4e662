/*
 * Edits one signal line's colour, scale and zero offset in a dialog. The caller fills the public
 * fields before showing it; Loaded copies them into the controls, OK parses them back and closes,
 * and Cancel closes with the fields unchanged. Save writes LineData as one comma-separated line to
 * a file the user picks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.IO;
using Microsoft.Win32;

namespace EvneTor.Oscilloscope
{
    /// <summary>
    /// W_Osc_ItemAttribute.xaml 的交互逻辑
    /// </summary>
    public partial class W_Osc_ItemAttribute : Window
    {
        public W_Osc_ItemAttribute()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(W_Osc_ItemAttribute_Loaded);
        }

        private void W_Osc_ItemAttribute_Loaded(object sender, RoutedEventArgs e)
        {
            LineColor.SelectedColor = plinecolor;
            LineScale.Text = plinescale.ToString();
            LineZero.Text = plinezero.ToString();
        }   

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // TryParse uses the current culture; when either box does not hold a number the
            // dialog stays open with the fields unchanged, so Close is reached only with numbers.
            double scale;
            int zero;
            if (!double.TryParse(LineScale.Text, out scale) || !int.TryParse(LineZero.Text, out zero)) return;
            plinecolor = LineColor.SelectedColor;
            plinescale = scale;
            plinezero = zero;
            this.Close();
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public System.Windows.Media.Color plinecolor;
        public double plinescale;
        public int plinezero;
        public int[] LineData;
        public string linename;
        private void Button_Click_Save(object sender, RoutedEventArgs e)
        {
            // Example: {3, 5, 7} gives "3,5," from the loop and then "7", so the text is 3,5,7
            // with no trailing comma; an empty LineData gives an empty text.
            int i = 0;
            string str = "";
            for (i = 0; i < LineData.Length-1 ; i++)
                str += LineData[i].ToString() + ",";
            if (LineData.Length > 0) str += LineData[i].ToString();
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            saveFileDialog1.FileName = linename+".txt";  
         
            // ShowDialog returns false when the user cancels, and then nothing is written.
            if (saveFileDialog1.ShowDialog() == false) return;
            string localFilePath = saveFileDialog1.FileName; 
            File.WriteAllText(localFilePath,str);
        }
    }
}
