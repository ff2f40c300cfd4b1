using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZaltaZo
{
    /// <summary>
    /// Calls to the app's server: account, profiles, search, and the sync of operations.
    /// </summary>
    public interface IDataREST
    {
        /// <summary>True while a sync pass runs.</summary>
        bool IsBusy { get; }

        /// <summary>Registers a new user; returns the error text (or "12") and the state.</summary>
        Task<(string, int)> RegisterUserAsync(User userNew);
        /// <summary>Asks the administrator to authorise the user; returns the error text.</summary>
        Task<string> RegisterAuthorizationAsync(User userNew);
        /// <summary>Whether the administrator has authorised the user.</summary>
        Task<bool> IsAuthorisedAsync(User userNew);
        /// <summary>Logs in; returns the error text and the user.</summary>
        Task<(string, User)> LoginUserAsync(string identifier, string password, bool changePassword);
        /// <summary>Validates or re-sends the e-mail code; returns the error text.</summary>
        Task<string> RegisterCodeAsync(User user, string code, bool reSend);
        /// <summary>Sends the phone's push token.</summary>
        Task<(bool, string)> RegisterPhoneAsync(OperationToSend opeToSend);
        /// <summary>Has the server mail the password or the user name.</summary>
        Task<string> SendUserDataAsync(string identifier, string email);
        /// <summary>Has the server mail a code to a new e-mail; returns the code.</summary>
        Task<(bool, string)> ValidEmail(string email);
        /// <summary>Changes the account data.</summary>
        Task<(bool, string)> UserChangedData(Common.UserChange userChange);
        /// <summary>Stores the notification settings of the user.</summary>
        Task<string> UpdateSettingsUser(bool sendNotifications, bool sendMail);
        /// <summary>Has the server mail a text to the user.</summary>
        Task<string> SendEmailToMe(string body);
        /// <summary>Authorises an e-mail (administrator only).</summary>
        Task<(bool, string)> AdminNewUser(string email, string description);

        /// <summary>Reads a profile from the server.</summary>
        Task<(bool, UserProfile)> GetUserProfileAsync(string keyProfile);
        /// <summary>Users holding a profile of mine.</summary>
        Task<List<UserProfile>> GetUsersFromProfile(string keyProfile);
        /// <summary>Removes my profile from a contact.</summary>
        Task<(bool, string)> DeleteProfileFromContact(UserProfile userProfileToDelte, string fromKeyUser);
        /// <summary>Searches contacts by identifier and description.</summary>
        Task<(string, List<UserProfile>)> ContactSearchAsync(string identifier, string description);
        /// <summary>Searches public groups by key and themes.</summary>
        Task<(string, List<(Group, UserProfile)>)> GroupSearchAsync2(string keyGroup, string themes);
        /// <summary>Number of members of a member list.</summary>
        Task<string> GetCountMembers(string keyMembers);
        /// <summary>Image library of the server.</summary>
        Task<(bool, string, List<ImagePelican>)> GetLibraryPelican();

        /// <summary>Sends read receipts.</summary>
        Task<string> RegisterRead(List<IRead> objectRead);
        /// <summary>Sends the local operations and applies the server's ones.</summary>
        Task<(bool, string)> SyncAllAsync();
        /// <summary>Sends the local operations.</summary>
        Task<(bool, string)> SyncAllLocalAsync(bool mainThread);
        /// <summary>Applies an operation pushed by the server.</summary>
        Task TryAddOperationAsync(Common.Operation ope);
        /// <summary>Applies delivery and read receipts.</summary>
        void ProcessReceived(List<Common.OperationProcessRead> operationOKs);
        /// <summary>Refreshes group states and turns due alarms into messages.</summary>
        Task ProcessAlarmsAndStates();
    }
}
