/*
 * Owns a RecordAudioViewModel as the page's binding context and passes each audio result it raises
 * on to audioControl. The handler is attached in the constructor, reattached on appearing and
 * detached on disappearing.
 */
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecordAudioPage : ContentPage
    {

        RecordAudioViewModel _vm;
        public RecordAudioPage()
        {
            InitializeComponent();

            _vm = new RecordAudioViewModel();
            BindingContext = _vm;

            _vm.AudioReadyEvent += _vm_AudioReadyEvent;
        }

        private void _vm_AudioReadyEvent(object sender, EventArgs e)
        {
            // The event sender must be a (string, Stream, string) tuple, or this cast throws
            // InvalidCastException.
            var (FileName, Stream, Duration) = ((string FileName, Stream Stream, string Duration))sender;
            audioControl.AudioReadyEvent(FileName, Stream, Duration);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Removing before adding keeps a single subscription, since the constructor already
            // attached one; otherwise audioControl would receive each result twice.
            _vm.AudioReadyEvent -= _vm_AudioReadyEvent;
            _vm.AudioReadyEvent += _vm_AudioReadyEvent;

            // Runs the view model's button command, with no parameter, each time the page appears.
            _vm.ButtonActionCommand.Execute(null);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            _vm.AudioReadyEvent -= _vm_AudioReadyEvent;
        }
    }
}
