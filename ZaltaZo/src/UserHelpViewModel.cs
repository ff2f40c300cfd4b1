/*
 * Builds a fixed list of five help tips, each with a key, a title, a description and an icon
 * glyph, and offers a command that closes the page. The constructor sets the page title, creates
 * the close command, and then fills Helps in key order from 1 to 5. Each tip's text comes from a
 * private method that reads AppResources.CultureTxt at the moment it is called. Because the text
 * is fixed when the view model is built, a later culture change does not alter the tips already in
 * Helps.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using ZaltaZo.Resx;
using Xamarin.Forms;

namespace ZaltaZo
{
    /// <summary>
    /// Help tips built in code, five entries in the current culture.
    /// </summary>
    public class UserHelpViewModel : BaseViewModel
    {
        /// <summary>
        /// Starts empty and is filled only by the constructor, so a bound list shows the tips in
        /// the order they are added, keys 1 to 5.
        /// </summary>
        public ObservableCollection<HelpPelican> Helps { get; set; } = new ObservableCollection<HelpPelican>();
        public ICommand CloseCommand
        {
            // Returns the command built in the constructor; the backing field is readonly, so the
            // command is never replaced.
            get { return _closeCommand; }
        }
        public UserHelpViewModel()
        {            
            Title = AppResources.AboutTips;
            // The lambda is async, so the command returns to its caller while the navigation is
            // still running.
            _closeCommand = new Command(async () => 
            {
                // ".." is the Shell relative route for going back one page, so closing pops this
                // page instead of opening a named route.
                await Shell.Current.GoToAsync("..");
            });

            // The Image values are icon glyphs for an icon font; tips 1 and 2 share the same
            // title.
            var help = new HelpPelican() { Key = "1", Title = Title1(), Description = Description1(), Image = "\uf493" };
            Helps.Add(help);
            help = new HelpPelican() { Key = "2", Title = Title1(), Description = Description2(), Image = "\uf493" };
            Helps.Add(help);
            help = new HelpPelican() { Key = "3", Title = Title2(), Description = Description3(), Image = "\uf493" };
            Helps.Add(help);
            // Tips 4 and 5 take their shared title from AppResources.Profiles instead of a culture
            // switch, and use a different glyph from tips 1 to 3.
            help = new HelpPelican() { Key = "4", Title = AppResources.Profiles, Description = Description4(), Image = "\uf009" };
            Helps.Add(help);
            help = new HelpPelican() { Key = "5", Title = AppResources.Profiles, Description = Description5(), Image = "\uf009" };
            Helps.Add(help);            
        }
        /// <summary>
        /// Spanish and French texts are chosen by CultureTxt; any other culture gets English.
        /// </summary>
        private string Title1()
        {
            switch (AppResources.CultureTxt)
            {
                // The match is exact and case-sensitive, so a value such as "es-ES" or "ES" falls
                // through to the English default.
                case "es":
                    return "Configuración en el dispositivo";
                case "fr":
                    return "Configuration sur l'appareil";
                default:
                    return "Setting up on the device";
            }
        }
        /// <summary>
        /// Used only for tip 3, and it follows the same three-way culture rule as Title1.
        /// </summary>
        private string Title2()
        {
            switch (AppResources.CultureTxt)
            {
                case "es":
                    return "Configuración en Pelican";
                case "fr":
                    return "Configuration dans Pelican";
                default:
                    return "Settings in Pelican";
            }
        }
        /// <summary>
        /// Text for tip 1; tip 2 gets the same title but its description comes from Description2.
        /// </summary>
        private string Description1()
        {
            switch (AppResources.CultureTxt)
            {
                case "es":
                    return "Poner el ícono de Pelican en la pantalla principal.";
                case "fr":
                    return "Placez l'icône du Pelican sur l'écran principal.";
                default:
                    return "Put the Pelican icon on the main screen.";
            }
        }
        private string Description2()
        {
            switch (AppResources.CultureTxt)
            {
                case "es":
                    return "Autorizar la llegada de notificaciones.";
                case "fr":
                    return "Autoriser l'arrivée des notifications.";
                default:
                    return "Authorise the arrival of notifications.";
            }
        }
        /// <summary>
        /// Pairs with Title2 for tip 3; it is the only tip whose title and description both come
        /// from switches on the culture.
        /// </summary>
        private string Description3()
        {
            switch (AppResources.CultureTxt)
            {
                case "es":
                    return "Habilite la opción de sincronizar la agenda de Pelican con el calendario del dispositivo.";
                case "fr":
                    return "Activez l'option de synchronisation du calendrier de Pelican avec celui de l'appareil.";
                default:
                    return "Enable the option to synchronise Pelican's calendar with the device's calendar.";
            }
        }
        /// <summary>
        /// Lines are joined with Environment.NewLine so the text breaks in the label on each
        /// platform.
        /// </summary>
        private string Description4()
        {
            switch (AppResources.CultureTxt)
            {
                case "es":
                    return "¿Que es un perfil?" + 
                        Environment.NewLine + 
                        "Un perfil es la forma en que usted se presenta en los distintos grupos." + 
                        Environment.NewLine + 
                        "Ahí se coloca su foto, nombre, la información que quiera compartir.";
                case "fr":
                    return "Qu'est-ce qu'un profil ?" +
                        Environment.NewLine +
                        "Un profil est la façon dont vous vous présentez aux différents groupes." +
                        Environment.NewLine +
                        "Vous y mettez votre photo, votre nom, les informations que vous souhaitez partager.";
                default:
                    return "What is a profile?" +
                        Environment.NewLine +
                        "A profile is the way you present yourself to different groups." +
                        Environment.NewLine +
                        "You put your photo, name, the information you want to share there.";
            }
        }
        /// <summary>
        /// Built like Description4, from three lines joined by Environment.NewLine, so the label
        /// shows three lines in every culture.
        /// </summary>
        private string Description5()
        {
            // CultureTxt is read again here, so each of the five tips reflects the culture at
            // construction and no value is cached between methods.
            switch (AppResources.CultureTxt)
            {
                case "es":
                    return "Pelican le permite personalizar y crear perfiles para presentarse a diferentes grupos de maneras distintas." +
                        Environment.NewLine +
                        "Busque la opción 'Mi Usuario'->'My Profiles'." +
                        Environment.NewLine +
                        "Luego coloque el perfil que corresponda a cada grupo.";
                case "fr":
                    return "Pelican vous permet de personnaliser et de créer des profils afin de vous présenter à différents groupes de différentes manières." +
                        Environment.NewLine +
                        "Recherchez l'option 'Mon utilisateur'->'Mes profils'." +
                        Environment.NewLine +
                        "Ensuite, placez le profil correspondant à chaque groupe.";
                default:
                    return "Pelican allows you to customise and create profiles to present yourself to different groups in different ways." +
                        Environment.NewLine +
                        "Look for the 'My User'->'My Profiles' option." +
                        Environment.NewLine +
                        "Then place the profile that corresponds to each group.";
            }
        }

        /// <summary>
        /// Assigned once in the constructor, before any tip is added, and exposed through
        /// CloseCommand.
        /// </summary>
        private readonly Command _closeCommand;
    }
}
