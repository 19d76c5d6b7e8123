/*
 * Wraps native ADSPAPI calls in one shared player whose state reaches WPF visualization controls
 * as properties with change notifications. OpenFile loads a file, reads its length in seconds and
 * a 2000-point peak waveform, and then Play, Pause and Stop move it through states recorded by
 * SetState in IsPlaying, CanPlay, CanPause and CanStop. While playing, a 50 ms dispatcher timer
 * polls the native position, and at the end of the sound it stops and raises "PlayDone". Pitch,
 * speed, volume, saving and FFT reads pass straight through. Every state change goes through Set,
 * which raises PropertyChanged only when a value really changes.
 */
using System;
using System.ComponentModel;
using System.Windows.Threading;

using WPFSoundVisualizationLib;

namespace FreeVoiceChanger
{
    /// <summary>
    /// The audio engine that MainWindow and the visualization controls drive, on ADSPLibrary
    /// </summary>
    public class ADSPEngine : ISpectrumPlayer, IWaveformPlayer
    {
        private const int WaveformPoints = 2000;
        private const int FFTLength = 4096; // the analyzer's 2048 values are half an FFT of this length
        private static ADSPEngine instance;
        /// <summary>
        /// A new timer replaces this one on each Play, and Pause and Stop stop it; it is null until
        /// the first Play.
        /// </summary>
        private DispatcherTimer positionTimer;
        private double channelPosition, channelLength;
        private float[] waveformData;
        private bool isPlaying, canPlay, canPause, canStop;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Created on first access and then shared, so every caller sees the same open file, timer
        /// and state.
        /// </summary>
        public static ADSPEngine Instance
        {
            get
            {
                if (instance == null)
                    instance = new ADSPEngine();
                return instance;
            }
        }

        public double ChannelPosition
        {
            get { return channelPosition; }
            // Seeks the native channel first; the field and its notification change only when
            // ChannelSetPosition returns true, so a refused seek keeps the old position.
            set
            {
                if (ADSPAPI.ChannelSetPosition(value))
                    Set(ref channelPosition, value, "ChannelPosition");
            }
        }

        public double ChannelLength { get { return channelLength; } }
        public float[] WaveformData { get { return waveformData; } }
        public bool IsPlaying { get { return isPlaying; } }
        public bool CanPlay { get { return canPlay; } }
        public bool CanPause { get { return canPause; } }
        public bool CanStop { get { return canStop; } }

        public void OpenFile(string path)
        {
            // Ends playback of the previous file and its timer before the new file takes its
            // place.
            if (canStop)
                Stop();
            // Passes the path as a null-terminated char array.
            ADSPAPI.OpenAudioFile((path + '\0').ToCharArray());
            // A zero handle means the open failed; then the length is 0, the waveform is null and
            // all three Can flags are false, which empties the controls.
            bool opened = ADSPAPI.GetHandle() != 0;
            Set(ref channelLength, opened ? ADSPAPI.ChannelBytes2Seconds(ADSPAPI.ChannelGetLength()) : 0, "ChannelLength");
            Set(ref waveformData, opened ? ReadWaveform() : null, "WaveformData");
            Set(ref channelPosition, 0, "ChannelPosition");
            SetState(false, opened, false, false);
        }

        public void Play()
        {
            ADSPAPI.Play();
            SetState(true, false, true, true);
            // The timer ticks every 50 ms on the calling thread's dispatcher, so the position only
            // updates while that dispatcher runs.
            positionTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };
            positionTimer.Tick += PositionTimer_Tick;
            positionTimer.Start();
        }

        public void Pause()
        {
            ADSPAPI.Pause();
            // Call only after Play, since positionTimer is null until then.
            positionTimer.Stop();
            // Reads the native position once, so the shown time matches where playback halted.
            Set(ref channelPosition, ADSPAPI.ChannelGetPosition(), "ChannelPosition");
            SetState(false, true, false, true);
        }

        public void Stop()
        {
            ADSPAPI.Stop();
            // Stop can run before any Play, when no timer exists yet.
            if (positionTimer != null)
                positionTimer.Stop();
            Set(ref channelPosition, 0, "ChannelPosition");
            SetState(false, true, false, false);
        }

        public void setPitch(int semitones)
        {
            ADSPAPI.SetPitch(semitones);
        }

        public void setSpeed(float factor)
        {
            ADSPAPI.SetSpeed(factor);
        }

        public void setVolume(float percent)
        {
            // Turns a percentage into a factor: 50 becomes 0.5, and because percent is a float the
            // division keeps the fraction.
            ADSPAPI.SetVolume(percent / 100);
        }

        public void SaveFile(string path)
        {
            ADSPAPI.Save((path + '\0').ToCharArray());
        }

        public bool GetFFTData(float[] fftDataBuffer)
        {
            return ADSPAPI.GetFFTData(fftDataBuffer, fftDataBuffer.Length) > 0;
        }

        public int GetFFTFrequencyIndex(int frequency)
        {
            // A 4096-point FFT at 44100 Hz has bins about 10.77 Hz apart, so 1000 Hz lies near bin
            // 93.
            return ADSPAPI.FFTFrequency2Index(frequency, FFTLength, 44100);
        }

        private void PositionTimer_Tick(object sender, EventArgs e)
        {
            // Stop runs before PlayDone is raised, so handlers already see position 0 and CanPlay
            // true; PlayDone names no property and only signals the end through PropertyChanged.
            if (ADSPAPI.CheckDoneSoundPlay())
            {
                Stop();
                NotifyPropertyChanged("PlayDone");
            }
            else
                Set(ref channelPosition, ADSPAPI.ChannelGetPosition(), "ChannelPosition");
        }

        /// <summary>
        /// A peak, 0 to 1, for each point of the waveform
        /// </summary>
        private static float[] ReadWaveform()
        {
            // ChannelGetLength counts bytes, and halving it gives the number of 16-bit samples.
            short[] samples = new short[ADSPAPI.ChannelGetLength() / 2];
            int count = ADSPAPI.ChannelGetData(samples, samples.Length);
            float[] peaks = new float[WaveformPoints];
            for (int i = 0; i < count; i++)
            {
                // Spreads count samples evenly over 2000 points: with 88200 samples (2 s of mono
                // at 44.1 kHz), i = 44100 lands on point 1000, so each point keeps the largest of
                // about 44 samples; the long cast keeps i * 2000 from overflowing an int beyond
                // about 1.07 million samples.
                int point = (int)((long)i * WaveformPoints / count);
                // Dividing by 32768 maps -32768 to 1, so peaks stay between 0 and 1; a point that
                // gets no sample stays 0.
                peaks[point] = Math.Max(peaks[point], Math.Abs(samples[i] / 32768f));
            }
            return peaks;
        }

        /// <summary>
        /// The arguments set, in order, IsPlaying, CanPlay, CanPause and CanStop.
        /// </summary>
        private void SetState(bool playing, bool play, bool pause, bool stop)
        {
            Set(ref isPlaying, playing, "IsPlaying");
            Set(ref canPlay, play, "CanPlay");
            Set(ref canPause, pause, "CanPause");
            Set(ref canStop, stop, "CanStop");
        }

        private void Set<T>(ref T field, T value, string propertyName)
        {
            // object.Equals compares arrays by reference, so a newly read waveform always
            // notifies, while an unchanged flag or a repeated null raises nothing.
            if (Equals(field, value))
                return;
            field = value;
            NotifyPropertyChanged(propertyName);
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
