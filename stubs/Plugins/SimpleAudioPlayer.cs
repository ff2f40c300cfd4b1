// Stand-in for Xam.Plugin.SimpleAudioPlayer, which NuGet doesn't serve here. This machine has no speaker: playing keeps
// the position by the clock over the sound's length read from its WAV header, and raises PlaybackEnded at its end.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xamarin.Forms;

namespace Plugin.SimpleAudioPlayer
{
    /// <summary>
    /// Gives the shared audio player.
    /// </summary>
    public static class CrossSimpleAudioPlayer
    {
        /// <summary>
        /// The shared player.
        /// </summary>
        public static ISimpleAudioPlayer Current { get; } = new SimpleAudioPlayer();
    }

    /// <summary>
    /// Plays one loaded sound.
    /// </summary>
    public interface ISimpleAudioPlayer
    {
        /// <summary>
        /// Raised on the main thread when playback reaches the end.
        /// </summary>
        event EventHandler PlaybackEnded;

        /// <summary>
        /// Length of the loaded sound in seconds.
        /// </summary>
        double Duration { get; }

        /// <summary>
        /// Playback position in seconds.
        /// </summary>
        double CurrentPosition { get; }

        /// <summary>
        /// Whether it is playing.
        /// </summary>
        bool IsPlaying { get; }

        /// <summary>
        /// Left/right balance, -1 to 1.
        /// </summary>
        double Balance { get; set; }

        /// <summary>
        /// Volume, 0 to 1.
        /// </summary>
        double Volume { get; set; }

        /// <summary>
        /// Loads a WAV sound from the start of the stream; false if it is not one.
        /// </summary>
        bool Load(Stream audioStream);

        /// <summary>
        /// Plays from the current position.
        /// </summary>
        void Play();

        /// <summary>
        /// Pauses at the current position.
        /// </summary>
        void Pause();

        /// <summary>
        /// Moves to the position in seconds.
        /// </summary>
        void Seek(double position);
    }

    /// <summary>
    /// Keeps the position as the position at the last start plus the time played since, and a timer to the end.
    /// </summary>
    class SimpleAudioPlayer : ISimpleAudioPlayer
    {
        readonly object _lock = new object();
        readonly Stopwatch _played = new Stopwatch();
        Timer _end;
        double _startPosition;

        public event EventHandler PlaybackEnded;

        public double Duration { get; private set; }

        public double CurrentPosition
        {
            get
            {
                lock (_lock)
                {
                    return Math.Min(Duration, _startPosition + _played.Elapsed.TotalSeconds);
                }
            }
        }

        public bool IsPlaying => _played.IsRunning;

        public double Balance { get; set; }

        public double Volume { get; set; } = 1;

        public bool Load(Stream audioStream)
        {
            lock (_lock)
            {
                Stop(0);
                if (audioStream.CanSeek)
                {
                    audioStream.Position = 0;
                }
                double? duration = Plugin.AudioRecorder.WaveFile.ReadDuration(audioStream);
                Duration = duration ?? 0;
                return duration != null;
            }
        }

        public void Play()
        {
            lock (_lock)
            {
                if (_played.IsRunning || Duration <= 0)
                {
                    return;
                }
                if (_startPosition >= Duration)
                {
                    _startPosition = 0;
                }
                _played.Restart();
                _end = new Timer(_ => Ended(), null, TimeSpan.FromSeconds(Duration - _startPosition), Timeout.InfiniteTimeSpan);
            }
        }

        public void Pause()
        {
            lock (_lock)
            {
                Stop(CurrentPosition);
            }
        }

        public void Seek(double position)
        {
            lock (_lock)
            {
                bool playing = _played.IsRunning;
                Stop(Math.Max(0, Math.Min(Duration, position)));
                if (playing)
                {
                    Play();
                }
            }
        }

        void Stop(double position)
        {
            _end?.Dispose();
            _end = null;
            _played.Reset();
            _startPosition = position;
        }

        void Ended()
        {
            lock (_lock)
            {
                if (!_played.IsRunning || _startPosition + _played.Elapsed.TotalSeconds < Duration - 0.01)
                {
                    return;
                }
                Stop(Duration);
            }
            var handler = PlaybackEnded;
            if (handler != null)
            {
                Device.BeginInvokeOnMainThread(() => handler(this, EventArgs.Empty));
            }
        }
    }
}
