/*
 * Builds a message view whose chat input control is chosen at construction from the runtime
 * platform and the DesignCurve setting, then placed in row 1 of gridMessages. On iOS the chosen
 * editor is also handed lstMessages through its CV property; on platforms other than iOS and
 * Android no editor is added. GoToPosition scrolls lstMessages to a message index on a repeating
 * timer, reading messages from the GroupMessagesViewModel set as BindingContext.
 */
using global::System;
using global::System.Collections.Generic;
using global::System.ComponentModel;
using global::System.Diagnostics;
using global::System.Reflection;
using global::System.Runtime.CompilerServices;
using global::System.Threading.Tasks;
using global::System.Xml;
using global::Xamarin.Forms;
using global::Xamarin.Forms.Xaml;

namespace ZaltaZo {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class MessagesTemplate : global::Xamarin.Forms.ContentView {
        
        public MessagesTemplate() {
            this.InitializeComponent();

            // The settings are read once here, so a later change to DesignCurve does not swap the
            // editor already created.
            SettingApp setting = AppShellViewModel.DatabaseInstance.Settings;
            if (Device.RuntimePlatform == "iOS")
            { 
                if (setting.DesignCurve)
                {
                    ChatEditorControl editor = new ChatEditorControl();
                    // The binding has no Source, so Group.IsMessageEnabled resolves against the
                    // BindingContext the editor inherits from this view, showing the input only
                    // when messaging is enabled.
                    editor.SetBinding(IsVisibleProperty, new Binding
                    {
                        Path = "Group.IsMessageEnabled",
                    });
                    editor.CV = this.lstMessages;
                    // The arguments are column 0 and row 1 of gridMessages.
                    this.gridMessages.Children.Add(editor, 0, 1);
                }
                else
                {
                    ChatEditorBoxControl editor = new ChatEditorBoxControl();
                    editor.SetBinding(IsVisibleProperty, new Binding
                    {
                        Path = "Group.IsMessageEnabled",
                    });
                    editor.CV = this.lstMessages;
                    this.gridMessages.Children.Add(editor, 0, 1);
                }
            }
            else if (Device.RuntimePlatform == "Android")
            {
                if (setting.DesignCurve)
                {
                    ChatEditor2Control editor = new ChatEditor2Control();
                    editor.SetBinding(IsVisibleProperty, new Binding
                    {
                        Path = "Group.IsMessageEnabled",
                    });
                    this.gridMessages.Children.Add(editor, 0, 1);
                }
                else
                {
                    ChatEditor2BoxControl editor = new ChatEditor2BoxControl();
                    editor.SetBinding(IsVisibleProperty, new Binding
                    {
                        Path = "Group.IsMessageEnabled",
                    });
                    this.gridMessages.Children.Add(editor, 0, 1);
                }
            }

        }
        
        public void GoToPosition(int position)
        {
            try
            {
                // The timer callback captures count and increments it on each repeat, which limits
                // how many times the scroll runs.
                int count = 0;

                var vm = BindingContext as GroupMessagesViewModel;
                // Lists with fewer than two messages are not scrolled at all.
                if (vm == null || vm.Messages.Count < 2)
                {
                    return;
                }

                // The timer interval is 100 ms, doubled to 200 ms when the view model reports
                // images.
                var time = 100;
                if (vm.HasImages())
                {
                    time = 200;
                }

                // The callback keeps repeating while it returns true, so the scroll is applied
                // several times rather than once.
                Device.StartTimer(TimeSpan.FromMilliseconds(time), () =>
                {
                    try
                    {
                        // An out-of-range position, or messages missing by the time of the tick,
                        // stops the timer without scrolling.
                        if (vm != null && vm.Messages != null && position >= 0 && position < vm.Messages.Count)
                        {
                            lstMessages.ScrollTo(vm.Messages[position], null, ScrollToPosition.Start, false);
                            // With 35 messages, 35 / 10 = 3, so ticks at count 0, 1 and 2 repeat
                            // and the tick at count 3 stops, giving four scrolls in total.
                            if ((vm.Messages.Count / 10) > count)
                            {
                                count++;
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception during a tick stops the timer instead of reaching the
                        // timer's caller.
                        return false;
                    }
                });
            }
            catch (Exception)
            {
            }
        }
    }
}
