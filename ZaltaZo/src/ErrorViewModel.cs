/*
 * Backs an error page that shows the app version, a fixed notice and the error text passed in,
 * falling back to a waiting message when none is given. It offers a backup of the local database
 * only when the database file exists.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ZaltaZo
{
	public class ErrorViewModel : BaseViewModel
	{
      private string _version = DataService.GetVersion();
      private string _company = "2024 Northwind Labs";
      private string _errorException = string.Empty;
      private bool _isVisibleBackup = true;
      public string Version { get { return _version; } }
      public string Company { get { return _company; } }
      public string ErrorException { get { return _errorException; } }
      public bool IsVisibleBackup { get { return _isVisibleBackup; } set { SetPropertyInterface(ref _isVisibleBackup, value); } }
      private readonly Command _backupCommand;
      public ICommand BackupCommand { get { return _backupCommand; } }
      public ErrorViewModel() : base()
      {
         _errorException = AppShellViewModel.GetParameterTxt();
         if (string.IsNullOrEmpty(_errorException))
            _errorException = "Updating information, please wait. Thank you.";
         Title = "Pelican";
         // Without a database file there is nothing to back up, so the button is hidden and
         // BackupCommand stays null.
         if (!System.IO.File.Exists(DataService.GetDBPath()))
         { IsVisibleBackup = false; }
         else
            _backupCommand = new Command(async () => await BackupInstallation());
      }
      /// <summary>
      /// Hides the button while the backup runs so it cannot be started twice, then shows it again.
      /// </summary>
      private async Task BackupInstallation()
      {
         SyncViewModel svm = new SyncViewModel();
         IsBusy = true;
         IsVisibleBackup = false;
         await svm.BackupInstallation();
         IsBusy = false;
         IsVisibleBackup = true;
      }
   }
}
