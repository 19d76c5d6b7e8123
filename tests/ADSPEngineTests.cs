/*
 * Runs xUnit tests against the shared ADSPEngine singleton, so the constructor stops any playback
 * and restores pitch 0, speed 1 and volume 100 before each test. Test audio comes from MakeSine,
 * which writes mono 16-bit 44.1 kHz sine WAV files to the temp folder. Checks that depend on time
 * call Pump, which runs the dispatcher so the engine's 50 ms position timer can fire. The tests
 * check state flags, positions, the end-of-play signal, saved files and how pitch and volume show
 * in the FFT.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Threading;
using Xunit;

namespace FreeVoiceChanger.Tests
{
    /// <summary>
    /// What MainWindow drives through ADSPEngine, on the native stand-in
    /// </summary>
    public class ADSPEngineTests
    {
        /// <summary>
        /// Every test instance gets the same engine, so whatever one test leaves behind carries
        /// into the next unless the constructor resets it.
        /// </summary>
        private readonly ADSPEngine engine = ADSPEngine.Instance;

        public ADSPEngineTests()
        {
            if (engine.CanStop)
                engine.Stop();
            engine.setPitch(0);
            engine.setSpeed(1);
            engine.setVolume(100);
        }

        [Fact]
        public void OpenReadsLengthAndWaveform()
        {
            engine.OpenFile(MakeSine(2, 1000));
            // Two seconds of audio, compared to three decimal places.
            Assert.Equal(2, engine.ChannelLength, 3);
            Assert.Equal(2000, engine.WaveformData.Length);
            // A sine of amplitude 16000 peaks at 16000/32768 ≈ 0.488, and each of the 2000 points
            // spans about 44 samples, one full 1000 Hz cycle, so every point should fall between
            // 0.45 and 0.49.
            Assert.All(engine.WaveformData, peak => Assert.InRange(peak, 0.45f, 0.49f));
            Assert.True(engine.CanPlay);

            // A file that does not exist is expected to fail to open, which leaves all three Can
            // flags false.
            engine.OpenFile(Path.Combine(Path.GetTempPath(), "missing.wav"));
            Assert.False(engine.CanPlay || engine.CanPause || engine.CanStop);
        }

        [Fact]
        public void PlayPauseSeekAndStop()
        {
            engine.OpenFile(MakeSine(3, 1000));
            engine.Play();
            Assert.True(engine.IsPlaying && engine.CanPause && engine.CanStop && !engine.CanPlay);
            Pump(300);
            // After 300 ms of pumping, the position should be near 0.3 s, with slack on both sides
            // for timer delay.
            Assert.InRange(engine.ChannelPosition, 0.1, 0.6);

            engine.Pause();
            double played = engine.ChannelPosition;
            Assert.InRange(played, 0.1, 0.6);
            Assert.True(!engine.IsPlaying && !engine.CanPause && engine.CanStop && engine.CanPlay);
            Pump(200);
            // Pause stopped the timer, so the position holds through 200 ms of pumping.
            Assert.Equal(played, engine.ChannelPosition);

            engine.ChannelPosition = 10; // past the end: ignored
            Assert.Equal(played, engine.ChannelPosition);
            engine.ChannelPosition = 2;
            engine.Play();
            Pump(200);
            // Seeking to 2 s and then playing for 200 ms should give about 2.2 s.
            Assert.InRange(engine.ChannelPosition, 2.05, 2.5);

            engine.Stop();
            Assert.Equal(0, engine.ChannelPosition);
            Assert.True(!engine.IsPlaying && !engine.CanPause && !engine.CanStop && engine.CanPlay);
        }

        [Fact]
        public void PlayingToTheEndRaisesPlayDone()
        {
            engine.OpenFile(MakeSine(0.3, 1000));
            bool done = false;
            PropertyChangedEventHandler handler = (sender, e) => done |= e.PropertyName == "PlayDone";
            engine.PropertyChanged += handler;
            engine.Play();
            // Waits at most 40 × 50 ms = 2 s for a 0.3 s file, and leaves early once PlayDone
            // arrives.
            for (int i = 0; i < 40 && !done; i++)
                Pump(50);
            // Removes the handler so the shared engine does not keep it for later tests.
            engine.PropertyChanged -= handler;

            Assert.True(done);
            Assert.True(engine.CanPlay && !engine.IsPlaying && !engine.CanStop);
        }

        [Fact]
        public void SaveWritesTheSpeedChangeInTheExtensionsFormat()
        {
            string source = MakeSine(2, 1000);
            engine.OpenFile(source);
            // At speed 2, the 2 s source should save as about 1 s of audio.
            engine.setSpeed(2);
            engine.SaveFile(source + ".wav");
            engine.SaveFile(source + ".mp3");
            engine.SaveFile(source + ".m4a");
            engine.setSpeed(1);
            engine.SaveFile(source + ".reset.wav");

            // The extension chooses the format: the .wav output starts with a RIFF header, the
            // .mp3 output does not, and .m4a is expected to produce no file at all.
            Assert.Equal("RIFF", Encoding.ASCII.GetString(File.ReadAllBytes(source + ".wav"), 0, 4));
            Assert.NotEqual("RIFF", Encoding.ASCII.GetString(File.ReadAllBytes(source + ".mp3"), 0, 4));
            Assert.False(File.Exists(source + ".m4a"));
            engine.OpenFile(source + ".wav");
            // Reopening each saved file checks its length to one decimal: 1 s after doubling the
            // speed, 2 s once the speed is back to 1.
            Assert.Equal(1, engine.ChannelLength, 1);
            engine.OpenFile(source + ".mp3");
            Assert.Equal(1, engine.ChannelLength, 1);
            engine.OpenFile(source + ".reset.wav");
            Assert.Equal(2, engine.ChannelLength, 1);
        }

        [Fact]
        public void SpectrumFollowsThePitch()
        {
            engine.OpenFile(MakeSine(3, 1000));
            engine.Play();
            // The 1000 Hz sine should peak in its own bin, and twelve semitones up, one octave,
            // should move the peak to the 2000 Hz bin.
            Assert.Equal(engine.GetFFTFrequencyIndex(1000), PeakIndex());
            engine.setPitch(12);
            Assert.Equal(engine.GetFFTFrequencyIndex(2000), PeakIndex());
            engine.setPitch(0);
            Assert.Equal(engine.GetFFTFrequencyIndex(1000), PeakIndex());

            engine.Stop();
            // Once stopped, GetFFTData is expected to return false.
            Assert.False(engine.GetFFTData(new float[2048]));
        }

        [Fact]
        public void VolumeScalesTheSpectrum()
        {
            engine.OpenFile(MakeSine(3, 1000));
            engine.Play();
            float full = Spectrum().Max();
            Assert.InRange(full, 0.4f, 0.5f); // the sine is at half scale
            engine.setVolume(50);
            // Volume 50 scales by 0.5, so the peak should halve, compared to two decimal places.
            Assert.Equal(full / 2, Spectrum().Max(), 2);
        }

        private float[] Spectrum()
        {
            float[] buffer = new float[2048];
            Assert.True(engine.GetFFTData(buffer));
            return buffer;
        }

        private int PeakIndex()
        {
            float[] spectrum = Spectrum();
            // Returns the index of the first bin holding the largest value.
            return Array.IndexOf(spectrum, spectrum.Max());
        }

        /// <summary>
        /// Lets the engine's timer run on this thread's dispatcher
        /// </summary>
        private static void Pump(int milliseconds)
        {
            // Pushes a nested dispatcher frame that runs queued timers, the engine's among them,
            // until this timer ends the frame after the given time.
            DispatcherFrame frame = new DispatcherFrame();
            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(milliseconds) };
            timer.Tick += (sender, e) => frame.Continue = false;
            timer.Start();
            Dispatcher.PushFrame(frame);
            timer.Stop();
        }

        /// <summary>
        /// A mono 16-bit 44.1 kHz WAV file of a sine at half scale
        /// </summary>
        private static string MakeSine(double seconds, double frequency)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav");
            // Since the file is mono, frames equal samples: 2 s gives 88200.
            int frames = (int)(seconds * 44100);
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                // The RIFF size is the 36 header bytes that follow it plus the data, at two bytes
                // per frame.
                writer.Write(36 + frames * 2);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                // Format 1 is PCM, followed by a channel count of 1.
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(44100);
                // Byte rate 44100 × 2 = 88200, then block align 2 and 16 bits per sample.
                writer.Write(88200);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(frames * 2);
                for (int i = 0; i < frames; i++)
                    writer.Write((short)(16000 * Math.Sin(2 * Math.PI * frequency * i / 44100)));
            }
            return path;
        }
    }
}
