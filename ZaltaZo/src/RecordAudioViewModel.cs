/*
 * Records a short audio clip on a page and passes it to the view model that opened the page. The
 * constructor sets up the recorder and picks the parent from the shell parameter.
 * ButtonActionCommand toggles recording, and a one-second clock updates TimeText while recording
 * runs. When the recorder finishes, recorder_AudioInputReceived resets the button, stores the file
 * path and raises AudioReadyEvent. NextCommand stops any recording, closes the page and hands the
 * file and shown duration to the parent; BeforeCommand stops and closes without handing anything
 * over.
 */
using ZaltaZo.Resx;
using Plugin.AudioRecorder;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class RecordAudioViewModel : BaseViewModel
    {
        #region Command publico

        readonly Command _acceptCommand;
        readonly Command _cancelCommand;
        readonly Command _buttonActionCommand;

        public ICommand NextCommand => _acceptCommand;
        public ICommand BeforeCommand => _cancelCommand;
        public ICommand ButtonActionCommand => _buttonActionCommand;
        #endregion

        #region Propiedades referentes al boton de grabacion
        string _buttonText = "\uF36C";
        public string ButtonText
        {
            get { return _buttonText; }
            set { this.SetPropertyInterface(ref _buttonText, value); }
        }

        string _timeText = "00:00";
        public string TimeText
        {
            get { return _timeText; }
            set { this.SetPropertyInterface(ref _timeText, value); }
        }

        /// <summary>
        /// Only a real change raises the notification and swaps RecordText. Setting the same value
        /// twice leaves RecordText as it is.
        /// </summary>
        bool _isRecord = false;
        public bool IsRecord
        {
            get { return _isRecord; }
            set
            {
                if (value != _isRecord)
                {
                    this.SetPropertyInterface(ref _isRecord, value);

                    if (value)
                    {
                        RecordText = AppResources.AudioStep1;
                    }
                    else
                    {
                        RecordText = AppResources.AudioStep3;
                    }
                }
            }
        }

        string _recordText = AppResources.AudioStep3;
        public string RecordText
        {
            get { return _recordText; }
            set { this.SetPropertyInterface(ref _recordText, value); }
        }

        #endregion

        #region Atributos privados

        /// <summary>
        /// Each recording stops on its own after 60 seconds in total, or after 5 seconds of
        /// silence, because of the settings given in the constructor.
        /// </summary>
        AudioRecorderService _recorder;
        bool _isTimerRunning = false;
        /// <summary>
        /// Each call to StartRecordingClock increments this value. A timer callback that holds an
        /// older value returns false and ends itself, so only the newest clock keeps updating
        /// TimeText.
        /// </summary>
        int _timerGeneration = 0;
        GroupMessagesViewModel _parentMessages;
        FolderEditionViewModel _parentFolders;
        /// <summary>
        /// Set only in recorder_AudioInputReceived. AcceptAsync refuses to send while it is empty.
        /// </summary>
        string _fileAudio = string.Empty;
        #endregion

        #region Eventos
        public event EventHandler AudioReadyEvent;
        #endregion

        public RecordAudioViewModel()
        {
            _acceptCommand = new Command(async () => await AcceptAsync());
            _cancelCommand = new Command(async () => await CancelAsync());
            _buttonActionCommand = new Command(async () => await ButtonAction());

            _recorder = new AudioRecorderService
            {
                StopRecordingAfterTimeout = true,
                TotalAudioTimeout = TimeSpan.FromSeconds(60),
                AudioSilenceTimeout = TimeSpan.FromSeconds(5),
                StopRecordingOnSilence = true
            };

            _recorder.AudioInputReceived += recorder_AudioInputReceived;

            object parameter = AppShellViewModel.GetParameterObject();
            if (parameter != null)
            {
                // The exact runtime type must match, so a subclass of either parent type is not
                // recognised. At most one parent is set. If neither is set, AcceptAsync closes the
                // page but sends nothing.
                if (parameter.GetType() == typeof(GroupMessagesViewModel))
                {
                    _parentMessages = parameter as GroupMessagesViewModel;
                }
                else if (parameter.GetType() == typeof(FolderEditionViewModel))
                {
                    _parentFolders = parameter as FolderEditionViewModel;
                }
            }
        }

        public override void UnsubcribedEvents()
        {
            if (_recorder != null)
            {
                _recorder.AudioInputReceived -= recorder_AudioInputReceived;
            }
        }

        Stream _fileStream;

        /// <summary>
        /// Runs when the recorder has finished a recording. It clears the timer flag, so the
        /// clock's next tick returns false and the clock stops.
        /// </summary>
        void recorder_AudioInputReceived(object sender, string e)
        {
            #region Reset recorder
            _isTimerRunning = false;
            IsRecord = false;
            ButtonText = "\uF36C";
            #endregion

            _fileAudio = _recorder.GetAudioFilePath();
            _fileStream = _recorder.GetAudioFileStream();
            if (!string.IsNullOrEmpty(_fileAudio))
            {
                // The sender is a tuple of file path, stream and TimeText, passed as object with
                // null event args, so handlers must cast the sender back to the tuple.
                AudioReadyEvent?.Invoke((_fileAudio, _fileStream, TimeText), null);
            }
        }

        /// <summary>
        /// Resets the display when IsRecord is true but the recorder is no longer recording, so no
        /// AudioInputReceived will arrive to do it.
        /// </summary>
        private void ButtonCancel()
        {
            _isTimerRunning = false;
            IsRecord = false;
            ButtonText = "\uF36C";
            TimeText = "00:00";
        }

        async Task CancelAsync()
        {
            await Close();
        }
        async Task AcceptAsync()
        {
            if (IsBusy)
                return;
            // A recording still in progress is stopped before the file path is checked.
            if (IsRecord)
            {
                await ButtonAction();
            }

            if (string.IsNullOrEmpty(_fileAudio))
            {
                DialogService.MessageSimple(AppResources.MessageAttachmentAudio, AppResources.AudioNotRecord);
                return;
            }
            try
            {
                IsBusy = true;
                // The page is closed before the file reaches the parent. Close unsubscribes from
                // the recorder, so no later recorder events reach this instance.
                await Close();

                if (_parentMessages != null)
                {
                    // TimeText is the duration last shown by the clock, for example "00:12".
                    await _parentMessages.SendImageAsync(_fileAudio, MessageEnum.Audio, string.Empty, TimeText, true, true);
                }
                else if (_parentFolders != null)
                {
                    List<string> files = new List<string>();
                    files.Add(_fileAudio);
                    _parentFolders.AddAttachment(files, FolderItemEnum.GetFolderItemAudioId(), TimeText);
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        async Task Close()
        {
            if (IsRecord)
            {
                await ButtonAction();
            }
            _recorder.AudioInputReceived -= recorder_AudioInputReceived;
            await Shell.Current.GoToAsync("..");
        }

        /// <summary>
        /// Toggles recording. When idle it starts recording. When recording it stops the recorder,
        /// whose AudioInputReceived event then resets the state, or it resets the display itself if
        /// the recorder has already stopped.
        /// </summary>
        async Task ButtonAction()
        {
            try
            {
                if (!IsRecord)
                {
                    await Record_Clicked();
                }
                else
                {
                    if (_recorder.IsRecording)
                    {
                        await _recorder.StopRecording(true);
                    }
                    else
                    {
                        ButtonCancel();
                    }
                }
            }
            catch (Exception e)
            {
                if (_recorder.IsRecording)
                {
                    await _recorder.StopRecording(true);
                }
                else
                {
                    ButtonCancel();
                }
                _dataService.AddException("110", e.Message);
                DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "110"));
            }
        }
        private void StartRecordingClock()
        {
            int seconds = 0;
            int minutes = 0;
            string secondText = "00";
            string minuteText = "00";
            _isTimerRunning = true;
            int generation = ++_timerGeneration;
            // Each tick adds one second. After 9 ticks secondText is "09" and TimeText becomes
            // "00:09". Returning false, or _isTimerRunning having been cleared elsewhere, ends the
            // timer.
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                if (generation != _timerGeneration)
                    return false;
                seconds++;

                if (seconds.ToString().Length == 1)
                {
                    secondText = "0" + seconds.ToString();
                }
                else
                {
                    secondText = seconds.ToString();
                }

                // At the 60th tick seconds rolls over into minutes=1. The total then reaches 60,
                // so the check below stops the recording before TimeText is updated, and the
                // display stays at "00:59".
                if (seconds == 60)
                {
                    minutes++;
                    seconds = 0;
                    if (minutes.ToString().Length == 1)
                    {
                        minuteText = "0" + minutes.ToString();
                    }
                    else
                    {
                        minuteText = minutes.ToString();
                    }
                    secondText = "00";
                }

                if ((seconds + (minutes * 60)) >= 60)
                {
                    _isTimerRunning = false;
                    // Stops the recording through the same path as a button press. IsRecord is
                    // still true at this point, so ButtonAction takes its stopping branch.
                    Task.Run(ButtonAction);
                    return _isTimerRunning;
                }

                TimeText = minuteText + ":" + secondText;
                return _isTimerRunning;
            });
        }
        private async Task Record_Clicked()
        {
            await CheckAndRequestAudioRecordingPermission();

            if (!_recorder.IsRecording)
            {
                // The icon and the clock switch before StartRecording is awaited, so the clock
                // starts counting at the moment the start is requested.
                ButtonText = "\uF4DB";
                StartRecordingClock();
                IsRecord = true;
                await _recorder.StartRecording();
            }
        }

        /// <summary>
        /// Asks for microphone permission only when it has not already been granted.
        /// </summary>
        private async Task CheckAndRequestAudioRecordingPermission()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.Microphone>();

            if (status != PermissionStatus.Granted)
            {
                await Permissions.RequestAsync<Permissions.Microphone>();
            }
        }
    }
}
