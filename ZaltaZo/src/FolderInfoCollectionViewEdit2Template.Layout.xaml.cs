/*
 * Builds the view in code unless runtime XAML loading can supply it. Converters and a type-based
 * template selector go into resources, then a 2-high separator sits above a two-column list bound
 * to ItemsList.
 */
namespace ZaltaZo {
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using Xamarin.Forms.Xaml;
    
    
    public partial class FolderInfoCollectionViewEdit2Template : global::Xamarin.Forms.ContentView {
        
        private ContentView root;
        private Grid gridMain;
        private CollectionView listItems;
        
        /// <summary>
        /// Runtime XAML loading, when available, replaces this hand-built tree; the code below runs
        /// only otherwise.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            if (global::Xamarin.Forms.Internals.ResourceLoader.IsEnabled) {
                if (global::Xamarin.Forms.Internals.ResourceLoader.CanProvideContentFor(new global::Xamarin.Forms.Internals.ResourceLoader.ResourceLoadingQuery() {
                    AssemblyName = global::System.Reflection.IntrospectionExtensions.GetTypeInfo(typeof(global::ZaltaZo.FolderInfoCollectionViewEdit2Template)).Assembly.GetName(), 
                    ResourcePath = "Views/Templates/Folder/FolderInfoCollectionViewEdit2Template.xaml", 
                    Instance = this
                })) {
                    this.__InitComponentRuntime();
                    return;
                }
            }
            if ((global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider != null)) {
                if ((global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider(this.GetType()) != null)) {
                    this.__InitComponentRuntime();
                    return;
                }
            }

            var dragColorConverter = new DragColorConverter();
            var invertedBoolConverter = new InvertedBoolConverter();
            var imageTemplate = new DataTemplate();
            var textTemplate = CreateTextItemTemplate();
            var audioTemplate = new DataTemplate();
            var mapTemplate = CreateMapItemTemplate();
            var selector = new TypeFolderItemTemplateSelector();
            var resources = new ResourceDictionary();
            var separator = new BoxView();
            var emptyView = new FolderEmptyTemplate();
            var itemsView = new CollectionView();
            var mainGrid = new Grid();

            INameScope nameScope = NameScope.GetNameScope(this);
            if (nameScope == null) {
                nameScope = new NameScope();
            }
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("root", this);
            if (this.StyleId == null) {
                this.StyleId = "root";
            }
            nameScope.RegisterName("gridMain", mainGrid);
            if (mainGrid.StyleId == null) {
                mainGrid.StyleId = "gridMain";
            }
            nameScope.RegisterName("listItems", itemsView);
            if (itemsView.StyleId == null) {
                itemsView.StyleId = "listItems";
            }
            this.root = this;
            this.gridMain = mainGrid;
            this.listItems = itemsView;

            this.Resources = resources;
            resources.Add("DragColorConverter", dragColorConverter);
            resources.Add("InvertedBoolConverter", invertedBoolConverter);

            ((IDataTemplate)imageTemplate).LoadTemplate = CreateImageItemView;
            selector.FolderItemImageTemplate = imageTemplate;

            selector.FolderItemTextTemplate = textTemplate;

            ((IDataTemplate)audioTemplate).LoadTemplate = CreateAudioItemView;
            selector.FolderItemAudioTemplate = audioTemplate;

            selector.FolderItemMapTemplate = mapTemplate;

            resources.Add("Selector1", selector);

            mainGrid.ColumnSpacing = 0d;
            mainGrid.RowSpacing = 0d;
            mainGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
            mainGrid.VerticalOptions = LayoutOptions.FillAndExpand;
            mainGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "BasePageColor");
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            Grid.SetRow(separator, 0);
            Grid.SetColumn(separator, 0);
            separator.HeightRequest = 2d;
            separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "BaseCardColor");
            mainGrid.Children.Add(separator);

            Grid.SetColumn(itemsView, 0);
            Grid.SetRow(itemsView, 1);
            itemsView.HorizontalOptions = LayoutOptions.FillAndExpand;
            itemsView.VerticalOptions = LayoutOptions.FillAndExpand;
            itemsView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("ItemsList"));
            itemsView.ItemsLayout = new GridItemsLayout(2, ItemsLayoutOrientation.Vertical);
            itemsView.SetDynamicResource(VisualElement.BackgroundColorProperty, "BasePageColor");
            itemsView.ItemTemplate = (DataTemplate)resources["Selector1"];
            itemsView.SelectionMode = SelectionMode.Single;
            itemsView.SetBinding(SelectableItemsView.SelectionChangedCommandProperty, new Binding("ItemSelectedCommand", BindingMode.TwoWay));
            itemsView.SetBinding(SelectableItemsView.SelectedItemProperty, new Binding("SelectedItem", BindingMode.TwoWay));
            itemsView.ItemSizingStrategy = ItemSizingStrategy.MeasureFirstItem;
            itemsView.EmptyView = emptyView;
            mainGrid.Children.Add(itemsView);

            this.Content = mainGrid;
        }
    }
}
