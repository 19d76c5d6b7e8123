// Stand-in for the WPF Sound Visualization Library, which no registry serves: the player
// interfaces and the three controls that Free Voice Changer uses, drawn plainly.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace WPFSoundVisualizationLib
{
    public interface ISoundPlayer : INotifyPropertyChanged
    {
        bool IsPlaying { get; }
    }

    public interface ISpectrumPlayer : ISoundPlayer
    {
        bool GetFFTData(float[] fftDataBuffer);
        int GetFFTFrequencyIndex(int frequency);
    }

    public interface IWaveformPlayer : ISoundPlayer
    {
        double ChannelPosition { get; set; }
        double ChannelLength { get; }
        float[] WaveformData { get; }
    }

    /// <summary>
    /// Shows a time as minutes, seconds and hundredths
    /// </summary>
    public class DigitalClock : TextBlock
    {
        private TimeSpan time;

        public DigitalClock()
        {
            FontSize = 24;
            Foreground = Brushes.LimeGreen;
            Time = TimeSpan.Zero;
        }

        public TimeSpan Time
        {
            get { return time; }
            set
            {
                time = value;
                Text = string.Format("{0:00}:{1:00}.{2:00}", (int)time.TotalMinutes, time.Seconds, time.Milliseconds / 10);
            }
        }
    }

    /// <summary>
    /// Bars of the player's spectrum from 20 Hz to 20 kHz, drawn while it plays
    /// </summary>
    public class SpectrumAnalyzer : FrameworkElement
    {
        /// <summary>
        /// The bar count and the 20 Hz to 20 kHz range are fixed in this stub, whereas the
        /// library's SpectrumAnalyzer exposes them as properties, along with others such as bar
        /// spacing and falling peak marks.
        /// </summary>
        private const int BarCount = 32;
        private readonly float[] fftData = new float[2048];
        private readonly double[] bars = new double[BarCount];
        private readonly int[] edges = new int[BarCount + 1]; // the FFT bins where the bars meet
        private readonly DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(40) };
        private ISpectrumPlayer player;

        public void RegisterSoundPlayer(ISpectrumPlayer soundPlayer)
        {
            player = soundPlayer;
            for (int i = 0; i <= BarCount; i++)
                edges[i] = player.GetFFTFrequencyIndex((int)(20 * Math.Pow(1000, (double)i / BarCount)));
            timer.Tick += Timer_Tick;
            timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            bool hasData = player.IsPlaying && player.GetFFTData(fftData);
            for (int i = 0; i < BarCount; i++)
            {
                float peak = 0;
                for (int k = edges[i]; hasData && k <= edges[i + 1]; k++) peak = Math.Max(peak, fftData[k]);
                bars[i] = Math.Min(peak, 1);
            }
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            double width = ActualWidth / BarCount;
            for (int i = 0; i < BarCount; i++)
                drawingContext.DrawRectangle(Brushes.DodgerBlue, null,
                    new Rect(i * width, ActualHeight * (1 - bars[i]), Math.Max(width - 2, 1), ActualHeight * bars[i]));
        }
    }

    /// <summary>
    /// The player's waveform with a line at its position; a left click moves the position
    /// </summary>
    public class WaveformTimeline : FrameworkElement
    {
        private IWaveformPlayer player;

        public void RegisterSoundPlayer(IWaveformPlayer soundPlayer)
        {
            player = soundPlayer;
            player.PropertyChanged += (sender, e) => InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Brushes.Black, null, new Rect(RenderSize));
            float[] data = player == null ? null : player.WaveformData;
            if (data == null || data.Length == 0) return;
            double middle = ActualHeight / 2, step = ActualWidth / data.Length;
            for (int i = 0; i < data.Length; i++)
                drawingContext.DrawRectangle(Brushes.SteelBlue, null, new Rect(i * step, middle * (1 - data[i]), Math.Max(step, 1), ActualHeight * data[i]));
            double x = player.ChannelLength > 0 ? ActualWidth * player.ChannelPosition / player.ChannelLength : 0;
            drawingContext.DrawLine(new Pen(Brushes.White, 1), new Point(x, 0), new Point(x, ActualHeight));
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (player != null && player.ChannelLength > 0)
                player.ChannelPosition = e.GetPosition(this).X / ActualWidth * player.ChannelLength;
        }
    }
}
