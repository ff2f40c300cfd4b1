/*
 * Plays one audio attachment with a play/pause button, a progress slider and a duration label,
 * choosing one of two playback plugins on the first tap. On Android with an SDK value below 10 it
 * plays the file path through the AudioRecorder player and moves the slider from a counting timer;
 * otherwise it uses the SimpleAudioPlayer's Current instance, shared by every control, so a static
 * field records which control has its audio loaded and resets the previous one when another
 * starts. Progress timers tick every 250 ms and end through a generation counter and a running
 * flag. Another flag marks slider changes made in code, so the ValueChanged handler reacts only to
 * the user.
 */
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AudioControl : Grid
    {
        #region propiedades globales
        /// <summary>
        /// True while this control shows the playing state; the tap handler uses it to choose
        /// between play and pause.
        /// </summary>
        private bool _isPlay = false;

        private Plugin.AudioRecorder.AudioPlayer _audioPlayer;

        private bool _isTimerRunning;
        /// <summary>
        /// Bumped by each timer start; a callback whose captured value no longer matches returns
        /// false, so at most one timer per control keeps updating the slider.
        /// </summary>
        private int _timerGeneration;
        /// <summary>
        /// Set around every slider update made in code, so sliderAudio_ValueChanged can tell those
        /// apart from user drags.
        /// </summary>
        private bool _changeProcess;

        private int _playerKind;     // 0 = sin definir, 1 = Plugin.AudioRecorder solo para android, 2 = Plugin.SimpleAudioPlayer para android y ios

        private Plugin.SimpleAudioPlayer.ISimpleAudioPlayer _player;
        /// <summary>
        /// Control whose audio is loaded in the shared player; Play_Clicked compares against it to
        /// decide whether it must reload.
        /// </summary>
        private static AudioControl _loadedControl;
        /// <summary>
        /// Playback position in seconds for the shared player; -1 means nothing is loaded for this
        /// control, which forces Play_Clicked to load the stream.
        /// </summary>
        private double _position = -1;

        /// <summary>
        /// Slider value the user chose before this control's audio was loaded; Play_Clicked
        /// rescales it to the real duration on load.
        /// </summary>
        private double _positionInit;

        #endregion

        #region inicio y eventos
        public AudioControl()
        {
            InitializeComponent();

            if (Device.RuntimePlatform == Device.Android)
            { sliderAudio.HeightRequest = 15; }
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            // Unhooks when the control leaves the tree, so the shared player no longer holds on to
            // this control, and hooks again when it returns.
            if (_player != null)
            {
                // Removing before adding keeps at most one subscription from this control, however
                // often the parent changes.
                _player.PlaybackEnded -= _player_PlaybackEnded;

                if (Parent != null)
                { _player.PlaybackEnded += _player_PlaybackEnded; }
            }
        }
        #endregion

        #region codigo para archivos
        //Origen
        public static BindableProperty AudioSourceLocalProperty = BindableProperty.Create(nameof(AudioSourceLocal), typeof(string), typeof(AudioControl), string.Empty, BindingMode.OneWay, null, SetAudioFile);
        public string AudioSourceLocal
        {
            get { return (string)GetValue(AudioSourceLocalProperty); }
            set { SetValue(AudioSourceLocalProperty, value); }
        }

        /// <summary>
        /// On a new file path, drops any open stream and the position, so the next play opens and
        /// loads the new file.
        /// </summary>
        private static void SetAudioFile(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is AudioControl control)
            {
                control._position = -1;

                if (control.AudioStream != null)
                {
                    control.AudioStream.Dispose();
                    // Clearing the property also runs SetAudioStream, which resets the position
                    // again.
                    control.AudioStream = null;
                }
            }
        }
        #endregion

        #region codigo para stream
        //Origen
        public static BindableProperty AudioStreamProperty = BindableProperty.Create(nameof(AudioStream), typeof(Stream), typeof(AudioControl), null, BindingMode.OneWay, null, SetAudioStream);
        public Stream AudioStream
        {
            get { return (Stream)GetValue(AudioStreamProperty); }
            set { SetValue(AudioStreamProperty, value); }
        }

        /// <summary>
        /// A new stream invalidates what the shared player holds, so the next play reloads it.
        /// </summary>
        private static void SetAudioStream(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is AudioControl control)
            {
                control._position = -1;
            }
        }
        #endregion

        #region codigo para la duracion       
        //Duración
        public static BindableProperty DurationProperty = BindableProperty.Create(nameof(Duration), typeof(string), typeof(AudioControl), "00:00", BindingMode.OneWay, null, SetDuration);
        private static void SetDuration(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (AudioControl)bindable;

            if (control != null)
            { control.labelDuration.Text = newValue.ToString(); }
        }

        public string Duration
        {
            get { return (string)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        #endregion

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(AudioSourceLocal))
                { DialogService.MessageSimple(Resx.AppResources.MessageAttachmentAudio, Resx.AppResources.AudioFileNotFound); return; }

                // The player kind is chosen once, on the first tap, and kept for the life of the
                // control.
                if (_playerKind == 0)
                {
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        int versionSdk = DependencyService.Get<IAndroidVersion>().GetAndroidVersion();

                        if (versionSdk < 10)
                        { _playerKind = 1; }
                        else
                        { _playerKind = 2; }
                    }
                    else
                    { _playerKind = 2; }
                }

                if (_playerKind == 1)
                {
                    if (_audioPlayer == null)
                    {
                        _audioPlayer = new Plugin.AudioRecorder.AudioPlayer();
                    }

                    if (!_isPlay)
                    {
                        buttonAudio.Text = "\uF3E4";
                        _isPlay = true;
                        // Reads Duration as "mm:ss": "03:25" gives 3 * 60 + 25 = 205 seconds. A
                        // shorter or non-numeric text throws here, and the catch below ends the
                        // tap with no playback.
                        sliderAudio.Maximum = Convert.ToDouble(Duration.Substring(0, 2)) * 60 + Convert.ToDouble(Duration.Substring(3, 2));
                        StartEstimatedProgressTimer();
                        _audioPlayer.Play(AudioSourceLocal);
                    }
                    else
                    {
                        buttonAudio.Text = "\uF40A";
                        _isPlay = false;
                        _audioPlayer.Pause();
                        _isTimerRunning = false;
                        _changeProcess = true;
                        // Pausing this player resets the slider to the start, not to the paused
                        // point.
                        sliderAudio.Value = 0;
                        _changeProcess = false;
                    }
                }
                else if (_playerKind == 2)
                {
                    if (_player == null)
                    {
                        // Current is one instance for the whole app, so this control subscribes to
                        // it once; OnParentSet manages the subscription afterwards.
                        _player = Plugin.SimpleAudioPlayer.CrossSimpleAudioPlayer.Current;
                        _player.Balance = 0;
                        _player.Volume = 1;
                        _player.PlaybackEnded += _player_PlaybackEnded;
                    }

                    if (!_isPlay)
                    {
                        Play_Clicked();
                    }
                    else
                    {
                        Pause_Clicked();
                    }
                }
            }
            catch (Exception)
            { }
        }

        private void _player_PlaybackEnded(object sender, EventArgs e)
        {
            _isTimerRunning = false;
            buttonAudio.Text = "\uF40A";
            _isPlay = false;

            // Storing the full duration makes the next Play_Clicked fall into the near-end case
            // and restart from 0.
            _position = _player.Duration;
        }

        /// <summary>
        /// Chooses where to start: a full load when this control has nothing loaded or another
        /// control holds the shared player, a restart when within 0.25 s of the end, or otherwise a
        /// resume at _position, which a slider drag may have changed.
        /// </summary>
        private void Play_Clicked()
        {
            if (_position < 0 || _loadedControl != this)
            {
                if (_loadedControl != null && _loadedControl != this)
                {
                    // The previous owner's timer stops on its next tick; its _position stays, but
                    // since it is no longer the loaded control it will reload on its next play.
                    _loadedControl._isTimerRunning = false;
                    _loadedControl._isPlay = false;
                    _loadedControl.buttonAudio.Text = "\uF40A";
                }
                _loadedControl = this;

                if (AudioStream == null)
                { AudioStream = new FileStream(AudioSourceLocal, FileMode.Open, FileAccess.Read); }
                else if (AudioStream.CanSeek)
                { AudioStream.Position = 0; }

                _player.Load(AudioStream);

                // The old maximum is kept to rescale the pre-load slider choice, e.g. old maximum
                // 1, chosen value 0.25 and a duration of 80 s give a seek to 20 s.
                double maxSlider = sliderAudio.Maximum;

                sliderAudio.Maximum = _player.Duration;

                if (_positionInit > 0 && maxSlider > 0)
                {
                    _position = (_positionInit * _player.Duration) / maxSlider;
                    _player.Seek(_position);
                }
                else
                {
                    _position = 0;
                }
            }
            else if ((_position + 0.25) >= _player.Duration)
            {
                _position = 0;
                _player.Seek(0);
            }
            else
            {
                _player.Seek(_position);
            }

            buttonAudio.Text = "\uF3E4";
            // Stops any running timer callback before StartPositionTimer starts a new one; the old one ends
            // on its next tick, as StartPositionTimer gives the new one its own generation.
            _isTimerRunning = false;
            _isPlay = true;

            StartPositionTimer();

            _player.Play();
        }

        private void Pause_Clicked()
        {
            buttonAudio.Text = "\uF40A";
            _isTimerRunning = false;
            _isPlay = false;
            _player.Pause();
        }

        /// <summary>
        /// Used only with the AudioRecorder player, which gives no position here, so progress is
        /// estimated by adding 0.25 s per tick up to the slider maximum parsed from Duration.
        /// </summary>
        private void StartEstimatedProgressTimer()
        {
            _isTimerRunning = true;
            int generation = ++_timerGeneration;

            double seconds = 0;

            Device.StartTimer(TimeSpan.FromMilliseconds(250), () =>
            {
                if (generation != _timerGeneration)
                    return false;
                seconds += 0.25;

                // Reaching the maximum is treated as the end of playback: the slider is filled,
                // the button shows the play glyph and the timer returns false.
                if (seconds >= sliderAudio.Maximum)
                {
                    _changeProcess = true;
                    sliderAudio.Value = sliderAudio.Maximum;
                    _changeProcess = false;

                    _isTimerRunning = false;
                    buttonAudio.Text = "\uF40A";
                    _isPlay = false;
                }
                else
                {
                    _changeProcess = true;
                    sliderAudio.Value = seconds;
                    _changeProcess = false;
                }

                // Pause clears the flag, so the timer ends on its next tick.
                return _isTimerRunning;
            });
        }

        private void StartPositionTimer()
        {
            _isTimerRunning = true;
            int generation = ++_timerGeneration;

            Device.StartTimer(TimeSpan.FromMilliseconds(250), () =>
            {
                if (generation != _timerGeneration)
                    return false;
                // Keeping _position current lets a later pause and play resume at the same point.
                _position = _player.CurrentPosition;

                _changeProcess = true;
                sliderAudio.Value = _position;
                _changeProcess = false;

                return _isTimerRunning;
            });
        }

        ///<summary>
        ///Evento Cuando el usuario mueve el slider en la linea de tiempo.
        ///</summary>
        private void sliderAudio_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            // For the shared player, a user drag pauses playback; the next play seeks to the
            // chosen value.
            if (!_changeProcess && _playerKind == 2 && _player != null)
            {
                if (_player.IsPlaying)
                { Pause_Clicked(); }

                // If this control's audio is loaded, the value is already in seconds of that
                // audio; otherwise it is kept for rescaling when the audio loads.
                if (_position >= 0 && _loadedControl == this)
                { _position = e.NewValue; }
                else
                { _positionInit = e.NewValue; }
            }
            else if (!_changeProcess && _playerKind == 0)
            { _positionInit = e.NewValue; }
        }
    }
}
