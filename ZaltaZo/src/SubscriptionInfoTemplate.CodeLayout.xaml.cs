/*
 * Builds in code a scrolling form for one group's subscription details, where every control binds
 * to paths on the inherited BindingContext rather than holding its own state. The constructor
 * creates the avatar control and both list templates first, then CreateLayout places them
 * alongside the fields it builds. Flags such as IsReadOnly and IsReadOnlyNeedAcceptance lock
 * editing, and Group.Accepted shows the option rows and lists. The helpers each return a fresh
 * control or trigger for every call.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using FFImageLoading.Forms;
using System.Collections.Concurrent;

namespace ZaltaZo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscriptionInfoTemplate : ContentView
    {
        public SubscriptionInfoTemplate()
        {
            root = this;
            imageCircle = new AvatarGroupControl();
            // CreateLayout adds these fields as children, so they must be assigned before it runs.
            buttonEvent = new TypeGroupListTemplate();
            buttonPublish = new TypeGroupListTemplate();
            Content = CreateLayout();
        }

        private View CreateLayout()
        {
            var groupImage = new Image();
            groupImage.SetBinding(Image.SourceProperty, "ImageGroup");
            // While IsReadOnly is true, taps pass through the image instead of reaching it.
            groupImage.SetBinding(InputTransparentProperty, "IsReadOnly");

            var descriptionEditor = new Editor();
            descriptionEditor.SetBinding(Editor.IsReadOnlyProperty, "IsReadOnly");
            descriptionEditor.SetBinding(Editor.TextProperty, "Group.Description");

            var publicSwitch = new Switch();
            publicSwitch.SetBinding(Switch.IsToggledProperty, "Group.IsPublic");
            publicSwitch.SetBinding(InputTransparentProperty, "IsReadOnly");

            var acceptanceSwitch = new Switch();
            acceptanceSwitch.SetBinding(Switch.IsToggledProperty, "Group.NeedAcceptance");
            // This switch is locked by its own flag, so it can stay editable while the rest of the
            // form is read-only.
            acceptanceSwitch.SetBinding(InputTransparentProperty, "IsReadOnlyNeedAcceptance");

            var keyCodeLabel = new Label();
            keyCodeLabel.SetBinding(Label.TextProperty, "Group.KeyGroupCode");
            // The label and its container each get their own trigger, because a trigger's target
            // type must match the element it is attached to.
            keyCodeLabel.Triggers.Add(CreateHiddenWhenPublicTrigger(typeof(Label)));

            var keyCodeLayout = new StackLayout { Children = { keyCodeLabel } };
            keyCodeLayout.Triggers.Add(CreateHiddenWhenPublicTrigger(typeof(StackLayout)));

            var listsLayout = new StackLayout { Children = { buttonEvent, buttonPublish } };
            listsLayout.SetBinding(IsVisibleProperty, "Group.Accepted");

            return new ScrollView
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        imageCircle,
                        CreateEntry("Group.Name"),
                        descriptionEditor,
                        groupImage,
                        CreateEntry("Group.Institution"),
                        CreateEntry("Group.Theme1"),
                        CreateEntry("Group.Theme2"),
                        CreateEntry("Group.Theme3"),
                        CreateEntry("Group.Theme4"),
                        publicSwitch,
                        acceptanceSwitch,
                        keyCodeLayout,
                        CreateOptionRow("Group.SendMessages", "ChangeMessagesCommand"),
                        CreateOptionRow("Group.SendFolders", "ChangeFoldersCommand"),
                        CreateOptionRow("Group.SendMeetings", "ChangeMeetingsCommand"),
                        listsLayout
                    }
                }
            };
        }

        private static Entry CreateEntry(string textPath)
        {
            // Each entry follows the shared IsReadOnly flag, so the whole form locks together.
            var entry = new Entry();
            entry.SetBinding(Entry.IsReadOnlyProperty, "IsReadOnly");
            entry.SetBinding(Entry.TextProperty, textPath);
            return entry;
        }

        private static View CreateOptionRow(string valuePath, string commandPath)
        {
            // The switch ignores input, so a tap reaches the row's recognizer, which runs the
            // bound command; the switch only shows the current value.
            var optionSwitch = new Switch { InputTransparent = true };
            optionSwitch.SetBinding(Switch.IsToggledProperty, valuePath);

            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);

            var row = new StackLayout { Children = { optionSwitch } };
            // Like the lists, a row appears only once Group.Accepted is true.
            row.SetBinding(IsVisibleProperty, "Group.Accepted");
            row.GestureRecognizers.Add(tap);
            return row;
        }

        private static DataTrigger CreateHiddenWhenPublicTrigger(Type targetType)
        {
            // If Group.IsPublic is true, the setter forces IsVisible to false. When it turns
            // false, the setter is removed and IsVisible reverts to its default of true.
            var trigger = new DataTrigger(targetType)
            {
                Binding = new Binding("Group.IsPublic"),
                Value = true
            };
            trigger.Setters.Add(new Setter { Property = IsVisibleProperty, Value = false });
            return trigger;
        }
    }
}
