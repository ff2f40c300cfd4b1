/*
 * Builds the shell app, shrinks field titles on one device model, and ties lifecycle events to the
 * shell view model: start subscribes to push token refreshes, which save and re-register the
 * token; sleep disconnects the shared service in the background; resume refreshes the main view
 * model, then reconnects.
 */
using System;
using System.Threading.Tasks;
using Plugin.FirebasePushNotification;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    public partial class App : Application
    {
        public static double ScreenWidth, ScreenHeight;
        public App()
        {
            try
            {
                InitializeComponent();
                Sharpnado.Shades.Initializer.Initialize(false, false);

                MainPage = new AppShell();

                /* ***
                 * Ajusto el fontsize a 16 de los titulos para poder visualizar mayor cantidad de datos
                 * en la vista FormularioFisico en los equipos con pantalla pequeña 
                 * *** */
                if (DeviceInfo.Name.ToLower().Replace(" ", string.Empty) == "iphone8")
                {
                    // The device name is lowercased and stripped of spaces first, so "iPhone 8"
                    // matches; the override lasts for the whole app run.
                    Current.Resources["FontSizeFieldTitle"] = 16.0;
                }
            }
            catch (Exception) { }
        }

        private void Current_OnTokenRefresh(object source, FirebasePushNotificationTokenEventArgs e)
        {
            try
            {
                // Saving first keeps the newest token stored even if registration throws, since
                // the catch swallows any error.
                Preferences.Set("FirebaseToken", e.Token);
                AppShellViewModel.RegisterToken();
            }
            catch (Exception) { }
        }

        protected override void OnStart()
        {
            CrossFirebasePushNotification.Current.OnTokenRefresh += Current_OnTokenRefresh;
        }

        protected override void OnSleep()
        {
            if (AppShellViewModel.GlobalServiceInstance != null)
            {
                // Disconnect runs on a thread-pool task and is not awaited, so OnSleep returns
                // before it finishes.
                Task.Run(AppShellViewModel.GlobalServiceInstance.Disconnect);
            }
        }

        protected override void OnResume()
        {
            MainViewModel mainViewModel = AppShellViewModel.GetMainVM();
            if (mainViewModel != null)
            {
                mainViewModel.RefreshMain(true, false);
            }

            // Connect is also not awaited, so it can overlap the refresh above or a Disconnect
            // still running from OnSleep.
            Task.Run(AppShellViewModel.Connect);
        }
    }
}
