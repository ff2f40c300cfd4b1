using ZaltaZo.Resx;
using System;
using Xamarin.Forms;

using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserPage : ContentPage
    {
        //************************************************************************
        #region VARIABLES

            // класс ViewModel
            UserGeneralViewModel _vm;

            // кнопка добавления нового Профиля 
            ToolbarItem _toolbarItem;

            // признак того, что обработчики событий уже подключены
            bool _isInitEvents = false;


        #endregion
        //************************************************************************
        #region CREATED

        public UserPage()
        {
            // If any step throws, _vm or _toolbarItem may stay null; later handlers check for null
            // before using them.
            try
            {
                // инициализация компонентов
                InitializeComponent();

                // создание класса ViewModel
                _vm = new UserGeneralViewModel();

                // устанавливает BindingContext ContentPage
                BindingContext = _vm;

                // устанавливает BindingContext для User
                user.BindingContext = _vm.User;

                // устанавливает BindingContext для Profiles
                profiles.BindingContext = _vm.Profiles;


                // инициализируем кнопку добавления нового профиля в ToolbarItem, сверху справа
                this._toolbarItem = new ToolbarItem()
                {
                    Order = ToolbarItemOrder.Primary,
                    IconImageSource = new FontImageSource()
                    {
                        FontFamily = "MaterialCommunityIcons",
                        Glyph = "\uF415",
                        // размер значка
                        Size = 26
                    },
                    Command = _vm.Profiles.NewProfileCommand
                };

                // устанавливаем текущий ToolbarItem 
                _vm_TabChangedEvent(null, null);
            }
            catch (Exception)
            {
                // Construction errors are shown as a dialog instead of propagating, so the page
                // may still open partly initialised.
                DialogService.MessageSimple(AppResources.ErrorTitle, String.Format(AppResources.ErrorMessage, "70"));
            }
        }

        #endregion
        //************************************************************************
        #region LOAD AND UNLOAD

        /// <summary>
        /// подключение обработчиков событий ViewModel при появлении страницы
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // OnAppearing can run many times per page lifetime; the flag keeps TabChangedEvent
            // from being subscribed more than once, which would run the toolbar handler repeatedly
            // per tab change. It is not reset in UnsubcribedEvents, so after unsubscribing, a
            // later OnAppearing will not reattach the handler.
            if ((!_isInitEvents) && (_vm != null))
            {
                // устанавливаем обработчик события TabChangedEvent
                _vm.TabChangedEvent += _vm_TabChangedEvent;

                // указываем, что обработчики уже подключены
                _isInitEvents = true;
            }
        }

        /// <summary>
        /// смена таба - устанавливает верхнее меню для текущего таба
        /// </summary>
        private void _vm_TabChangedEvent(object sender, EventArgs e)
        {
            // кнопка добавления профиля уже создана
            if (this._toolbarItem != null)
            {
                // Position 1 is the profiles tab, matching CommandParameter="1" in the XAML; only
                // there does the add-profile button appear. Every other value, including 0, leaves
                // the toolbar empty.
                switch (_vm.PositionNow)
                {
                    case 0: // таб профиля
                        // Clearing on each tab change, rather than removing one item, keeps at
                        // most one toolbar button present.
                        this.ToolbarItems.Clear();
                        break;

                    case 1: // таб профилей
                        // очищаем предыдущее верхнее меню
                        this.ToolbarItems.Clear();
                        // устанавливаем верхнее меню
                        this.ToolbarItems.Add(_toolbarItem);
                        // Clear runs before Add, so repeated events on tab 1 still leave a single
                        // button rather than duplicates.
                        break;

                    default:
                        this.ToolbarItems.Clear();
                        break;
                }
            }
        }

        /// <summary>
        /// отключение обработчиков событий ViewModel
        /// </summary>
        public void UnsubcribedEvents()
        {
            // Only detaches when OnAppearing attached it; removing an unattached handler would be
            // harmless, but _vm is null if the constructor failed.
            if ((_isInitEvents) && (_vm != null))
            {
                // убираем обработчик события TabChangedEvent
                _vm.TabChangedEvent -= _vm_TabChangedEvent;
            }
        }



        #endregion
        //************************************************************************


    }

}
