/*
 * View model for an admin form that submits an email and a description to the remote service to
 * create a user. It reports the outcome either in the bound Code text or in a dialog. The send
 * command is the only entry point, and it runs the validation and the request in sequence.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
namespace ZaltaZo
{
    /// <summary>
    /// AdminViewModel()
    /// </summary>
    public class AdminViewModel : BaseViewModel
    {
        protected Command _sendCommand; public System.Windows.Input.ICommand SendCommand { get { return _sendCommand; } }
        private string _email = string.Empty; public string Email { get { return _email; } set { SetProperty(ref _email, value); } }
        private string _description = string.Empty; public string Description { get { return _description; } set { SetProperty(ref _description, value); } }
        private string _code = string.Empty; public string Code { get { return _code; } set { SetProperty(ref _code, value); } }
        /// <summary>
        /// Constructor de Admin...
        /// </summary>
        public AdminViewModel()
        {
            _sendCommand = new Command(async () =>
            {
                await Send();
            });
        }
        private async Task Send()
        {
            // The check covers only null or empty input, so whitespace or a malformed address
            // still reaches the remote call.
            if (string.IsNullOrEmpty(Email))
            {
                DialogService.MessageSimple("Pelican", "Debe ingresar el email a enviar.");
                return;
            }
            (bool, string) respSend = await _dataRest.AdminNewUser(Email, Description);
            if (respSend.Item1)
            {
                // On success, an empty text means a new entry was stored, and a non-empty text is
                // shown as the code of a user that already exists.
                if (string.IsNullOrEmpty(respSend.Item2))
                {
                    Code = "Correo ingresado.";
                }
                else
                {
                    Code = $"Ya existe el usuario, código: {respSend.Item2}.";
                }
            }
            else
            {
                // On failure, the returned text is shown to the user as the error message.
                DialogService.MessageSimple("Pelican", respSend.Item2);
            }
        }
    }
}
