/*
 * A Xamarin.Forms view that passes a finished recording's file path, stream and duration to its
 * audioMessage element.
 */
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecordAudioTemplate : ContentView
    {
        #region Attributes

        #endregion

        #region Contructeur

        public RecordAudioTemplate()
        {
            // This call builds the XAML content, so it has to run before AudioReadyEvent uses
            // audioMessage.
            InitializeComponent();
        }

        #endregion

        #region Fonctions


        /// <summary>
        /// Assigns the duration string to audioMessage as given, without parsing it.
        /// </summary>
        public void AudioReadyEvent(string filePath, Stream streamFile, string duration)
        {
            audioMessage.Duration = duration;
            audioMessage.AudioSourceLocal = filePath;
            audioMessage.AudioStream = streamFile;

        }

        #endregion
    }
}
