/*
 * Renders an oscilloscope-style view by drawing with GDI+ into a pinned Bgr32 byte array and
 * copying that array into a WriteableBitmap shown by img1. On each size change, Event_SizeChanged
 * rebuilds the buffer, its Graphics and the bitmap while holding Mut_BitMapMem, then draws the
 * grid and puts it on screen. Callers draw a frame by calling DrawBackground, then DrawLineData
 * for each signal, then RefreshBitMap, which moves to the UI thread when needed. The mouse
 * handlers only change Scale, StartTime, WaveZero and SelectRect, and those values show on the
 * next frame drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using DrarotixDSDFlightPlan.PPC;
using System.Drawing;
using Point = System.Windows.Point;
namespace OscilloscopeControl
{
    /// <summary>
    /// WaveControl.xaml 的交互逻辑
    /// </summary>
    /// 
    public partial class WaveControl : UserControl
    {
          /// <summary>
          /// Pair of integer coordinates; DrawLineData fills one per sample alongside the WPF
          /// points it draws.
          /// </summary>
          public struct CPPPOINT
        {
            [MarshalAsAttribute(UnmanagedType.AsAny)]
            public int x;

            [MarshalAsAttribute(UnmanagedType.AsAny)]
            public int y;
        }

        /// <summary>
        /// Graphics over the pinned buffer. It is null until the first non-empty size change, which
        /// is why DrawBackground checks it.
        /// </summary>
        protected Graphics GDIGraphics;

        protected InteropBitmap InteropBitmap;

        /// <summary>
        /// Pixel bytes that GDI+ writes and RefreshBitMap copies into wBitMap, four bytes per
        /// pixel, with rows of BitmapWidth * bpp bytes.
        /// </summary>
        protected byte[] BitMapMem;

        protected IntPtr MapViewPointer;

        /// <summary>
        /// Pins BitMapMem so the address handed to the GDI+ Bitmap stays valid; it is freed and
        /// taken again whenever the buffer is replaced.
        /// </summary>
        private GCHandle BitMapMemHandle;

        public int BitmapHeight;

        public int BitmapWidth;

        private const uint FILE_MAP_ALL_ACCESS = 983071u;

        private const uint PAGE_READWRITE = 4u;

        /// <summary>
        /// Bgr32 has 32 bits per pixel, so this is 4.
        /// </summary>
        private int bpp = System.Windows.Media.PixelFormats.Bgr32.BitsPerPixel / 8;
        private Graphics GetGdiGraphics(IntPtr mapViewPointer)
        {
            Graphics result;
            // This Bitmap constructor wraps the memory at mapViewPointer without copying, so
            // drawing lands directly in BitMapMem. PArgb and Bgr32 both store each pixel as blue,
            // green, red and then a fourth byte, so WPF reads the colours GDI+ writes.
            Bitmap image = new Bitmap(this.BitmapWidth, this.BitmapHeight, BitmapWidth * bpp, System.Drawing.Imaging.PixelFormat.Format32bppPArgb, mapViewPointer);
            result = Graphics.FromImage(image);
            // SourceCopy writes colours as given instead of blending them with what is already in
            // the buffer.
            result.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
            result.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;
            result.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
            return result;
        }

        public void Clear(System.Windows.Media.Color bC)
        {
            this.GDIGraphics.Clear(bC.AsGdiColor());
        }

        public void DrawLine(Point point1, Point point2, System.Windows.Media.Color color, double thickness)
        {
            System.Drawing.Pen pen = new System.Drawing.Pen(color.AsGdiColor(), (float)thickness);
            this.GDIGraphics.DrawLine(pen, point1.AsGdiPointF(), point2.AsGdiPointF());
            pen.Dispose();
        }

        public void DrawLines(List<Point> points, System.Windows.Media.Color color, float thickness)
        {
            // GDI+ DrawLines needs at least two points, so shorter lists draw nothing.
            if (points.Count < 2)
            {
                return;
            }
            System.Drawing.Pen pen = new System.Drawing.Pen(color.AsGdiColor(), thickness);
            PointF[] array = new PointF[points.Count];
            for (int i = 0; i < points.Count; i++)
            {
                array[i] = points[i].AsGdiPointF();
            }
            this.GDIGraphics.DrawLines(pen, array);
            pen.Dispose();
        }


        public void DrawLine(int x1, int y1, int x2, int y2, System.Windows.Media.Color c)
        {
            using (System.Drawing.Pen pen = new System.Drawing.Pen(c.AsGdiColor()))
                this.GDIGraphics.DrawLine(pen, new PointF(x1, y1), new PointF(x2, y2));
        }

        private void InitializeBitMap()
        {
            // Example: 450 by 300 pixels gives 450 * 300 * 4 = 540000 bytes.
            uint byteCount = (uint)(this.BitmapWidth * this.BitmapHeight * bpp);
            // A zero size occurs before layout; the old buffer, Graphics and bitmap are then kept
            // as they are.
            if (byteCount == 0u)
            {
                return;
            }
            this.BitMapMem = new byte[byteCount];
            // The old pin is released before the new array is pinned, otherwise the old array
            // would stay pinned and could never be collected.
            if (this.BitMapMemHandle.IsAllocated)
            {
                this.BitMapMemHandle.Free();
            }
            this.BitMapMemHandle = GCHandle.Alloc(this.BitMapMem, GCHandleType.Pinned);
            this.MapViewPointer = Marshal.UnsafeAddrOfPinnedArrayElement(this.BitMapMem, 0);
            this.GDIGraphics = this.GetGdiGraphics(this.MapViewPointer);
            // Creating the bitmap at the device DPI makes one bitmap pixel map to one device pixel
            // under Stretch.None.
            PresentationSource presentationSource = PresentationSource.FromVisual(this);
            double dpiX = 96.0;
            double dpiY = 96.0;
            if (presentationSource != null)
            {
                dpiX = 96.0 * presentationSource.CompositionTarget.TransformToDevice.M11;
                dpiY = 96.0 * presentationSource.CompositionTarget.TransformToDevice.M22;
            }
            this.wBitMap = new WriteableBitmap(this.BitmapWidth, this.BitmapHeight, dpiX, dpiY, PixelFormats.Bgr32, null);
            this.img1.Source = this.wBitMap;
            this.img1.Stretch = Stretch.None;
            // A new byte array is all zeros, which Bgr32 shows as black, so the grid is drawn and
            // shown at once.
            this.DrawBackground();
            this.RefreshBitMap();
        }

        private delegate void _RefreshBitMap();
        private WriteableBitmap wBitMap;
        private bool IsMouseKeyDown = false;
        private Point MousePointOnPress;
        /// <summary>
        /// Where the right button went down, relative to the plot area; it anchors SelectRect.
        /// </summary>
        private Point SelectPointOnPress;
        private bool IsKeyDown = false;
        /// <summary>
        /// Event_SizeChanged holds this while it swaps the buffer and the Graphics, so a thread
        /// that takes it before drawing never uses a buffer that is being replaced.
        /// </summary>
        public System.Threading.Mutex Mut_BitMapMem = new System.Threading.Mutex();
        /// <summary>
        /// Horizontal pixels between consecutive samples in DrawLineData, also used to space the
        /// vertical grid lines.
        /// </summary>
        public int StepLen = 2;
        /// <summary>
        /// Pixel distance between the horizontal grid lines above and below the centre line.
        /// </summary>
        public int GridHeight = 25;
        /// <summary>
        /// Number of samples that fit to the right of the label column, set on each size change;
        /// for example (450 - 50) / 2 = 200, and 0 when the control is narrower than the column.
        /// </summary>
        public int MaxDrawLineLength;
        /// <summary>
        /// X is stored relative to the plot area, that is minus HeadWidth; DrawBackground adds
        /// HeadWidth back when it draws the rectangle.
        /// </summary>
        public Rect SelectRect;
        /// <summary>
        /// Used only by DrawBackground, which spaces the vertical grid lines every 1000 /
        /// UpdateInterval_ms samples.
        /// </summary>
        public int UpdateInterval_ms = 25;
        /// <summary>
        /// Width in pixels of the left column that holds the value labels; samples are drawn to its
        /// right.
        /// </summary>
        public int HeadWidth = 50;
        /// <summary>
        /// Vertical pixels per signal unit, changed by the mouse wheel and used for both the
        /// samples and the grid labels.
        /// </summary>
        public double Scale = 1;
        /// <summary>
        /// Moved by horizontal drag and never below zero; it shifts the vertical grid and is
        /// printed at the bottom left.
        /// </summary>
        public int StartTime = 0;
        /// <summary>
        /// Signal value shown on the centre line; vertical drag changes it.
        /// </summary>
        public double WaveZero = 0;
        private System.Windows.Media.Color _BackgroundColor;
        private System.Windows.Media.Color _BackLineColor;
        private System.Windows.Media.Color _SelectRectColor;
        public WaveControl()
        {
            this.InitializeComponent();
            // Preview events reach this handler for key presses anywhere inside the control, and
            // Focusable lets img1_MouseMove_1 give the control keyboard focus.
            this.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(img1_KeyUpDown_1);
            this.PreviewKeyUp += new System.Windows.Input.KeyEventHandler(img1_KeyUpDown_1);  
            this.Focusable = true;
            this.SizeChanged+=new SizeChangedEventHandler(Event_SizeChanged);
            this.Loaded+=new RoutedEventHandler(OnLoad);
        }
        
       void OnLoad(object sender,RoutedEventArgs e)
        {
        }

        private void Event_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.Mut_BitMapMem.WaitOne();

            // The sizes come from the root Grid's actual layout size, truncated to whole pixels.
            BitmapWidth = (int)((FrameworkElement)this.Content).ActualWidth;
            BitmapHeight = (int)((FrameworkElement)this.Content).ActualHeight;

            this.InitializeBitMap();
            this.MaxDrawLineLength = Math.Max(0, (BitmapWidth - HeadWidth) / StepLen);
            this.Mut_BitMapMem.ReleaseMutex();
        }
        public void RefreshBitMap()
        {
            // A WriteableBitmap may only be touched on the thread that owns it, so calls from
            // other threads are run synchronously on the dispatcher thread and return after the
            // copy is done.
            if (this.Dispatcher.Thread != Thread.CurrentThread)
            {
                this.Dispatcher.Invoke(new _RefreshBitMap(this.RefreshBitMap), new object[0]);
                return;
            }
            this.wBitMap.Lock();
            // Copies the whole buffer every time; the stride of BitmapWidth * bpp matches the row
            // layout GDI+ writes.
            this.wBitMap.WritePixels(new System.Windows.Int32Rect(0, 0, BitmapWidth, BitmapHeight), this.BitMapMem, BitmapWidth * bpp, 0);
            this.wBitMap.AddDirtyRect(new System.Windows.Int32Rect(0, 0, this.BitmapWidth, this.BitmapHeight));
            this.wBitMap.Unlock();
        }

        private void img1_MouseWheel_1(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Step sizes, one per decimal digit. Scrolling up adds the largest step not above
            // Scale, so 1 becomes 1.1 and 0.05 becomes 0.06. Scrolling down subtracts the smallest
            // of the first four steps that is at least Scale, or 0.1 if none is, so 1 becomes 0.9.
            // After the loop i is 4, so the result is never below 0.00001. Nothing is redrawn
            // here; the new Scale shows on the next frame.
            double[] DampingByDig = new double[] { 0.1, 0.01, 0.001, 0.0001, 0.00001 };
            int Index = -1;
            if (e.Delta > 0)
            {
                Index = DampingByDig.Length - 1;
                for (int i = DampingByDig.Length - 1; i > -1; i--)
                {
                    if (Scale >= DampingByDig[i]) Index = i;
                }
                Scale += DampingByDig[Index];
            }
            else
            {
                Index = 0;
                int i;
                for (i = 0; i < DampingByDig.Length - 1; i++)
                {
                    if (Scale <= DampingByDig[i]) Index = i;
                }
                Scale -= DampingByDig[Index];
                if (Scale < DampingByDig[i]) Scale = DampingByDig[i];
            }
        }

        private void img1_MouseLeftButtonUpDown_1(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Pressed means the button went down; that position becomes the anchor for the drag
            // deltas in img1_MouseMove_1.
            if (e.ButtonState == System.Windows.Input.MouseButtonState.Pressed)
            {
                IsMouseKeyDown = true;
                MousePointOnPress = System.Windows.Input.Mouse.GetPosition(img1);
            }
            else IsMouseKeyDown = false;
        }

        private void img1_MouseRightButtonUpDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ButtonState == System.Windows.Input.MouseButtonState.Pressed)
            {
                IsKeyDown = true;
                  // X is kept relative to the plot area and clamped, so a press over the label
                  // column starts at the plot's left edge.
                  SelectRect.X = System.Windows.Input.Mouse.GetPosition(img1).X - HeadWidth; ;
                SelectRect.Y = System.Windows.Input.Mouse.GetPosition(img1).Y;
                if (SelectRect.X < 0)
                {
                    SelectRect.X = 0;
                }
                SelectPointOnPress = SelectRect.TopLeft;
            }
            else
                IsKeyDown = false;
        }

        private void img1_MouseMove_1(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (IsKeyDown)
            {
                if (System.Windows.Input.Mouse.GetPosition(img1).X > HeadWidth)
                {
                    // Rect(Point, Point) spans the press point and the pointer in either order, so
                    // dragging left or up still gives a non-negative size. The rectangle is only
                    // updated while the pointer is right of the label column.
                    SelectRect = new System.Windows.Rect(SelectPointOnPress, new System.Windows.Point(System.Windows.Input.Mouse.GetPosition(img1).X - HeadWidth, System.Windows.Input.Mouse.GetPosition(img1).Y));
                }
            }
            // Taking focus on every move lets the Preview key handlers fire while the pointer is
            // over the control.
            System.Windows.Input.Keyboard.Focus(this);
            if (!IsMouseKeyDown) return;
            // Dragging left gives a positive dx and moves StartTime forward. The anchor is reset
            // below, so each move adds only its own delta.
            double dx = MousePointOnPress.X - System.Windows.Input.Mouse.GetPosition(img1).X;
            StartTime += (int)(dx);
            if (StartTime < 0) StartTime = 0;
            double dy = System.Windows.Input.Mouse.GetPosition(img1).Y - MousePointOnPress.Y;
            // Pixel movement is divided by Scale to get signal units: at Scale 2, a 10 pixel drag
            // down raises WaveZero by 5.
            WaveZero += dy/Scale;
            MousePointOnPress = System.Windows.Input.Mouse.GetPosition(img1);
        }

        private void img1_KeyUpDown_1(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        public System.Windows.Media.Color GridBackgroundColor
        {
            get
            {
                return this._BackgroundColor;
            }
            // Setting either grid colour redraws the background into the buffer at once without
            // calling RefreshBitMap, which erases any lines drawn since the last background.
            set
            {
                this._BackgroundColor = value;
                this.DrawBackground();
            }
        }

        public System.Windows.Media.Color BackLineColor
        {
            get
            {
                return this._BackLineColor;
            }
            set
            {
                this._BackLineColor = value;
                this.DrawBackground();
            }
        }

        /// <summary>
        /// Read only by DrawBackground, so a change shows on the next background draw.
        /// </summary>
        public System.Windows.Media.Color SelectRectColor
        {
            get
            {
                return this._SelectRectColor;
            }
            set
            {
                this._SelectRectColor = value;
            }
        }



        /// <summary>
        /// Plots LineLength samples from linedata starting at StartIndex, one every StepLen pixels
        /// to the right of HeadWidth; the caller keeps StartIndex + LineLength inside the array
        /// after the clamp to MaxDrawLineLength. Each sample becomes y = (WaveZero - (sample -
        /// linezero)) * Scale * linezoom, clamped to plus or minus BitmapHeight and drawn at row y
        /// + BitmapHeight / 2.
        /// </summary>
        public void DrawLineData(int[] linedata, int StartIndex, int LineLength, System.Windows.Media.Color c, double linezoom,int linezero)
        {
            if (LineLength > this.MaxDrawLineLength) LineLength = MaxDrawLineLength;
            List<Point> points = new List<Point>();
            CPPPOINT[] cPPPOINTs = new CPPPOINT[LineLength];
            int x;
            double y;
            int hw = BitmapHeight / 2;
            for ( x = 0; x < LineLength; x++)
            {
                // Example with height 400, Scale 1, linezoom 1, linezero 0 and WaveZero 0: sample
                // 100 gives y = -100 and row 100, above the centre, which is the grid line
                // labelled 100.
                y = -(linedata[StartIndex++] -linezero);
                y += this.WaveZero;
                y *= Scale * linezoom;
                // Clamping keeps every point within one bitmap height beyond the visible area.
                if (y > BitmapHeight)
                    y = BitmapHeight;
                else if (y < -BitmapHeight) y = -BitmapHeight;
                points.Add(new Point(x * StepLen + HeadWidth, y + hw));
                cPPPOINTs[x].x = x * StepLen + HeadWidth;
                cPPPOINTs[x].y = (int)(-y + hw);
            }
            // Drawn with a 2 pixel pen into the buffer only; RefreshBitMap shows it.
            this.DrawLines(points, c, 2);
        }

        /// <summary>
        /// Repaints the whole buffer: border, centre line, labelled horizontal grid, time grid,
        /// scale and start labels, and the selection rectangle. It writes only into BitMapMem, so
        /// signal lines are drawn after it and RefreshBitMap follows.
        /// </summary>
        public void DrawBackground()
        {
            if (this.GDIGraphics == null)
            {
                return;
            }
            this.Clear(this._BackgroundColor);
            using (System.Drawing.Pen border = new System.Drawing.Pen(this._BackLineColor.AsGdiColor(), 1f))
                this.GDIGraphics.DrawRectangle(border, new System.Drawing.Rectangle(0, 0, this.BitmapWidth - 1, this.BitmapHeight - 1));
            int centerY = this.BitmapHeight / 2;
            Font font = new Font("Arial", 8f);
            this.GDIGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
            this.GDIGraphics.TextContrast = 5;
            SolidBrush brush = new SolidBrush(this._BackLineColor.AsGdiColor());
            StringFormat stringFormat = new StringFormat();
            stringFormat.Alignment = StringAlignment.Far;
            this.DrawLine(this.HeadWidth, centerY, this.BitmapWidth - 1, centerY, System.Windows.Media.Colors.Black);
            using (SolidBrush black = new SolidBrush(System.Windows.Media.Colors.Black.AsGdiColor()))
                this.GDIGraphics.DrawString(this.WaveZero.ToString("F1"), font, black, new System.Drawing.Rectangle(0, centerY - 7, this.HeadWidth, 16), stringFormat);

            // Lines go out from the centre in both directions every GridHeight pixels and stop
            // within 16 pixels of the edges so the labels fit. A line i pixels below the centre is
            // labelled WaveZero - i / Scale and one above it WaveZero + i / Scale; at Scale 2 with
            // GridHeight 25 the labels are 12.5 apart.
            for (int i = this.GridHeight; i < (centerY - 16); i += this.GridHeight)
            {
                int lineY = centerY + i;
                this.DrawLine(this.HeadWidth, lineY, this.BitmapWidth - 1, lineY, this._BackLineColor);
                double lineValue = this.WaveZero - (i / this.Scale);
                this.GDIGraphics.DrawString(lineValue.ToString("F1"), font, brush, new System.Drawing.Rectangle(0, lineY - 7, this.HeadWidth, 16), stringFormat);
                lineY = centerY - i;
                this.DrawLine(this.HeadWidth, lineY, this.BitmapWidth - 1, lineY, this._BackLineColor);
                lineValue = this.WaveZero + (i / this.Scale);
                this.GDIGraphics.DrawString(lineValue.ToString("F1"), font, brush, new System.Drawing.Rectangle(0, lineY - 7, this.HeadWidth, 16), stringFormat);
            }
            // timeGridStep is the pixel width of 1000 / UpdateInterval_ms samples: with 25 ms and
            // StepLen 2 it is 80. The first line is offset by the scrolled distance so the lines move
            // with the data while panning: StartTime 30 gives 60 % 80 = 60 and a first line at 80 +
            // 50 - 60 = 70, then 150 and 230.
            int timeGridStep = 1000 / this.UpdateInterval_ms;
            timeGridStep *= this.StepLen;
            int timeGridX = (this.StartTime * this.StepLen) % timeGridStep;
            if (timeGridX != 0)
            {
                timeGridX = timeGridStep + (this.HeadWidth - timeGridX);
            }
            else
            {
                timeGridX = this.HeadWidth;
            }
            while (timeGridX < this.BitmapWidth)
            {
                this.DrawLine(timeGridX, 0, timeGridX, this.BitmapHeight - 1, this.BackLineColor);
                timeGridX += timeGridStep;
            }
            this.DrawLine(this.HeadWidth, 0, this.HeadWidth, this.BitmapHeight - 1, this.BackLineColor);
            this.GDIGraphics.DrawString("s" + this.Scale.ToString("F5"), font, brush, new System.Drawing.Rectangle(0, 0, this.HeadWidth, 16), stringFormat);
            this.GDIGraphics.DrawString("T" + this.StartTime.ToString(""), font, brush, new System.Drawing.Rectangle(0, this.BitmapHeight - 16, this.HeadWidth, 16), stringFormat);
            System.Drawing.Pen pen = new System.Drawing.Pen(this._SelectRectColor.AsGdiColor());
            // SelectRect X is relative to the plot area, so HeadWidth is added back; the
            // coordinates are truncated to whole pixels.
            this.GDIGraphics.DrawRectangle(pen, new System.Drawing.Rectangle(((int)this.SelectRect.X) + this.HeadWidth, (int)this.SelectRect.Y, (int)this.SelectRect.Width, (int)this.SelectRect.Height));
            pen.Dispose();
            stringFormat.Dispose();
            brush.Dispose();
            font.Dispose();
        }
    }
}
