/*
 * Shows three child lists, persons, groups and channels, each bound to a matching collection of
 * the main view model's groups section. The two public methods pick one list by index and pass the
 * scroll call on to it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GroupsGeneralTemplate : ContentView
	{
		public GroupsGeneralTemplate()
		{
			InitializeComponent();
		}

		GroupsGeneralViewModel _vm;

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			// The cast throws if the binding context is null or not a MainViewModel, and the child
			// lists get their contexts only here.
			_vm = ((MainViewModel)BindingContext).Groups;

			this.persons.BindingContext = _vm.Persons;
			this.groups.BindingContext = _vm.Groups;
			this.channels.BindingContext = _vm.Channels;
		}


		/// <summary>
		/// Index 0 is persons, 1 is groups and 2 is channels. Any other value does nothing.
		/// </summary>
		public void GoToPosition(int position)
		{
			if (position == 0)
			{
				this.persons.GoToPosition();
			}
			else if (position == 1)
			{
				this.groups.GoToPosition();
			}
			else if (position == 2)
			{
				this.channels.GoToPosition();
			}
		}

		/// <summary>
		/// Uses the same index mapping as GoToPosition.
		/// </summary>
		public void GoToPositionLast(int position)
		{
			if (position == 0)
			{
				this.persons.GoToPositionLast();
			}
			else if (position == 1)
			{
				this.groups.GoToPositionLast();
			}
			else if (position == 2)
			{
				this.channels.GoToPositionLast();
			}
		}
	}
}
