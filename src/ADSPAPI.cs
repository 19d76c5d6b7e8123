/*
 * Declares the entry points of the native ADSPLibrary.dll as static extern methods: opening,
 * playing, pausing, stopping and saving audio, converting positions between bytes and seconds,
 * reading FFT, level and sample data, and setting pitch, speed and volume. Every declaration uses
 * the Cdecl calling convention, so the caller cleans the stack after each call.
 */
using System.Runtime.InteropServices;

namespace FreeVoiceChanger
{
    class ADSPAPI
    {
        /// <summary>
        /// No EntryPoint is given, so each method binds to the native export with exactly its own
        /// name. Renaming a method here breaks that lookup when the method is first called, not at
        /// compile time.
        /// </summary>
        [DllImport("ADSPLibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void OpenAudioFile(char[] chFile);

        [DllImport("ADSPLibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Play();

        [DllImport("ADSPLibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Stop();

        [DllImport("ADSPLibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Pause();

        [DllImport("ADSPLibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Save(char[] chFile);

        [DllImport("ADSPLibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetHandle();

        [DllImport("ADSPLibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern double ChannelBytes2Seconds(int pos);

        [DllImport("ADSPLibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ChannelSecond2Bytes(double pos);

        [DllImport("ADSPLibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int FFTFrequency2Index(int frequency, int length, int samplerate);

        /// <summary>
        /// A float array is blittable, so the marshaller pins it and passes its address. Values
        /// that the native side writes into buffer are then visible to the caller in place;
        /// ChannelGetLevel and ChannelGetData receive their arrays the same way.
        /// </summary>
        [DllImport("ADSPLibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetFFTData(float[] buffer, int length);

        /// <summary>
        /// A bool return value is marshalled by default as a 4-byte Win32 BOOL, so any non-zero
        /// result reads as true.
        /// </summary>
        [DllImport("ADSPLibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool ChannelSetPosition(double seconds);

        [DllImport("ADSPLibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern double ChannelGetPosition();

        [DllImport("ADSPLibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ChannelGetLength();

        [DllImport("ADSPLibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool ChannelGetLevel(float[] level);

        [DllImport("ADSPLibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool SetPitch(int pitch);

        [DllImport("ADSPLibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool SetSpeed(float speed);

        [DllImport("ADSPLibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool SetVolume(float volume);

        [DllImport("ADSPLibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ChannelGetData(short[] buffer, int length);

        [DllImport("ADSPLibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool CheckDoneSoundPlay();
    }
}
