/*
 * Holds the single UserProfile given to the constructor as the bindable Contact.
 */
using ZaltaZo.Common;

namespace ZaltaZo
{
    public class ContactViewModel : BaseViewModel
    {        
        public UserProfile Contact { get; set; }        

        public ContactViewModel(UserProfile contact)
        {
            Contact = contact;          
        }
    }
}
