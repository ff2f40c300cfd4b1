/*
 * Edits either one of the current user's own profiles or a contact's profile, chosen by the key
 * stored in AppShellViewModel; an empty or unknown key starts a new own profile. For contacts,
 * changes to blocking and folder sending are queued as BLOCK/UNLOCK and SENDPERMISGROUP
 * operations. For an own profile, the whole profile is serialized into a POST operation, and the
 * photo is copied when it changed. Local writes and queued operations share one transaction. The
 * page then navigates back, broadcasts an update that ProfileChangeViewModel listens for, and
 * syncs.
 */
using ZaltaZo.Resx;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class ProfileEditionViewModel : BaseViewModel
    {
        /// <summary>
        /// Placeholder image. ImageProfile equal to this value means the profile has no photo.
        /// </summary>
        private const string IMAGE_DEFAULT = "withoutPhoto.png";
        private string _imageProfile = IMAGE_DEFAULT;
        public const string SEND_OperationProfileObjKey = "SEND_OperationProfileObjKey";

        protected Command _saveCommand;
        /// <summary>
        /// The contact's blocked and send-folders values as loaded, compared at save time to decide
        /// which operations to queue.
        /// </summary>
        private bool _blockedBefore;
        private bool _sendFoldersBefore = true;
        public UserProfile _profile;

        public string ButtonAction { get; set; } = string.Empty;
        /// <summary>
        /// Stores a trimmed path, and null becomes an empty string.
        /// </summary>
        public string ImageProfile { get => _imageProfile; set => SetPropertyInterface(ref _imageProfile, string.IsNullOrEmpty(value) ? string.Empty : value.Trim()); }
        public bool IsReadOnly { get; set; } = false;
        public System.Windows.Input.ICommand SaveCommand => _saveCommand;
        public UserProfile Profile => _profile;
        public ProfileTypeView TypeView { get; set; } = ProfileTypeView.Profile;

        public ProfileEditionViewModel()
        {
            string keyProfile = AppShellViewModel.GetKeyObject();

            UserProfile profile = null;

            if (!string.IsNullOrEmpty(keyProfile))
            {
                profile = _dataService.DataServiceUserProfile.GetUserProfileWithoutCache(keyProfile);
            }

            if (profile != null)
            {
                _profile = profile;
                _profile.AssignPhotoUserLocal(false);

                // An empty stored photo shows the placeholder; otherwise the local path resolved
                // by AssignPhotoUserLocal is shown.
                if (profile.PhotoUser == string.Empty)
                {
                    ImageProfile = IMAGE_DEFAULT;
                }
                else
                {
                    ImageProfile = profile.PhotoUserLocal;
                }

                // There are three cases: a contact, titled by its description; the own profile
                // with IdProfile "1", shown as public information; and any other own profile,
                // titled by its name.
                if (_profile.IsContact)
                {
                    Title = _profile.Description;
                    _blockedBefore = _profile.Blocked;
                    _sendFoldersBefore = _profile.SendFolders;
                }
                else if(_profile.IdProfile == "1")
                {
                    Title = AppResources.ProfilePublicInformation;
                    TypeView = ProfileTypeView.ProfilePublic;
                }
                else
                {
                    Title = _profile.Name;
                    TypeView = ProfileTypeView.Profile;
                }

                ButtonAction = AppResources.ButtonSave;
            }
            else
            {
                _profile = new UserProfile();
                _profile.AssignPhotoUserLocal(false);

                Title = AppResources.ButtonNew + " " + AppResources.Profile;
                ButtonAction = AppResources.ButtonCreate + " " + AppResources.Profile;
                TypeView = ProfileTypeView.Profile;
            }

            // Cleared after setup, so the "no changes" shortcuts in SaveProfile compare against
            // the state as loaded.
            _profile.ThereWereChanges = false;

            _saveCommand = new Command(async () => await SaveProfile());
        }

        /// <summary>
        /// Returns the first failing rule as a message, or an empty string when all rules pass. A
        /// contact needs a nickname that is not just whitespace. An own profile needs a description
        /// (except IdProfile "1") and a name, and the name must not match another profile found by
        /// GetUserProfileMyForName for this identifier.
        /// </summary>
        private string IsValid()
        {
            if (_profile.IsContact)
            {
                if (String.IsNullOrEmpty(_profile.Nickname) || String.IsNullOrEmpty(_profile.Nickname.Trim()))
                {
                    return string.Format(AppResources.FieldRequired, AppResources.ProfileNickname);
                }
            }
            else
            {
                if (string.IsNullOrEmpty(_profile.Description) && _profile.IdProfile != "1")
                {
                    return string.Format(AppResources.FieldRequired, AppResources.ProfileText);
                }

                if (string.IsNullOrEmpty(_profile.Name))
                {
                    return string.Format(AppResources.FieldRequired, AppResources.ProfileIdentifier);
                }

                if (_dataService.DataServiceUserProfile.GetUserProfileMyForName(_profile.Key, _dataService.CurrentUser.Identifier, _profile.Name) != null)
                {
                    return string.Format(AppResources.FieldRepeating, AppResources.ProfileIdentifier, AppResources.Profile);
                }
            }

            return string.Empty;
        }

        private async Task SaveProfile()
        {
            bool inTrans = false;

            if (IsBusy) return;

            try
            {
                string err = IsValid();

                if (err != string.Empty)
                {
                    _ = DialogService.MessageSimple(Title, err);
                    return;
                }

                IsBusy = true;

                // For an unchanged contact, the page only navigates back; nothing is written and
                // nothing is broadcast.
                if (_profile.IsContact)
                {
                    if (!_profile.ThereWereChanges)
                    {
                        await Shell.Current.GoToAsync("..");
                        return;
                    }

                    bool sync = false;
                    OperationToSend opertationPermis = null;

                    // The permission operation is built first so that it can join the same
                    // transaction as a block change.
                    if (_sendFoldersBefore != _profile.SendFolders)
                    {
                        string valueSendFolders = _profile.SendFolders ? "1" : "0";

                        opertationPermis = new OperationToSend
                        {
                            JsonOperation = $"SendFolders;Profile;{_profile.Key};{valueSendFolders}",
                            ObjectName = "UserProfiles",
                            IdTypeGroup = string.Empty,
                            TypeOperation = "SENDPERMISGROUP"
                        };

                        opertationPermis.SetKey(_dataService.GroupMySelf.KeyGroup, _dataService);
                    }

                    // A block change writes the local info, the block flag, the BLOCK or UNLOCK
                    // operation and any pending permission operation in one transaction.
                    if (_blockedBefore != _profile.Blocked)
                    {
                        OperationToSend operationToSend = new OperationToSend
                        {
                            JsonOperation = _profile.KeyUser,
                            ObjectName = "UserProfiles",
                            IdTypeGroup = string.Empty
                        };

                        operationToSend.SetKey(_dataService.GroupMySelf.KeyGroup, _dataService);

                        if (_profile.Blocked)
                        {
                            operationToSend.TypeOperation = "BLOCK";
                        }
                        else
                        {
                            operationToSend.TypeOperation = "UNLOCK";
                        }

                        await _dataService.TransactionInit();
                        inTrans = true;

                        _dataService.DataServiceUserProfile.UpdateInfoLocal(_profile);
                        _dataService.DataServiceUserProfile.BlockUnlock(_profile.KeyUser, _profile.Blocked);

                        _dataService.Insert<OperationToSend>(operationToSend);

                        if (opertationPermis != null)
                        {
                            _dataService.Insert<OperationToSend>(opertationPermis);
                        }

                        _dataService.TransactionCommit();
                        inTrans = false;

                        sync = true;
                    }
                    else if (_sendFoldersBefore != _profile.SendFolders)
                    {
                        await _dataService.TransactionInit();
                        inTrans = true;

                        _dataService.DataServiceUserProfile.UpdateInfoLocal(_profile);
                        _dataService.Insert<OperationToSend>(opertationPermis);

                        _dataService.TransactionCommit();
                        inTrans = false;

                        sync = true;
                    }
                    else
                    {
                        // Other contact edits, such as the nickname, are saved locally only, with
                        // no queued operation and no sync.
                        _dataService.DataServiceUserProfile.UpdateInfoLocal(_profile);
                    }

                    await Shell.Current.GoToAsync("..");

                    UpdateProfileObj(this, _profile.Key);

                    // The other profiles belonging to the same contact user are refreshed too,
                    // because blocking is applied per user rather than per profile. A sync failure
                    // is logged without a dialog.
                    if (sync)
                    {
                        List<UserProfile> usersLocal = _dataService.DataServiceUserProfile.GetAllUserProfile(_profile.KeyUser);

                        foreach (UserProfile user in usersLocal)
                        {
                            if (user.Key != _profile.Key)
                            {
                                UpdateProfileObj(this, user.Key);
                            }
                        }

                        var (ok, error) = await _dataRest.SyncAllLocalAsync(false);

                        if (!ok)
                        {
                            _dataService.AddException("SaveProfile", error);
                            return;
                        }
                    }                   
                }
                else
                {
                    // sync true means an existing row is updated. An empty IdProfile marks a new
                    // profile: its id is one more than the user's current maximum, for example 3
                    // gives "4", and the row is inserted.
                    bool sync = true;

                    if (string.IsNullOrEmpty(_profile.IdProfile))
                    {
                        _profile.PhotoUser = string.Empty;
                        _profile.SetKey(_dataService.CurrentUser.KeyUser, (_dataService.DataServiceUserProfile.GetMaxIdProfile(_dataService.CurrentUser.KeyUser) + 1).ToString());
                        _profile.Identifier = _dataService.CurrentUser.Identifier;
                        sync = false;
                    }

                    // A photo counts as changed when either side is not the placeholder and the
                    // stored file name differs from ImageProfile's file name. For example, a
                    // stored "a.jpg" against ".../b.jpg" copies the new file, while choosing the
                    // placeholder clears it. New profiles never take the "no changes" shortcut.
                    if ((!string.IsNullOrEmpty(_profile.PhotoUser) || ImageProfile != IMAGE_DEFAULT) && _profile.PhotoUser != Path.GetFileName(ImageProfile))
                    {
                        if (ImageProfile == IMAGE_DEFAULT)
                        {
                            _profile.PhotoUser = string.Empty;
                        }
                        else
                        {
                            _profile.PhotoUser = (await GroupNewViewModel.CopyImage(ImageProfile, _profile.Key)).Item1;
                        }
                    }
                    else if (!_profile.ThereWereChanges && sync)
                    {
                        await Shell.Current.GoToAsync("..");
                        return;
                    }

                    // Serialized before Nickname is copied from Description, so the queued JSON
                    // carries the earlier nickname while the local row gets the description.
                    OperationToSend opertation = new OperationToSend 
                    { 
                        JsonOperation = Newtonsoft.Json.JsonConvert.SerializeObject(_profile),
                        ObjectName = "UserProfiles",
                        TypeOperation = "POST",
                        IdTypeGroup = string.Empty
                    };

                    opertation.SetKey(_dataService.GroupMySelf.KeyGroup, _dataService);

                    _profile.Nickname = _profile.Description;

                    await _dataService.TransactionInit();
                    inTrans = true;

                    if (sync)
                    {
                        _dataService.DataServiceUserProfile.UpdateUserProfile(_profile);
                    }
                    else
                    {
                        _dataService.Insert(_profile);
                    }

                    _dataService.Insert(opertation);
                    _dataService.TransactionCommit();
                    inTrans = false;

                    await Shell.Current.GoToAsync("..");

                    UpdateProfileObj(this, _profile.Key);

                    // New and updated profiles both sync; a failure is only logged.
                    var (ok, error) = await _dataRest.SyncAllLocalAsync(false);

                    if (!ok)
                    {
                        _dataService.AddException("TryAddOperation", error);
                    }
                }
            }
            catch (Exception ex)
            {
                // Rolls back only if the transaction is still open, then logs the error and shows
                // error "34".
                if (inTrans)
                {
                    _dataService.TransactionRollback();
                    inTrans = false;
                }

                IsBusy = false;

                _dataService.AddException("34", ex.Message);

                _ = DialogService.MessageSimple(Title, string.Format(AppResources.ErrorMessage, "34"));
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// ProfileChangeViewModel's handler acts only on Add and Update, so a Delete message leaves
        /// its list unchanged.
        /// </summary>
        public static void DeleteProfileObj(object sender, string keyProfile)
        {
            MessagingCenter.Send(sender, SEND_OperationProfileObjKey, (keyProfile, ProfileTypeOperation.Delete));
        }

        /// <summary>
        /// Used for both new and edited profiles; the receiver decides whether to add or refresh by
        /// looking the key up in its list.
        /// </summary>
        public static void UpdateProfileObj(object sender, string keyProfile)
        {
            MessagingCenter.Send(sender, SEND_OperationProfileObjKey, (keyProfile, ProfileTypeOperation.Update));
        }
    }
}
