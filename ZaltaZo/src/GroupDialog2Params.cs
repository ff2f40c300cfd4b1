/*
 * Holds the state shared by the GroupDialog2 pages. Setting Group also stores it as the base
 * class's general group, and Init adds a command that opens the assigned profile's page.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class GroupDialog2Params : ParamsGeneral
    {
        GroupDialog2 _group;
        public GroupDialog2 Group
        {
            get => _group;
            set
            {
                _group = value;
                IGroupGeneral = _group; // Lo asignamos como guardado en la clase base  Params
            }
        }
        protected Command _openProfileAssignedPageCommand;
        public ICommand OpenProfileAssignedPageCommand => _openProfileAssignedPageCommand;

        public override void Init(IDataService ds, IDataREST dataRest, string idTypeGroup, string subType, string keyMembers, OperationType type)
        {
            // The command exists only after Init runs; before that OpenProfileAssignedPageCommand
            // is null.
            base.Init(ds, dataRest, idTypeGroup, subType, keyMembers, type);
            // Comandos

            _openProfileAssignedPageCommand = new Command(async () => { await OpenProfileAssignedPage(); });
        }
        public override void SubcribedEvents()
        {
            base.SubcribedEvents();
        }
        public override void UnsubcribedEvents()
        {
            base.UnsubcribedEvents();
        }

        private async Task OpenProfileAssignedPage()
        {
            // The assigned profile's key is placed in the shell before navigating, in the same
            // order GroupDialog2ViewModel uses before showing ProfilePage.
            AppShellViewModel.SetKeyObject(UserProfileAssignedSelected.Key);
            await Shell.Current.GoToAsync("ProfilePage");
        }
    }
}
