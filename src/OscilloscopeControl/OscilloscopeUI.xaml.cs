/*
 * Draws several live signal channels in a scrolling chart. CreateLine sizes a buffer of linelen
 * samples per channel and builds one checkbox-and-label item per channel; WriteData adds one
 * sample for every channel at a shared fill position that wraps to zero at the buffer end. A
 * DispatcherTimer started by StartWork calls timer_Tick, which picks the visible sample window,
 * copies each enabled channel's slice out of the buffer and hands it to the WaveControl captured
 * when it loads. PashDraw pauses the view: while it is set, new samples are dropped and the window
 * stops following the newest data.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Media.Effects;
using EvneTor.Oscilloscope;
namespace OscilloscopeControl
{
    /// <summary>
    /// OscilloscopeUI.xaml 的交互逻辑
    /// </summary>
    public partial class OscilloscopeUI : UserControl
    {
        #region 绘制线控制
        /// <summary>
        /// Pause flag: the square button sets it and the triangle clears it.
        /// </summary>
        public bool PashDraw = false;
        public string[]     LineName = null;
        public Color[]      LineColor=null;
        public float[]      LineZoom;//线缩放
        public int[]        LineZero;
        /// <summary>
        /// Indexed [line, sample] and stored row by row, so line i's samples are contiguous from
        /// element i × LineLength; the block copies rely on that layout.
        /// </summary>
        public int[,]       LineData = null;
        public Int32        LineLength = 0;
        /// <summary>
        /// Lines start disabled and are drawn only after their checkbox is ticked.
        /// </summary>
        public bool[]       LineEnable=null;
        public int          FillCount = 0;
        public int          DrawPosition = 0;


        public Thread UpdateThread;
        public int[] TestDataList;
        public long DrawUseTime = 0;

        /// <summary>
        /// First sample and sample count of the window drawn on the last tick.
        /// </summary>
        public int DisplayIndex = 0;
        public int DisplayLen = 0;
        /// <summary>
        /// Next sample slot WriteData fills, shared by all lines.
        /// </summary>
        public int DataFillCnt = 0;
        
        /// <summary>
        /// CreateLine and timer_Tick set this to LineLength, so WriteData wraps at the buffer
        /// length.
        /// </summary>
        public int MaxPointNumber = 1000;
        #endregion


        /// <summary>
        /// Null until the WaveControl raises Loaded; timer ticks do nothing until then.
        /// </summary>
        public WaveControl Osc1;//obj for wavectrl
        private WaveItem[] LineControlList;//obj for LineName Array
        private DispatcherTimer TimerSP;//Updata the window content
        /// <summary>
        /// contractor
        /// </summary>
        public OscilloscopeUI()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// Start the sample process
        /// </summary>
        /// <param name="redrawrate">redraw rate in Hz</param>
        public void StartWork(int redrawrate)
        {
            if (TimerSP != null) TimerSP.Stop();
            TimerSP = new DispatcherTimer();
            // The interval is 1000 / redrawrate ms, so 20 Hz gives 50 ms; a rate of 0 throws
            // DivideByZeroException, and rates above 1000 give a zero interval.
            TimerSP.Interval = new TimeSpan(0, 0, 0, 0, 1000 / redrawrate);
            TimerSP.IsEnabled = true;
            TimerSP.Tick += timer_Tick;
        }
        #region StoryBoard animation
        /// <summary>
        /// Builds the width animation that slides the line panel open or shut; the ratios are the
        /// fractions of the duration spent speeding up and slowing down, and HoldEnd keeps the
        /// final width.
        /// </summary>
        private DoubleAnimation AnimationDoMove(double to,double ar,double dr, double duration)
        {
            DoubleAnimation ad = new DoubleAnimation();
            ad.To = to;
            ad.Duration = TimeSpan.FromSeconds(duration);//持续时间
            ad.AccelerationRatio = ar;//加速度
            ad.DecelerationRatio = dr;//减速度
            ad.FillBehavior = FillBehavior.HoldEnd;//定格在最后状态
            return ad;
        }
        #endregion

        #region 随机数
        /// <summary>
        /// 获取随机的颜色值（较浓）
        /// </summary>
        /// <returns></returns>
        public Color GetRandomColor()
        {
            // Red and green come from separately seeded generators and fall in 0 to 253.
            Random RandomNum_First = new Random(Guid.NewGuid().GetHashCode());
            Random RandomNum_Sencond = new Random((int)DateTime.Now.Ticks);
            //为了在白色背景上显示，尽量生成深色
            int int_Red = RandomNum_First.Next(255 - 1);
            int int_Green = RandomNum_Sencond.Next(255 - 1);
            // Blue makes up the rest of a total of 400, clamped to 0–255: red 100 and green 50
            // give blue 250, and red 250 with green 200 give 0.
            int int_Blue = (int_Red + int_Green > 400) ? 0 : 400 - int_Red - int_Green;
            int_Blue = (int_Blue > 255 ? 255 : int_Blue);
            return Color.FromRgb((byte)int_Red, (byte)int_Green, (byte)int_Blue);
        }
        #endregion
        /// <summary>
        /// Create Line for show and save data that you want display.
        /// </summary>
        /// <param name="LineNameList"></param>
        /// <param name="linelen"></param>
        public void CreateLine(string[] LineNameList,int linelen)
        {
            // Resets the fill and view positions and discards earlier data, since the buffers are
            // reallocated for the new line count and length.
            DataFillCnt=0;
            DisplayIndex=0;
            LineLength=linelen;
            MaxPointNumber = linelen;

            LineName = new string[LineNameList.Length];
            LineColor = new Color[LineNameList.Length];
            LineZoom = new float[LineNameList.Length];
            LineZero = new int[LineNameList.Length];
            LineData = new int[LineNameList.Length, linelen];
            LineEnable = new bool[LineNameList.Length];

            DrawPosition = FillCount = 0;
            this.Expander_Line_Item.Children.Clear();
            LineControlList = new WaveItem[LineNameList.Length];
            for (int i = 0; i < LineNameList.Length; i++)
            {
                LineName[i] = i.ToString() + "|" + LineNameList[i];
                LineColor[i] = GetRandomColor();
                LineZoom[i] = 1;
                LineZero[i] = 0;
                LineEnable[i] = false;
                
                LineControlList[i] = new WaveItem();
                LineControlList[i].Label1.Content = LineNameList[i] + System.Environment.NewLine + "0000";
                // The control names hold the index (lb3, l3) so the shared handlers can recover it
                // with Substring.
                LineControlList[i].CheckBox1.Name = "lb" + i.ToString();
                LineControlList[i].Label1.Foreground = new SolidColorBrush(LineColor[i]);
                LineControlList[i].Label1.MouseRightButtonDown += Label1_MouseRightButtonDown;
                LineControlList[i].Label1.Name = "l" + i.ToString();

                LineControlList[i].Label1.ToolTip = LineNameList[i];
                LineControlList[i].CheckBox1.Click += LB_MouseDown; ;
                LineControlList[i].Margin = new Thickness(5, 0, 0, 0);
                this.Expander_Line_Item.Children.Add(LineControlList[i]);
            }
        }

        void Label1_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The label name l3 gives index 3; the dialog gets the line's colour, scale, name and
            // zero, and a copy of the samples from DisplayIndex up to DataFillCnt, empty when the
            // fill position lies before DisplayIndex.
            int index = Convert.ToInt32(((Label)sender).Name.Substring(1));
            W_Osc_ItemAttribute attributeWindow = new W_Osc_ItemAttribute();
            attributeWindow.plinecolor = LineColor[index];
            attributeWindow.plinezero = LineZero[index];
            attributeWindow.plinescale = LineZoom[index];
            attributeWindow.linename = LineName[index];
            attributeWindow.LineData = new int[Math.Max(0, DataFillCnt - DisplayIndex)];
            attributeWindow.Title = ((Label)sender).Content.ToString();
            // The element offset LineLength × index + DisplayIndex finds that range in the
            // row-by-row buffer, at 4 bytes an element.
            Buffer.BlockCopy(LineData, (LineLength * index + DisplayIndex) * 4, attributeWindow.LineData, 0, attributeWindow.LineData.Length * 4);
            // ShowDialog blocks until the dialog closes; its colour, zero and scale are then
            // written back to the line.
            attributeWindow.ShowDialog();
            LineColor[index] = attributeWindow.plinecolor;
            LineZero[index] = attributeWindow.plinezero;
            LineZoom[index] = (float)attributeWindow.plinescale;
            ((Label)sender).Foreground = new SolidColorBrush(attributeWindow.plinecolor);
        }

       
        private void LB_MouseDown(object sender, RoutedEventArgs e)
        {
            // The name lb3 gives index 3; the line's enable flag follows the checkbox.
            int index = Convert.ToInt32(((CheckBox)sender).Name.Substring(2));
            if (((CheckBox)sender).IsChecked == true)
                LineEnable[index] = true;
            else
                LineEnable[index] = false;
        }
        #region 点击滑块的显隐

        private void Label_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            // Opens the line panel to 160 px.
            this.Expander_Line.BeginAnimation(FrameworkElement.WidthProperty, this.AnimationDoMove(160, 0.1, 0.5, 0.5));
        }
        private void Expander_Line_MouseLeave(object sender, MouseEventArgs e)
        {
        }
        private void Expander_Line_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Collapses the panel to 1 px rather than 0.
            this.Expander_Line.BeginAnimation(FrameworkElement.WidthProperty, this.AnimationDoMove(1, 0.1, 0.5, 0.5));
        }
        #endregion
        #region 滑块鼠标生命周期

        private void Path_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            this.PashDraw = false;
        }
        private void Rectangle_PreviewMouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            this.PashDraw = true;
        }
        #endregion
        #region  绘制全局
        private void timer_Tick(object sender, EventArgs e)
        {
            if (Osc1 == null) return;
            // The WaveControl gets the whole interval in milliseconds.
            Osc1.UpdateInterval_ms = (int)TimerSP.Interval.TotalMilliseconds;
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            MaxPointNumber = LineLength;
            Osc1.DrawBackground();//scan背景
            // With no lines created LineLength is 0, so only the background is refreshed; this
            // also keeps the null LineEnable from being read.
            if (MaxPointNumber < 1)
            {
                Osc1.RefreshBitMap();
                
                return;
            }
            // Resumes from where the last tick started; while running with more than one screen of
            // data, the view moves on one sample per tick.
            DisplayIndex = Osc1.StartTime;
            if (!PashDraw)
            {
                if (DataFillCnt > Osc1.MaxDrawLineLength)
                    DisplayIndex++;
            }
            // Clamps the window to the filled data and, once more than a screen is filled, pins
            // its end to the newest sample; for example, screen 500, DataFillCnt 700 and StartTime
            // 200 give index 201 and length 499, then index 200 and length 500, drawing samples
            // 200–699.
            DisplayLen = Osc1.MaxDrawLineLength;
            if (DataFillCnt < Osc1.MaxDrawLineLength)
                DisplayLen = DataFillCnt;
            if (DisplayIndex > DataFillCnt)
                DisplayLen = 0;
            else if (DisplayIndex + DisplayLen > DataFillCnt)
                DisplayLen = DataFillCnt - DisplayIndex;
            if (DisplayLen < Osc1.MaxDrawLineLength && DataFillCnt > Osc1.MaxDrawLineLength)
            {
                DisplayIndex = DataFillCnt - Osc1.MaxDrawLineLength;
                DisplayLen = Osc1.MaxDrawLineLength;
            }
            // Keeps the window inside the buffer.
            if (DisplayIndex + DisplayLen >= MaxPointNumber)
                DisplayIndex = MaxPointNumber - DisplayLen;
            for (int i = 0; i < LineEnable.Length; i++)
            {
                if (LineEnable[i] == true)
                {
                    //获取数据
                    TestDataList = new int[DisplayLen];
                    // Start of line i, then DisplayIndex ints further on at 4 bytes each.
                    Buffer.BlockCopy(LineData, (LineLength * i + DisplayIndex) * 4, TestDataList, 0, DisplayLen * 4);
                    Osc1.DrawLineData(TestDataList, 0, DisplayLen, LineColor[i], LineZoom[i], LineZero[i]);
                }
            }
            //显示图片
            Osc1.RefreshBitMap();
            // Milliseconds spent on this tick.
            DrawUseTime = stopWatch.ElapsedMilliseconds;
            // Saved so the next tick starts from this window.
            Osc1.StartTime = DisplayIndex;
            
        }
        public void WriteData(int[] wdata)
        {
            // Nothing is stored before CreateLine or while paused.
            if (LineData == null || PashDraw)
                return;
            int len = wdata.Length;
            // Values beyond the line count are dropped; lines given no value keep whatever that
            // slot already held.
            if (wdata.Length > LineEnable.Length) len = LineEnable.Length;
            for (int i = 0; i < len; i++)
            {
                LineData[i, DataFillCnt] = wdata[i];
                // Each line's label shows its newest value under its name.
                LineControlList[i].Label1.Content = LineName[i] + System.Environment.NewLine + wdata[i].ToString();
            }
            DataFillCnt++;
            // At the buffer end, filling restarts at slot 0 and the view returns to the start.
            if (DataFillCnt >= MaxPointNumber)//循环使用  清零
            {
                DataFillCnt = 0;
                if (Osc1 != null) Osc1.StartTime = 0;
            }
        }
        #endregion


        #region show test
        private void WaveControl_Loaded_1(object sender, RoutedEventArgs e)
        {
           
            // The chart surface is captured here, which lets timer ticks start drawing.
            Osc1 = (WaveControl)sender;

        }

        private void Expander_Line_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            // Collapses only when the panel is open wider than 10 px.
            if (this.Expander_Line.Width > 10)
            {
                this.Expander_Line.BeginAnimation(FrameworkElement.WidthProperty,
                        this.AnimationDoMove(1, 0.1, 0.5, 0.5));

            }
            
        }
        #endregion

    }
}
