/*
 * Builds GroupDialog2Page's layout in code: a shell title view with avatar and title, a
 * four-column tab strip, and four content panes stacked in the same grid cell. Each pane's
 * visibility binds through root's BindingContext to a flag on its sub-view-model. The same flag
 * paths colour each tab label and underline through the two converters. InitializeComponent
 * registers those converters before calling AddTab, which looks them up by key.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
	public partial class GroupDialog2Page : ContentPage
	{
		public class TabType
		{
			public static readonly int Messages = 0;
			public static readonly int Members = 1;
			public static readonly int Folders = 2;
			public static readonly int Profile = 3;
		}

		/// <summary>
		/// root is the page itself, so bindings with source root read the page's BindingContext
		/// even after a child pane's BindingContext is replaced with its own sub-view-model.
		/// </summary>
		private GroupDialog2Page root;
		private MessagesTemplate messages;
		private Grid gridGroup;
		private ProfileDataTemplate profileinfo;
		private ViewFieldListControl themeMember;
		private MembersTemplate members;
		private FoldersTemplate folders;

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}

		private void InitializeComponent()
		{
			this.root = this;

			this.Resources = new ResourceDictionary();
			this.Resources.Add("ButtonTabSelectedConverter", new ButtonTabSelectedConverter());
			this.Resources.Add("BoxViewTabSelectedConverter", new BoxViewTabSelectedConverter());

			this.SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
			this.SetDynamicResource(Shell.BackgroundColorProperty, "ColorGroupDialog2");

			// заголовок страницы
			var titleView = new StackLayout { Orientation = StackOrientation.Horizontal };
			var contactTap = new TapGestureRecognizer();
			contactTap.SetBinding(TapGestureRecognizer.CommandProperty, "ContactCommand");
			titleView.GestureRecognizers.Add(contactTap);

			var avatar = new AvatarControl();
			avatar.SetBinding(Image.SourceProperty, "Group.PhotoGroupLocal");
			avatar.SetValue(AvatarControl.DiameterProperty, 40d);
			avatar.HorizontalOptions = LayoutOptions.Start;
			titleView.Children.Add(avatar);

			var titleLabel = new Label
			{
				FontSize = 20,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Start,
				FontAttributes = FontAttributes.Bold
			};
			titleLabel.SetBinding(Label.TextProperty, "Title");
			titleLabel.SetDynamicResource(Label.TextColorProperty, "NavigationBarTextColor");
			titleView.Children.Add(titleLabel);
			Shell.SetTitleView(this, titleView);

			// основная сетка с вкладками
			var mainGrid = new Grid
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				RowSpacing = 0,
				ColumnSpacing = 0
			};
			mainGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "BasePageColor");
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = this.GetStaticResource<GridLength>("TabPageHeight") });
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = this.GetStaticResource<GridLength>("TabPageLine") });
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			for (int column = 0; column < 4; column++)
			{
				mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			}

			var tabBackground = new BoxView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			tabBackground.SetDynamicResource(VisualElement.BackgroundColorProperty, "BaseCardColor");
			mainGrid.Children.Add(tabBackground, 0, 4, 0, 2);

			this.AddTab(mainGrid, 0, "TitleMessages", "Messages.IsVisibleViewModel");
			this.AddTab(mainGrid, 1, "ContactAPerson", "Profile.IsVisible1");
			this.AddTab(mainGrid, 2, "TitleMembers", "Members.IsVisibleViewModel");
			this.AddTab(mainGrid, 3, "TitleBillboard", "Folders.IsVisibleViewModel");

			// сообщения
			this.messages = new MessagesTemplate();
			this.messages.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.Messages.IsVisibleViewModel", source: this.root));
			mainGrid.Children.Add(this.messages, 0, 4, 2, 3);

			// профиль контактного лица
			var profileScroll = new ScrollView
			{
				BackgroundColor = this.GetStaticResource<Color>("BasePageColor"),
				VerticalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(0)
			};
			profileScroll.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.Profile.IsVisible1", source: this.root));

			this.gridGroup = new Grid
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				RowSpacing = 0
			};
			this.gridGroup.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			this.gridGroup.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			this.gridGroup.RowDefinitions.Add(new RowDefinition { Height = new GridLength(16) });
			this.gridGroup.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			this.profileinfo = new ProfileDataTemplate
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start
			};
			this.gridGroup.Children.Add(this.profileinfo, 0, 0);

			this.themeMember = new ViewFieldListControl();
			this.themeMember.SetValue(ViewFieldListControl.TitleFieldProperty, this.Translated("TitleTopics"));
			this.themeMember.SetDynamicResource(ViewFieldListControl.ColorFocusedProperty, "ColorGroup");
			this.themeMember.SetValue(ViewFieldListControl.IsReadOnlyProperty, false);
			this.themeMember.SetBinding(ViewFieldListControl.TappedCommandProperty, new Binding("BindingContext.GroupInfo.Params.TappedTopicPersonalCommand", source: this.root));
			this.themeMember.SetBinding(ViewFieldListControl.TextFieldProperty, new Binding("BindingContext.GroupInfo.Params.IGroupGeneral.TopicPersonalText", source: this.root));
			this.gridGroup.Children.Add(this.themeMember, 0, 1);

			var bottomSpacer = new BoxView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			bottomSpacer.SetDynamicResource(VisualElement.BackgroundColorProperty, "BasePageColor");
			this.gridGroup.Children.Add(bottomSpacer, 0, 2);

			profileScroll.Content = this.gridGroup;
			mainGrid.Children.Add(profileScroll, 0, 4, 2, 3);

			// участники
			this.members = new MembersTemplate();
			this.members.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.Members.IsVisibleViewModel", source: this.root));
			mainGrid.Children.Add(this.members, 0, 4, 2, 3);

			// доска объявлений
			this.folders = new FoldersTemplate();
			this.folders.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.Folders.IsVisibleViewModel", source: this.root));
			mainGrid.Children.Add(this.folders, 0, 4, 2, 3);

			this.Content = mainGrid;
		}

		private void AddTab(Grid grid, int column, string titleKey, string selectedPath)
		{
			var label = new Label();
			label.SetDynamicResource(VisualElement.StyleProperty, "LabelTabPageTopStyle");
			label.Text = this.Translated(titleKey);
			// The converters must already be in Resources before AddTab runs. The binding has no
			// source, so it resolves against the page's BindingContext.
			label.SetBinding(Label.TextColorProperty, new Binding(selectedPath, converter: (IValueConverter)this.Resources["ButtonTabSelectedConverter"]));

			// The tab's column index goes to TabSelectedCommand as a string, so the second tab
			// sends "1".
			var tap = new TapGestureRecognizer { CommandParameter = column.ToString() };
			tap.SetBinding(TapGestureRecognizer.CommandProperty, "TabSelectedCommand");
			label.GestureRecognizers.Add(tap);
			// Labels go in row 0, sized by TabPageHeight, and each underline goes below in row 1,
			// sized by TabPageLine.
			grid.Children.Add(label, column, 0);

			var line = new BoxView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			line.SetBinding(VisualElement.BackgroundColorProperty, new Binding(selectedPath, converter: (IValueConverter)this.Resources["BoxViewTabSelectedConverter"]));
			grid.Children.Add(line, column, 1);
		}

		/// <summary>
		/// Looks in the page's own dictionary first, then in the application's. That dictionary is
		/// replaced in InitializeComponent and holds only the two converters, so the grid sizes and
		/// colours come from the application. A missing key there throws.
		/// </summary>
		private T GetStaticResource<T>(string key)
		{
			if (this.Resources != null && this.Resources.TryGetValue(key, out object value))
				return (T)value;

			return (T)Application.Current.Resources[key];
		}

		private string Translated(string key)
		{
			// Translate is called with no service provider.
			return ((IMarkupExtension<string>)new Translate { Key = key }).ProvideValue(null);
		}

	}
}
