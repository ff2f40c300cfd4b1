// Stand-in for Plugin.AudioRecorder, which NuGet doesn't serve here. This machine has no microphone: a recording is a
// real WAV file (16-bit PCM mono, 44.1 kHz) of silence as long as the recording ran, written under the temp folder
// when it stops. The silence options are kept as given: the real recorder stops on silence only after it has heard
// sound, which a silent input never gives, so a recording ends by StopRecording or the total timeout.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.AudioRecorder
{
    /// <summary>
    /// Records audio into a WAV file.
    /// </summary>
    public class AudioRecorderService
    {
        const int SampleRate = 44100;

        readonly object _lock = new object();
        readonly Stopwatch _stopwatch = new Stopwatch();
        TaskCompletionSource<string> _recording;
        Timer _timeout;
        string _filePath;

        /// <summary>
        /// Raised with the file's path when a recording ends.
        /// </summary>
        public event EventHandler<string> AudioInputReceived;

        /// <summary>
        /// Whether the recording stops by itself after <see cref="TotalAudioTimeout"/>.
        /// </summary>
        public bool StopRecordingAfterTimeout { get; set; } = true;

        /// <summary>
        /// Longest recording.
        /// </summary>
        public TimeSpan TotalAudioTimeout { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Silence after heard sound that ends the recording, when <see cref="StopRecordingOnSilence"/>.
        /// </summary>
        public TimeSpan AudioSilenceTimeout { get; set; } = TimeSpan.FromSeconds(2);

        /// <summary>
        /// Whether silence after heard sound ends the recording.
        /// </summary>
        public bool StopRecordingOnSilence { get; set; } = true;

        /// <summary>
        /// Whether a recording is running.
        /// </summary>
        public bool IsRecording { get; private set; }

        /// <summary>
        /// Starts recording. The returned task gives a task that completes with the file's path when the recording ends.
        /// </summary>
        public Task<Task<string>> StartRecording()
        {
            lock (_lock)
            {
                if (IsRecording)
                {
                    throw new InvalidOperationException("A recording is already running.");
                }
                _filePath = null;
                _recording = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
                IsRecording = true;
                _stopwatch.Restart();
                if (StopRecordingAfterTimeout)
                {
                    var recording = _recording;
                    _timeout = new Timer(_ => Stop(true, recording), null, TotalAudioTimeout, Timeout.InfiniteTimeSpan);
                }
                return Task.FromResult(_recording.Task);
            }
        }

        /// <summary>
        /// Stops the recording and writes its file; when continueProcessing is false the recording is dropped.
        /// </summary>
        public Task StopRecording(bool continueProcessing = true) => Stop(continueProcessing, null);

        /// <summary>
        /// Ends the recording; timedOutRecording is the recording whose total timeout ran out, which then has that length.
        /// </summary>
        Task Stop(bool continueProcessing, TaskCompletionSource<string> timedOutRecording)
        {
            TimeSpan length;
            TaskCompletionSource<string> recording;
            string filePath;
            lock (_lock)
            {
                if (!IsRecording || (timedOutRecording != null && timedOutRecording != _recording))
                {
                    return Task.CompletedTask;
                }
                _stopwatch.Stop();
                length = timedOutRecording != null ? TotalAudioTimeout : _stopwatch.Elapsed;
                _timeout?.Dispose();
                _timeout = null;
                IsRecording = false;
                recording = _recording;
                filePath = null;
                if (continueProcessing)
                {
                    filePath = Path.Combine(Path.GetTempPath(), $"recording-{Guid.NewGuid():N}.wav");
                    WaveFile.WriteSilence(filePath, SampleRate, (long)(length.TotalSeconds * SampleRate));
                }
                _filePath = filePath;
            }
            if (continueProcessing)
            {
                AudioInputReceived?.Invoke(this, filePath);
            }
            recording.TrySetResult(filePath);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Path of the last recording's file; null if none was kept.
        /// </summary>
        public string GetAudioFilePath() => _filePath;

        /// <summary>
        /// The last recording's file opened for reading; null if none was kept.
        /// </summary>
        public Stream GetAudioFileStream() => _filePath == null ? null : new FileStream(_filePath, FileMode.Open, FileAccess.Read);
    }

    /// <summary>
    /// Plays an audio file from its start.
    /// </summary>
    public class AudioPlayer
    {
        readonly Plugin.SimpleAudioPlayer.ISimpleAudioPlayer _player = new Plugin.SimpleAudioPlayer.SimpleAudioPlayer();

        /// <summary>
        /// Plays the file from its start.
        /// </summary>
        public void Play(string pathToAudioFile)
        {
            using (var stream = new FileStream(pathToAudioFile, FileMode.Open, FileAccess.Read))
            {
                _player.Load(stream);
            }
            _player.Play();
        }

        /// <summary>
        /// Pauses playback.
        /// </summary>
        public void Pause() => _player.Pause();
    }
}
