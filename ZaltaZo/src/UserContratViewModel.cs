/*
 * Loads the user agreement text from an embedded resource chosen by the UI culture and offers
 * accept and cancel commands. Both commands pop the current page and then send
 * SEND_USERCONTRAT_ACCEPT through MessagingCenter. Accept carries AppResources.Yes and cancel an
 * empty string, so subscribers tell the answer apart by the payload.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using ZaltaZo.Resx;
using Xamarin.Forms;

namespace ZaltaZo
{
    /// <summary>
    /// User contrat view model.
    /// </summary>
    public class UserContratViewModel : BaseViewModel
    {
        /// <summary>
        /// Gets the contrat text.
        /// </summary>
        /// <value>The contrat text.</value>
        public string ContratText { get; private set; }
        /// <summary>
        /// SEND_USERCONTRAT_ACCEPT.
        /// </summary>
        public const string SEND_USERCONTRAT_ACCEPT = "SEND_USERCONTRAT_ACCEPT";
        /// <summary>
        /// Gets the accept contrat command.
        /// </summary>
        /// <value>The accept contrat command.</value>
        public ICommand AcceptContratCommand
        {
            get { return _acceptContratCommand; }
        }       		
        /// <summary>
        /// Gets the cancel contrat command.
        /// </summary>
        /// <value>The cancel contrat command.</value>
        public ICommand CancelContratCommand 
        {
            get { return _cancelContratCommand; }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="T:ZaltaZo.UserContratViewModel"/> class.
        /// </summary>
        public UserContratViewModel()
        {
            // Every failure is swallowed. If the assembly or resource is missing, the constructor
            // returns before the commands are created, leaving ContratText and both commands null.
            try
            {
                var assembly = typeof(UserContratViewModel).GetTypeInfo().Assembly;
                if (assembly == null)
                {
                    return;
                }
                System.IO.Stream stream = null;
                // Spanish and French cultures get their own resource; any other culture falls back
                // to the default text.
                if (AppResources.CultureTxt == "es")
                {
                    stream = assembly.GetManifestResourceStream("ZaltaZo.UserContrates.txt");
                }
                else if (AppResources.CultureTxt == "fr")
                {
                    stream = assembly.GetManifestResourceStream("ZaltaZo.UserContratfr.txt");
                }
                else
                {
                    stream = assembly.GetManifestResourceStream("ZaltaZo.UserContrat.txt");
                }
                if (stream == null)
                {
                    return;
                }
                var text = "";
                // Disposing the reader at the end of the block also closes the resource stream.
                using (var streamReader = new System.IO.StreamReader(stream))
                {
                    text = streamReader.ReadToEnd();
                }
                ContratText = text;
                _acceptContratCommand = new Command(async () => await AcceptContrat());
                _cancelContratCommand = new Command(async () => await CancelContrat());
            }
            catch (Exception )
            {
            }
        }
        private async Task AcceptContrat()
        {
            try
            {
                // The back navigation is awaited first, so message subscribers run after the
                // agreement page is popped.
                await Shell.Current.GoToAsync("..");
                MessagingCenter.Send(this, SEND_USERCONTRAT_ACCEPT, AppResources.Yes);
            }
            catch (Exception )
            {
            }            
        }
        private async Task CancelContrat()
        {
            try
            {
                await Shell.Current.GoToAsync("..");
                // An empty payload marks refusal for the same subscribers that receive the accept
                // message.
                MessagingCenter.Send(this, SEND_USERCONTRAT_ACCEPT, string.Empty);
            }
            catch (Exception )
            {
            }
        }
        /// <summary>
        /// The accept contrat command.
        /// </summary>
        protected Command _acceptContratCommand;
        /// <summary>
        /// The cancel contrat command.
        /// </summary>
        protected Command _cancelContratCommand;
    }
}
