/*
 * Supplies the Shell flyout's menu header and steps into every Shell navigation before it
 * completes. On a push away from the main page, it stops that page's view model updates. On a pop,
 * it can block leaving an edit page when that page's view model refuses to exit, and then asks the
 * user about it. Otherwise it detaches the popped page's event handlers and then those of the
 * current view model that AppShellRoutes returns. The checks run in a fixed order: the page type
 * first, then the view model.
 */
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    public partial class AppShell : Xamarin.Forms.Shell
    {
        
        #region Methods

        /// <summary>
        /// Builds the header as a template, so the Shell creates its own Label each time it needs
        /// one rather than sharing a single instance.
        /// </summary>
        private DataTemplate CreateMenuHeaderTemplate()
        {
            // The factory runs once for each header the template produces, so every property set
            // here applies to each new Label.
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HeightRequest = 80,
                    Margin = new Thickness(16, 16, 16, 16),
                    Text = "Menu",
                    FontSize = 32
                };
                // Binding the text color as a dynamic resource lets the header follow changes to
                // the "InverseTextColor" resource without being rebuilt.
                label.SetDynamicResource(Label.TextColorProperty, "InverseTextColor");
                // These Grid attached properties only take effect if the header is placed inside a
                // Grid. There they put it in row 0 and column 1.
                Grid.SetRow(label, 0);
                Grid.SetColumn(label, 1);
                return label;
            });
        }

        /// <summary>
        /// Because the method is async void, Shell gets control back at the first await. For that
        /// reason every args.Cancel() call below runs before any await, or the cancellation would
        /// come too late to stop the pop.
        /// </summary>
        protected async override void OnNavigating(ShellNavigatingEventArgs args)
        {
            base.OnNavigating(args);


            // A push only stops updates when the page being left has the runtime type name
            // "MainPage". A page of any other type name, including a subclass, falls through.
            if (args.Source == ShellNavigationSource.Push && Shell.Current.CurrentPage != null)
            if (Shell.Current.CurrentPage.GetType().Name == "MainPage")
            {
                // Both _vm and its MainVM can be null here, so each one is checked before
                // StopUpdate is called.
                if (_vm != null)
                if (_vm.MainVM != null)
                    _vm.MainVM.StopUpdate();
            }

            // Pop and PopToRoot are handled alike, and the page inspected is the one still
            // showing, which is the page about to be removed.
            if (args.Source == ShellNavigationSource.Pop || args.Source == ShellNavigationSource.PopToRoot)
            {
                if (Shell.Current.CurrentPage != null)
                {
                    // Matching on GetType().Name against nameof means only the exact runtime type
                    // name selects a case. A popped page with no matching case skips straight to
                    // the view model step below.
                    switch (Shell.Current.CurrentPage.GetType().Name)
                    {
                        case nameof(GroupEditionPage):
                            // The cast assumes the page's BindingContext is this view model type.
                            // If CanExit returns false, the pop is cancelled and the page stays
                            // open while CanExitQuestion is awaited.
                            if (!((GroupEditionViewModel)Shell.Current.CurrentPage.BindingContext).CanExit())
                            {
                                args.Cancel();
                                await ((GroupEditionViewModel)Shell.Current.CurrentPage.BindingContext).CanExitQuestion();
                            }
                            break;
                        case nameof(MeetingEditionPage):
                            if (!((MeetingEditionViewModel)Shell.Current.CurrentPage.BindingContext).CanExit())
                            {
                                args.Cancel();
                                await ((MeetingEditionViewModel)Shell.Current.CurrentPage.BindingContext).CanExitQuestion();
                            }
                            break;
                        case nameof(GroupMembersPage):
                            if (!((GroupMembersViewModel)Shell.Current.CurrentPage.BindingContext).CanExit())
                            {
                                args.Cancel();
                                await ((GroupMembersViewModel)Shell.Current.CurrentPage.BindingContext).CanExitQuestion();
                            }
                            break;
                        // Unlike the three edit pages above, this page also detaches its own
                        // handlers, but only when exit is allowed. A page kept open by a cancelled
                        // pop keeps its handlers.
                        case nameof(TaskEditionPage):
                            if (!((TaskEditionViewModel)Shell.Current.CurrentPage.BindingContext).CanExit())
                            {
                                args.Cancel();
                                await ((TaskEditionViewModel)Shell.Current.CurrentPage.BindingContext).CanExitQuestion();
                            }
                            else
                            if (Shell.Current.CurrentPage is TaskEditionPage)
                                ((TaskEditionPage)Shell.Current.CurrentPage).UnsubscribedEvents();
                            break;
                        // FolderEditionPubPage is checked against FolderEditionViewModel, so its
                        // BindingContext must be that type. Its own handlers are detached only
                        // once exit is allowed, the same as for the task edit page.
                        case nameof(FolderEditionPubPage):
                            if (!((FolderEditionViewModel)Shell.Current.CurrentPage.BindingContext).CanExit())
                            {
                                args.Cancel();
                                await ((FolderEditionViewModel)Shell.Current.CurrentPage.BindingContext).CanExitQuestion();
                            }
                            else
                            if (Shell.Current.CurrentPage is FolderEditionPubPage)
                                ((FolderEditionPubPage)Shell.Current.CurrentPage).UnsubcribedEvents();
                            break;
                        // The list pages from here on have no exit check. Popping one of them
                        // always detaches its page handlers before the view model step runs.
                        case nameof(AlarmsPage):
                            if (Shell.Current.CurrentPage is AlarmsPage)
                                ((AlarmsPage)Shell.Current.CurrentPage).UnsubcribedEvents();
                            break;
                        case nameof(FolderCommentsPage):
                            if (Shell.Current.CurrentPage is FolderCommentsPage)
                                ((FolderCommentsPage)Shell.Current.CurrentPage).UnsubcribedEvents();
                            break;
                        case nameof(FolderPubPage):
                            if (Shell.Current.CurrentPage is FolderPubPage)
                                ((FolderPubPage)Shell.Current.CurrentPage).UnsubcribedEvents();
                            break;
                        case nameof(GroupDialog2Page):
                            if (Shell.Current.CurrentPage is GroupDialog2Page)
                                ((GroupDialog2Page)Shell.Current.CurrentPage).UnsubcribedEvents();
                            break;
                        case nameof(GroupPage):
                            if (Shell.Current.CurrentPage is GroupPage)
                                ((GroupPage)Shell.Current.CurrentPage).UnsubcribedEvents();
                            break;
                        case nameof(MainPage):
                            if (Shell.Current.CurrentPage is MainPage)
                                ((MainPage)Shell.Current.CurrentPage).UnsubcribedEvents();
                            break;
                        case nameof(MeetingPage):
                            if (Shell.Current.CurrentPage is MeetingPage)
                                ((MeetingPage)Shell.Current.CurrentPage).UnsubcribedEvents();
                            break;
                        case nameof(ProfilePage):
                            if (Shell.Current.CurrentPage is ProfilePage)
                                ((ProfilePage)Shell.Current.CurrentPage).UnsubcribedEvents();
                            break;
                        case nameof(RepetitionPage):
                            if (Shell.Current.CurrentPage is RepetitionPage)
                                ((RepetitionPage)Shell.Current.CurrentPage).UnsubcribedEvents();
                            break;
                        case nameof(TaskPage):
                            if (Shell.Current.CurrentPage is TaskPage)
                                ((TaskPage)Shell.Current.CurrentPage).UnsubcribedEvents();
                            break;
                        case nameof(TopicDashboardPage):
                            if (Shell.Current.CurrentPage is TopicDashboardPage)
                                ((TopicDashboardPage)Shell.Current.CurrentPage).UnsubcribedEvents();
                            break;
                        case nameof(UserPage):
                            if (Shell.Current.CurrentPage is UserPage)
                                ((UserPage)Shell.Current.CurrentPage).UnsubcribedEvents();
                            break;
                        case nameof(SubscriptionPage):
                            if (Shell.Current.CurrentPage is SubscriptionPage)
                                ((SubscriptionPage)Shell.Current.CurrentPage).UnsubcribedEvents();
                            break;
                        case nameof(SubscriptionMeetingPage):
                            if (Shell.Current.CurrentPage is SubscriptionMeetingPage)
                                ((SubscriptionMeetingPage)Shell.Current.CurrentPage).UnsubcribedEvents();
                            break;
                    }


                    // This runs for every popped page, including ones with no case above, but not
                    // after a cancelled edit pop, so a page that stays open keeps its view model
                    // subscribed.
                    var viewModel = AppShellRoutes.GetPageNowBindingContext();
                    // The args.Cancelled check reads the state left by the switch. Any case that
                    // called args.Cancel() has already set it by the time this line runs.
                    if(viewModel != null && !args.Cancelled)
                    {
                        viewModel.UnsubcribedEvents();
                    }
                }
            }
        }

        #endregion Methods
    }
}
