/*
 * Backs a simple text prompt page. PromptParams holds the title, the button captions and the
 * read-only flag. When the prompt is accepted or cancelled, the page navigates back one level and
 * then broadcasts PROMPT_SEND_ANSWER with the button code and the typed text.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class PromptParams : ObservableObject
    {
        private String _titleEditor = string.Empty;
        public String TitleEditor
        {
            get { return _titleEditor; }
            set { this.SetPropertyInterface(ref _titleEditor, value, nameof(TitleEditor)); }
        }
        public Boolean IsReadOnly { get; set; }
        private String _buttonAccept = string.Empty;
        public String ButtonAccept
        {
            get { return _buttonAccept; }
            // A null caption is stored as empty, and any other caption is trimmed.
            set { this.SetPropertyInterface(ref _buttonAccept, value == null ? String.Empty : value.Trim(), nameof(ButtonAccept)); }
        }
        private String _buttonCancel = string.Empty;
        public String ButtonCancel
        {
            get { return _buttonCancel; }
            set { this.SetPropertyInterface(ref _buttonCancel, value == null ? String.Empty : value.Trim(), nameof(ButtonCancel)); }
        }
    }
    public class PromptViewModel : BaseViewModel
    {
        public const string PROMPT_SEND_ANSWER = "PROMPT_SEND_ANSWER";
        /// <summary>
        /// Button codes sent as the first item of the answer tuple.
        /// </summary>
        public const string BUTTON_CANCEL = "1";
        public const string BUTTON_ACCEPT = "2";
        private String _textToSend = string.Empty;
        public String TextToSend
        {
            get { return _textToSend; }
            // Text is trimmed on every set, so "  hi " is sent as "hi".
            set { this.SetPropertyInterface(ref _textToSend, value == null ? String.Empty : value.Trim(), nameof(TextToSend)); }
        }
        /// <summary>
		/// Command to go to next view
		/// </summary>
		private readonly Command _acceptCommand;
        private readonly Command _cancelCommand;
        public ICommand NextCommand
        {
            get
            {
                return _acceptCommand;
            }
        }
        /// <summary>
        /// Command to go to before view
        /// </summary>
        public ICommand BeforeCommand
        {
            get
            {
                return _cancelCommand;
            }
        }
        public PromptParams Params { get; private set; }
        public PromptViewModel(PromptParams paramObj)
        {
            Params = paramObj;
            _acceptCommand = new Command(async () => await Accepted());
            _cancelCommand = new Command(async () => await Cancelled());
        }
        private async Task Accepted()
        {
            // The page goes back first, so subscribers receive the answer after the prompt has
            // closed. Accept sends code "2" with the trimmed text.
            await Shell.Current.GoToAsync($"..");
            MessagingCenter.Send<PromptViewModel, (String button, String result)>(this, PROMPT_SEND_ANSWER, (BUTTON_ACCEPT, TextToSend));
        }
        private async Task Cancelled()
        {
            await Shell.Current.GoToAsync($"..");
            // Cancel sends code "1" with empty text, whatever was typed.
            MessagingCenter.Send<PromptViewModel, (String button, String result)>(this, PROMPT_SEND_ANSWER, (BUTTON_CANCEL, String.Empty));
        }
    }
}
