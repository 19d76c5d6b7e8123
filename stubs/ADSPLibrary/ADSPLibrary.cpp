// Stand-in for the maker's native ADSPLibrary.dll, which can't be had: the functions that
// ADSPEngine calls through ADSPAPI. libsndfile decodes and encodes, SoundTouch changes pitch and
// tempo, FFTW does the FFT. There is no sound device: playback is silent, timed by a clock.
#include <sndfile.h>
#include <soundtouch/SoundTouch.h>
#include <fftw3.h>
#include <algorithm>
#include <chrono>
#include <cmath>
#include <cstring>
#include <string>
#include <vector>

typedef std::chrono::steady_clock Clock;
static std::vector<float> source, rendered; // the decoded stream; what plays, rendered from pos
static int rate, channels, pitch;
static float speed = 1, volume = 1;
static double pos; // seconds in the stream where the clock started
static bool playing;
static Clock::time_point started;

static long Frames() { return channels ? (long)source.size() / channels : 0; }
static double Elapsed() { return std::chrono::duration<double>(Clock::now() - started).count(); }

static std::vector<float> Render(long from)
{
    soundtouch::SoundTouch st;
    st.setSampleRate(rate);
    st.setChannels(channels);
    st.setPitchSemiTones(pitch);
    st.setTempo(speed);
    st.putSamples(source.data() + from * channels, Frames() - from);
    st.flush();
    std::vector<float> out(st.numSamples() * channels);
    st.receiveSamples(out.data(), st.numSamples());
    return out;
}

static void Start()
{
    rendered = Render(std::min((long)(pos * rate), Frames()));
    started = Clock::now();
    playing = true;
}

extern "C" {

double ChannelGetPosition()
{
    return playing ? std::min(pos + Elapsed() * speed, (double)Frames() / rate) : pos;
}

void Stop()
{
    playing = false;
    pos = 0;
}

void Pause()
{
    if (playing) pos = ChannelGetPosition();
    playing = false;
}

void Play()
{
    if (channels && !playing) Start();
}

void OpenAudioFile(const char* file)
{
    Stop();
    source.clear();
    rate = channels = 0;
    SF_INFO info = {};
    SNDFILE* f = sf_open(file, SFM_READ, &info);
    if (!f) return;
    rate = info.samplerate;
    channels = info.channels;
    source.resize(info.frames * channels);
    source.resize(sf_readf_float(f, source.data(), info.frames) * channels);
    sf_close(f);
}

int GetHandle() { return channels ? 1 : 0; }

int ChannelGetLength() { return (int)source.size() * 2; }

double ChannelBytes2Seconds(int bytes) { return channels ? bytes / 2.0 / channels / rate : 0; }

int ChannelGetData(short* buffer, int length)
{
    int n = (int)std::min<size_t>(length, source.size());
    for (int i = 0; i < n; i++) buffer[i] = (short)lrintf(std::max(-1.f, std::min(1.f, source[i])) * 32767);
    return n;
}

int ChannelSetPosition(double seconds)
{
    if (!channels || seconds < 0 || seconds > (double)Frames() / rate) return 0;
    pos = seconds;
    if (playing) Start();
    return 1;
}

static int Change(int semitones, float tempo)
{
    double now = ChannelGetPosition();
    pitch = semitones;
    speed = tempo;
    if (playing) ChannelSetPosition(now);
    return 1;
}

int SetPitch(int semitones) { return Change(semitones, speed); }

int SetSpeed(float tempo) { return Change(pitch, tempo); }

int SetVolume(float level)
{
    volume = level;
    return 1;
}

int CheckDoneSoundPlay()
{
    if (!playing || Elapsed() * rate < rendered.size() / channels) return 0;
    Stop();
    return 1;
}

int FFTFrequency2Index(int frequency, int length, int samplerate)
{
    return std::min((int)lround((double)frequency * length / samplerate), length / 2 - 1);
}

int GetFFTData(float* buffer, int length)
{
    if (!playing) return 0;
    int n = 2 * length;
    long at = (long)(Elapsed() * rate), frames = rendered.size() / channels;
    std::vector<float> in(n), out(2 * (length + 1));
    fftwf_plan plan = fftwf_plan_dft_r2c_1d(n, in.data(), (fftwf_complex*)out.data(), FFTW_ESTIMATE);
    for (int i = 0; i < n && at + i < frames; i++)
    {
        float sum = 0;
        for (int c = 0; c < channels; c++) sum += rendered[(at + i) * channels + c];
        in[i] = sum / channels * (0.5f - 0.5f * cosf(2 * (float)M_PI * i / n)); // Hann window
    }
    fftwf_execute(plan);
    fftwf_destroy_plan(plan);
    // a full-scale sine peaks at n / 4 under the Hann window
    for (int k = 0; k < length; k++) buffer[k] = hypotf(out[2 * k], out[2 * k + 1]) * 4 / n * volume;
    return length;
}

void Save(const char* file)
{
    std::string ext = strrchr(file, '.') ? strrchr(file, '.') : "";
    std::transform(ext.begin(), ext.end(), ext.begin(), ::tolower);
    int format = ext == ".wav" ? SF_FORMAT_WAV | SF_FORMAT_PCM_16
        : ext == ".mp3" ? SF_FORMAT_MPEG | SF_FORMAT_MPEG_LAYER_III
        : ext == ".flac" ? SF_FORMAT_FLAC | SF_FORMAT_PCM_16
        : ext == ".ogg" ? SF_FORMAT_OGG | SF_FORMAT_VORBIS : 0;
    if (!format || !channels) return;
    std::vector<float> out = Render(0);
    SF_INFO info = {0, rate, channels, format};
    SNDFILE* f = sf_open(file, SFM_WRITE, &info);
    if (!f) return;
    sf_writef_float(f, out.data(), out.size() / channels);
    sf_close(f);
}

}
