namespace DrarotixDSDFlightPlan.PPC
{
    /// <summary>
    /// Converts WPF colours and points to their GDI+ forms for WaveControl's drawing.
    /// </summary>
    public static class GdiConversions
    {
        public static System.Drawing.Color AsGdiColor(this System.Windows.Media.Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        public static System.Drawing.PointF AsGdiPointF(this System.Windows.Point point)
        {
            return new System.Drawing.PointF((float)point.X, (float)point.Y);
        }
    }
}
