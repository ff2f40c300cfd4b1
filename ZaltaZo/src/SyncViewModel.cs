/*
 * Drives a diagnostics and maintenance page. It shows connection status, a shortened session
 * token, the next sync operation and the stored exception log. Its commands refresh the push
 * notification token, clear the log, delete pending outgoing operations and back up the
 * installation. BackupInstallation and RestoreBackup set AppShellViewModel.IsBackup, disconnect
 * the global service and the database, copy or extract the database file, and then reconnect the
 * database; a local disconnected flag tells their catch blocks whether reconnection is still owed.
 * RestoreInstallation downloads a zip named by the user from Azure Blob Storage, extracts it under
 * the Sync folder and inserts line-by-line JSON records inside one database transaction.
 */
using ZaltaZo.Resx;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class SyncViewModel : BaseViewModel
    {
        /// <summary>
        /// Subfolder of the app data directory used by DirectoryImages and RestoreInstallation.
        /// </summary>
        private const string DIR_SYNC = "Sync";
        private readonly Command _sendCommand;
        private readonly Command _clearCommand;
        private readonly Command _backupCommand;
        private readonly Command _syncLocalCommand;
        /// <summary>
        /// Base file name, with ".zip" appended, of the archive written by
        /// BackupInstallationComplete.
        /// </summary>
        private const string BACKUP_PELICAN = "BackupPelican";

        private string _connection = string.Empty;
        public string Connection
        {
            get { return _connection; }
            set { SetPropertyInterface(ref _connection, value); }
        }

        private string _connectionUser = string.Empty;
        public string ConnectionUser
        {
            get { return _connectionUser; }
            set { SetPropertyInterface(ref _connectionUser, value); }
        }

        private string _lastOperation = string.Empty;
        public string LastOperation
        {
            get { return _lastOperation; }
            set { SetPropertyInterface(ref _lastOperation, value); }
        }

        /// <summary>
        /// Changed only inside Device.BeginInvokeOnMainThread, by Load and ClearExceptions.
        /// </summary>
        public ObservableCollection<LogException> LogExceptions { get; set; } = new ObservableCollection<LogException>();

        public ICommand SendCommand { get { return _sendCommand; } }
        public ICommand ClearCommand { get { return _clearCommand; } }
        public ICommand BackupCommand { get { return _backupCommand; } }
        public ICommand SyncLocalCommand { get { return _syncLocalCommand; } }

        public SyncViewModel()
        {
            _sendCommand = new Command(async () => await SendSupport());
            _clearCommand = new Command(() => ClearExceptions());
            _backupCommand = new Command(async () => await BackupInstallation());
            _syncLocalCommand = new Command(() => DeleteSyncLocal());

            Title = AppResources.Sync;
        }

        /// <summary>
        /// Refreshes every displayed value. The exception list is read on the calling thread and
        /// copied into LogExceptions on the main thread.
        /// </summary>
        public void Load()
        {
            try
            {
                var messageSignalRConnection = string.Empty;

                // Connection has two parts; for example, "Internet OK / SignalR NO OK" when the
                // device is online but the chat service is missing or not connected.
                if (DataREST.InternetAvailable)
                {
                    messageSignalRConnection = "Internet OK / ";
                }
                else
                {
                    messageSignalRConnection = "Internet NO OK / ";
                }

                // The null checks let this run before the global service or its ChatService
                // exists, in which case SignalR is reported as not OK.
                if (AppShellViewModel.GlobalServiceInstance != null && AppShellViewModel.GlobalServiceInstance.ChatService != null && AppShellViewModel.GlobalServiceInstance.ChatService.IsConnected)
                {
                    messageSignalRConnection += "SignalR OK";
                }
                else
                {
                    messageSignalRConnection += "SignalR NO OK";
                }

                Connection = messageSignalRConnection;

                // Shows at most the first 10 characters of the token. A 32-character token shows
                // its first 10, a token of 10 or fewer characters appears whole, and a null or
                // empty token is copied as it is.
                if (string.IsNullOrEmpty(_dataService.CurrentUser.Token))
                {
                    ConnectionUser = _dataService.CurrentUser.Token;
                }
                else
                {
                    if (_dataService.CurrentUser.Token.Length > 10)
                    {
                        ConnectionUser = _dataService.CurrentUser.Token.Substring(0, 10);
                    }
                    else
                    {
                        ConnectionUser = _dataService.CurrentUser.Token;
                    }
                }

                LastOperation = _dataService.DataServiceSync.GetNextOperation().ToString();

                var listLogExceptions = _dataService.GetAllExceptions();
                // Exceptions inside the main-thread update are swallowed there. Errors raised
                // before it reach the outer catch and are shown as a dialog.
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        LogExceptions.Clear();
                        foreach (var ex in listLogExceptions)
                        {
                            LogExceptions.Add(ex);
                        }
                    }
                    catch (Exception)
                    {

                    }
                });
            }
            catch (Exception ex)
            {
                DialogService.MessageSimple(Title, ex.Message);
            }
        }
        /// <summary>
        /// Fetches the Firebase push token, stores it in Preferences under "FirebaseToken", then
        /// calls RegisterPhoneAsync(null). An empty token stops before storing or registering, and
        /// any exception is shown with its message.
        /// </summary>
        public async Task SendSupport()
        {
            try
            {
                var token = await Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.GetTokenAsync();

                if (string.IsNullOrEmpty(token))
                {
                    DialogService.MessageSimple("Pelican", "No se pudo obtener el token de notificaciones.");
                    return;
                }

                Xamarin.Essentials.Preferences.Set("FirebaseToken", token);

                await AppShellViewModel.ServicesRESTInstance.RegisterPhoneAsync(null);

                DialogService.MessageSimple("Pelican", "Token solicitado exitosamente.");
            }
            catch (Exception ex)
            {
                DialogService.MessageSimple("Pelican", ex.Message);
            }
        }
        /// <summary>
        /// Returns the Sync folder under AppDataDirectory, or the subfolder dirBase inside it,
        /// creating it when missing. With deleteContent true, an existing folder is deleted
        /// recursively and recreated empty. A dirBase that resolves outside Sync, such as "../x" or
        /// an absolute path (which Path.Combine returns unchanged), throws ArgumentException before
        /// anything is created or deleted.
        /// </summary>
        private static string DirectoryImages(string dirBase, bool deleteContent)
        {
            var dirSync = string.Empty;
            var appData = Xamarin.Essentials.FileSystem.AppDataDirectory;

            if (string.IsNullOrEmpty(dirBase))
            {
                dirSync = Path.Combine(appData, DIR_SYNC);
            }
            else
            {
                var baseSync = Path.Combine(appData, DIR_SYNC);
                dirSync = Path.Combine(baseSync, dirBase);
                if (!IsInsideDirectory(baseSync, dirSync))
                {
                    throw new ArgumentException("Identificador de instalación no válido");
                }
            }
            if (!Directory.Exists(dirSync))
            {
                Directory.CreateDirectory(dirSync);
            }
            else if (deleteContent)
            {
                Directory.Delete(dirSync, true);
                Directory.CreateDirectory(dirSync);
            }

            return dirSync;
        }
        /// <summary>
        /// Compares full paths after normalising the base to end in exactly one separator. For
        /// example, /data/Sync becomes /data/Sync/, so /data/Sync2/a is not inside it, and neither
        /// is /data/Sync itself. The comparison is ordinal, hence case-sensitive.
        /// </summary>
        private static bool IsInsideDirectory(string baseDir, string path)
        {
            var fullBase = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.Ordinal);
        }
        /// <summary>
        /// Writes each item as one JSON line, replacing any existing file; this is the format
        /// InsertData reads back.
        /// </summary>
        private void WriteFile<T>(string dirExceptions, string nameFile, List<T> list)
        {
            var pathToWrite = Path.Combine(dirExceptions, nameFile);
            if (File.Exists(pathToWrite))
            {
                File.Delete(pathToWrite);
            }

            var writer = File.CreateText(pathToWrite);
            foreach (var obj in list)
            {
                writer.WriteLine(Newtonsoft.Json.JsonConvert.SerializeObject(obj));
            }

            writer.Close();
            writer.Dispose();
            writer = null;
        }
        /// <summary>
        /// Asks for an installation identifier of up to 50 characters. It downloads the identifier
        /// plus ".zip" from the blob container into Sync, extracts it into Sync/identifier after
        /// emptying that folder, then inserts fourteen record files in one transaction. transInit
        /// tracks whether the transaction began, so a failure during download or extraction only
        /// shows the message, while a failure during insertion also rolls back.
        /// </summary>
        public async Task RestoreInstallation()
        {
            var transInit = false;
            try
            {
                var result = await DialogService.MessagePromptAsync(Title, "Ingrese identificador de instalación a recuperar", "Identificador", 50, Keyboard.Default, string.Empty);
                if (!string.IsNullOrEmpty(result))
                {
                    var dirSync = DirectoryImages(string.Empty, false);
                    var blobServiceClient = new Azure.Storage.Blobs.BlobContainerClient(
                                GroupNewViewModel.CONNECTION_STRING, "meetingssupport");

                    var blobClient = blobServiceClient.GetBlobClient(result + ".zip");
                    var pathZip = Path.Combine(dirSync, result + ".zip");
                    // The identifier also names the local zip, so the path is checked to stay
                    // inside Sync; for example, "../x" resolves outside and throws.
                    if (!IsInsideDirectory(dirSync, pathZip))
                    {
                        throw new ArgumentException("Identificador de instalación no válido");
                    }

                    // Removes any earlier download of the same name before fetching again.
                    if (File.Exists(pathZip))
                    {
                        File.Delete(pathZip);
                    }

                    await blobClient.DownloadToAsync(pathZip);

                    // DirectoryImages checks the identifier again and empties Sync/identifier, so
                    // ExtractToDirectory, which throws on existing files, starts in an empty
                    // folder.
                    var dirToWrite = DirectoryImages(result, true);
                    System.IO.Compression.ZipFile.ExtractToDirectory(pathZip, dirToWrite);


                    // Each file must exist: File.OpenText throws for a missing one and the whole
                    // import is rolled back.
                    await _dataService.TransactionInit();
                    transInit = true;

                    InsertData<Folder>(dirToWrite, "Folders.txt");
                    InsertData<Group>(dirToWrite, "Groups.txt");
                    InsertData<GroupLocal>(dirToWrite, "GroupsLocal.txt");
                    InsertData<GroupMember>(dirToWrite, "GroupMembers.txt");
                    InsertData<Ids>(dirToWrite, "Ids.txt");
                    InsertData<LogException>(dirToWrite, "LogExceptions.txt");
                    InsertData<Meeting>(dirToWrite, "Meetings.txt");
                    InsertData<TaskObj>(dirToWrite, "TaskObjs.txt");
                    InsertData<Message>(dirToWrite, "Messages.txt");
                    InsertData<OperationProcess>(dirToWrite, "OperationsProcess.txt");
                    InsertData<OperationRead>(dirToWrite, "OperationsRead.txt");
                    InsertData<OperationToSend>(dirToWrite, "OperationsToSend.txt");
                    InsertData<User>(dirToWrite, "Users.txt");
                    InsertData<UserProfile>(dirToWrite, "UserProfiles.txt");

                    _dataService.TransactionCommit();
                    transInit = false;

                    DialogService.MessageSimple(Title, "Recuperación hecha");
                }
            }
            catch (Exception ex)
            {
                if (transInit)
                {
                    _dataService.TransactionRollback();
                }

                DialogService.MessageSimple(Title, ex.Message);
            }
        }
        /// <summary>
        /// Reads nameFile line by line, deserialises each line as T with Newtonsoft.Json and
        /// inserts it through _dataService; an empty file inserts nothing.
        /// </summary>
        private void InsertData<T>(string dirExceptions, string nameFile)
        {
            var reader = File.OpenText(Path.Combine(dirExceptions, nameFile));
            while (!reader.EndOfStream)
            {
                var obj = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(reader.ReadLine());
                _dataService.Insert(obj);
            }

            reader.Close();
            reader.Dispose();
        }
        /// <summary>
        /// Deletes the stored exceptions first, then clears the displayed list on the main thread.
        /// </summary>
        private void ClearExceptions()
        {
            _dataService.DeleteExceptions();
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    LogExceptions.Clear();
                }
                catch (Exception)
                {
                }
            });
        }
        /// <summary>
        /// Deletes, one at a time, each pending outgoing operation returned by
        /// GetOperationsToSend(string.Empty); skipped while IsBusy. An exception stops the loop
        /// without a message, so operations not yet reached stay in place.
        /// </summary>
        private void DeleteSyncLocal()
        {
            try
            {
                if (IsBusy)
                {
                    return;
                }

                IsBusy = true;

                var opsToSend = _dataService.DataServiceSync.GetOperationsToSend(string.Empty);
                foreach (var opToSend in opsToSend)
                {
                    _dataService.DataServiceSync.DeleteOperationToSend(opToSend.Key);
                }
            }
            catch (Exception)
            {
                IsBusy = false;
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Skipped while busy or while IsBackup is already set. The user picks a complete or
        /// data-only backup and then a target folder; cancelling either one returns before anything
        /// is disconnected.
        /// </summary>
        public async Task BackupInstallation()
        {
            if (IsBusy || AppShellViewModel.IsBackup)
            {
                return;
            }

            var disconnected = false;

            try
            {
                var actions = new List<string> { AppResources.BackupComplete, AppResources.BackupDataOnly };
                var resp = await DialogService.MessageActionSheetAsync("Pelican", actions.ToArray());
                if (string.IsNullOrEmpty(resp))
                {
                    return;
                }

                var dirEnd = await MediaService.GetFileSystemPhone();
                if (string.IsNullOrEmpty(dirEnd))
                {
                    return;
                }

                IsBusy = true;
                AppShellViewModel.IsBackup = true;

                var dirSync = GroupNewViewModel.DirectoryImages();
                // Set before Disconnect is awaited, so that a failure inside Disconnect or
                // DisconnectDB still makes the catch block reconnect.
                disconnected = true;
                await AppShellViewModel.GlobalServiceInstance.Disconnect();
                AppShellViewModel.DatabaseInstance.DisconnectDB();
                var pathToDB = DataService.GetDBPath();
                // Data-only copies just the database file into the target folder as ZaltaZo.db3,
                // overwriting any file there; complete zips the image folder together with the
                // database.
                if (resp == AppResources.BackupDataOnly)
                {
                    System.IO.File.Copy(pathToDB, Path.Combine(dirEnd, "ZaltaZo.db3"), true);
                }
                else if (resp == AppResources.BackupComplete)
                {
                    BackupInstallationComplete(pathToDB, dirSync, dirEnd);
                }

                // Reconnection happens here on the success path. If the copy or zip throws,
                // the catch block reconnects instead.
                AppShellViewModel.DatabaseInstance.ConnectDB();
                AppShellViewModel.IsBackup = false;
                await AppShellViewModel.GlobalServiceInstance.Connect();
                disconnected = false;
                IsBusy = false;

                DialogService.MessageSimple(Title, AppResources.SyncInformationBackup);
            }
            catch (Exception ex)
            {
                // Reconnects the database and the global service only if the failure happened
                // after disconnecting.
                if (disconnected)
                {
                    AppShellViewModel.DatabaseInstance.ConnectDB();
                    AppShellViewModel.IsBackup = false;
                    await AppShellViewModel.GlobalServiceInstance.Connect();
                }

                DialogService.MessageSimple(Title, ex.Message);
            }
            finally
            {
                // IsBackup is cleared on every exit path, including the early cancellations.
                IsBusy = false;
                AppShellViewModel.IsBackup = false;
            }
        }
        /// <summary>
        /// Places a copy of the database into dirSync so the zip holds images and database
        /// together, replaces any existing zip in dirEnd, then deletes the temporary copy.
        /// </summary>
        private void BackupInstallationComplete(string pathDB, string dirSync, string dirEnd)
        {
            System.IO.File.Copy(pathDB, Path.Combine(dirSync, "ZaltaZo.db3"), true);
            var pathEnd = Path.Combine(dirEnd, BACKUP_PELICAN + ".zip");
            if (System.IO.File.Exists(pathEnd))
            {
                System.IO.File.Delete(pathEnd);
            }

            System.IO.Compression.ZipFile.CreateFromDirectory(dirSync, pathEnd);
            System.IO.File.Delete(Path.Combine(dirSync, "ZaltaZo.db3"));
        }
        /// <summary>
        /// Recursively copies the files and subfolders of dirSource into dirEnd; File.Copy is
        /// called without overwrite, so an existing file of the same name throws. A subfolder name
        /// is the text after its last separator; for example, /a/b/photos gives photos.
        /// </summary>
        public static void CopyDirectory(string dirSource, string dirEnd)
        {
            var files = System.IO.Directory.GetFiles(dirSource);
            foreach (var pathSource in files)
            {
                var fileName = System.IO.Path.GetFileName(pathSource);
                System.IO.File.Copy(pathSource, System.IO.Path.Combine(dirEnd, fileName));
            }

            var dirSeparator = System.IO.Path.DirectorySeparatorChar;
            var dirs = System.IO.Directory.GetDirectories(dirSource);
            foreach (var dir in dirs)
            {
                var index = dir.LastIndexOf(dirSeparator);
                if (index >= 0)
                {
                    var dirName = dir.Substring(index + 1);
                    var dirEndNew = Path.Combine(dirEnd, dirName);
                    System.IO.Directory.CreateDirectory(dirEndNew);
                    CopyDirectory(dir, dirEndNew);
                }
            }
        }
        /// <summary>
        /// Lets the user pick a backup file and returns true only when the live database was
        /// replaced. On success the database is reconnected and RegisterPhoneAsync(null) is called;
        /// any failure returns false.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> RestoreBackup()
        {
            var disconnected = false;
            try
            {
                var result = await Xamarin.Essentials.FilePicker.PickAsync();
                if (result != null)
                {
                    // Only a ".zip" file or a file named exactly "ZaltaZo.db3" is accepted. A
                    // name shorter than 4 characters makes Substring throw, and that is caught as
                    // false.
                    var isZip = result.FileName.Substring(result.FileName.Length - 4) == ".zip";
                    if (isZip || result.FileName == "ZaltaZo.db3")
                    {
                        AppShellViewModel.IsBackup = true;
                        var directorySource = GroupNewViewModel.DirectoryImages();
                        // Only a zip clears the old image folder, since a zip brings its own
                        // images; a bare database file leaves the folder as it is, and the folder
                        // is only created if missing.
                        if (isZip && System.IO.Directory.Exists(directorySource))
                        {
                            System.IO.Directory.Delete(directorySource, true);
                        }

                        System.IO.Directory.CreateDirectory(directorySource);

                        if (isZip)
                        {
                            // Extraction happens before disconnecting, so a bad zip fails while
                            // the database is still connected.
                            System.IO.Compression.ZipFile.ExtractToDirectory(result.FullPath, directorySource);
                            disconnected = true;
                            await AppShellViewModel.GlobalServiceInstance.Disconnect();
                            AppShellViewModel.DatabaseInstance.DisconnectDB();
                            var pathEnd = DataService.GetDBPath();
                            // The extracted database overwrites the live file and is then removed
                            // from the image folder.
                            System.IO.File.Copy(Path.Combine(directorySource, "ZaltaZo.db3"), pathEnd, true);
                            System.IO.File.Delete(Path.Combine(directorySource, "ZaltaZo.db3"));
                        }
                        else
                        {
                            disconnected = true;
                            await AppShellViewModel.GlobalServiceInstance.Disconnect();
                            AppShellViewModel.DatabaseInstance.DisconnectDB();
                            var pathEnd = DataService.GetDBPath();
                            System.IO.File.Copy(result.FullPath, pathEnd, true);
                        }
                        AppShellViewModel.DatabaseInstance.ConnectDB();
                        AppShellViewModel.IsBackup = false;
                        disconnected = false;
                        await AppShellViewModel.ServicesRESTInstance.RegisterPhoneAsync(null);

                        return true;
                    }
                }
                return false;
            }
            catch (Exception)
            {
                // Reconnects the database and the global service only when the failure came after
                // disconnecting.
                if (disconnected)
                {
                    AppShellViewModel.DatabaseInstance.ConnectDB();
                    AppShellViewModel.IsBackup = false;
                    await AppShellViewModel.GlobalServiceInstance.Connect();
                }
                return false;
            }
            finally
            {
                // IsBackup is cleared on every exit, including failures.
                AppShellViewModel.IsBackup = false;
            }
        }
    }
}
