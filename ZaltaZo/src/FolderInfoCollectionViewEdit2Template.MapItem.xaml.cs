/*
 * Builds, in code, the data template for one map item in a collection of editable cards, and looks
 * up the converters it needs from the resource dictionaries. Each item becomes a fixed-height grid
 * that accepts drops and holds a draggable container in which a drag highlight, the card and a
 * delete button sit in the same cell. Drag, drop and delete are routed through bindings whose
 * source is this view, so they reach commands on the view's BindingContext with the item passed as
 * parameter.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
    public partial class FolderInfoCollectionViewEdit2Template : ContentView
    {
        /// <summary>
        /// The returned template runs its factory once per displayed item, so every item gets its
        /// own controls, gesture recognizers and bindings.
        /// </summary>
        private DataTemplate CreateMapItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // The 200-unit height fixes every item's size; with the card's 5-unit margin, the
                // card is 190 high and its content row gets the 130 left after the 60-unit title
                // row.
                var itemGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    HeightRequest = 200,
                    RowDefinitions = { new RowDefinition { Height = GridLength.Star } },
                    ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star } }
                };

                var dropGesture = new DropGestureRecognizer { AllowDrop = true };
                // Setting source to this makes the path resolve against the view's BindingContext
                // rather than the item, which is where the drag and drop commands are read from.
                dropGesture.SetBinding(DropGestureRecognizer.DragLeaveCommandProperty, new Binding("BindingContext.ItemDragLeave", source: this));
                // The "." path binds the parameter to the item's own BindingContext, so each
                // command receives the item it fired on.
                dropGesture.SetBinding(DropGestureRecognizer.DragLeaveCommandParameterProperty, new Binding("."));
                dropGesture.SetBinding(DropGestureRecognizer.DragOverCommandProperty, new Binding("BindingContext.ItemDraggedOver", source: this));
                dropGesture.SetBinding(DropGestureRecognizer.DragOverCommandParameterProperty, new Binding("."));
                // The Drop event handler and the DropCommand are both wired to the same
                // recognizer.
                dropGesture.Drop += DropGestureRecognizer_Drop_Collection;
                dropGesture.SetBinding(DropGestureRecognizer.DropCommandProperty, new Binding("BindingContext.ItemDropped", source: this));
                dropGesture.SetBinding(DropGestureRecognizer.DropCommandParameterProperty, new Binding("."));
                itemGrid.GestureRecognizers.Add(dropGesture);

                // Dragging starts from this inner container, while dropping is taken by the outer
                // grid around it.
                var cardContainer = new Grid
                {
                    RowDefinitions = { new RowDefinition { Height = GridLength.Star } },
                    ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star } }
                };
                Grid.SetRow(cardContainer, 0);
                Grid.SetColumn(cardContainer, 0);

                var dragGesture = new DragGestureRecognizer { CanDrag = true };
                dragGesture.DragStarting += DragGestureRecognizer_DragStarting_Collection;
                dragGesture.SetBinding(DragGestureRecognizer.DragStartingCommandProperty, new Binding("BindingContext.ItemDragged", source: this));
                dragGesture.SetBinding(DragGestureRecognizer.DragStartingCommandParameterProperty, new Binding("."));
                cardContainer.GestureRecognizers.Add(dragGesture);

                // The highlight's color comes from the item's OptionDragged value through the
                // DragColorConverter resource; if that key is found nowhere, the binding has no
                // converter.
                var dragHighlight = new BoxView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetRow(dragHighlight, 0);
                Grid.SetColumn(dragHighlight, 0);
                dragHighlight.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("OptionDragged", converter: (IValueConverter)FindTemplateResource("DragColorConverter")));
                // Added first, the highlight sits beneath the card and shows only in the 5-unit
                // margin around it.
                cardContainer.Children.Add(dragHighlight);

                // The 40-unit first column holds the icon and the 60-unit first row the title,
                // leaving the rest of the card for the content text.
                var card = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(5),
                    RowDefinitions =
                    {
                        new RowDefinition { Height = 60 },
                        new RowDefinition { Height = GridLength.Star }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = 40 },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };
                Grid.SetRow(card, 0);
                Grid.SetColumn(card, 0);
                // A dynamic resource re-applies the color when the resource changes, without
                // rebuilding the item.
                card.SetDynamicResource(VisualElement.BackgroundColorProperty, "BaseCardColor");

                var iconLabel = new Label
                {
                    FontFamily = "MaterialCommunityIcons",
                    Text = "\uF34E",
                    FontSize = 32,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.End
                };
                Grid.SetColumn(iconLabel, 0);
                Grid.SetRow(iconLabel, 0);
                card.Children.Add(iconLabel);

                var titleLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.End,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                Grid.SetColumn(titleLabel, 1);
                Grid.SetRow(titleLabel, 0);
                // Bottom-aligned text keeps a one-line title next to the card content beneath it.
                titleLabel.SetBinding(Label.TextProperty, new Binding("TextToShow"));
                titleLabel.SetDynamicResource(VisualElement.StyleProperty, "CardTitleStyle");
                titleLabel.SetDynamicResource(Label.TextColorProperty, "Gray90");
                titleLabel.MaxLines = 2;
                card.Children.Add(titleLabel);

                // DataService.ChatSizeFont is read once when the item is built, so a later change
                // reaches only items created afterwards.
                var contentLabel = new Label
                {
                    Margin = new Thickness(5),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                    MaxLines = 7,
                    FontSize = DataService.ChatSizeFont,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                Grid.SetColumn(contentLabel, 1);
                Grid.SetRow(contentLabel, 1);
                contentLabel.SetBinding(Label.TextProperty, new Binding("ItemSourceLocal"));
                card.Children.Add(contentLabel);

                cardContainer.Children.Add(card);

                // Added last, the delete label is drawn above the card, in its top-right corner.
                var deleteLabel = new Label();
                Grid.SetRow(deleteLabel, 0);
                Grid.SetColumn(deleteLabel, 0);
                deleteLabel.SetDynamicResource(VisualElement.BackgroundColorProperty, "ColorNotAccept");
                deleteLabel.SetDynamicResource(Label.TextColorProperty, "InverseTextColor");
                deleteLabel.FontFamily = "MaterialCommunityIcons";
                deleteLabel.Text = "\uF1C0";
                deleteLabel.FontSize = 20;
                deleteLabel.Margin = new Thickness(10, 10, 10, 10);
                deleteLabel.VerticalOptions = LayoutOptions.Start;
                deleteLabel.HorizontalOptions = LayoutOptions.End;
                // Visibility follows the view's IsReadOnly through the InvertedBoolConverter
                // resource.
                deleteLabel.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("BindingContext.IsReadOnly", converter: (IValueConverter)FindTemplateResource("InvertedBoolConverter"), source: this));

                var deleteTap = new TapGestureRecognizer();
                // The tap runs the view's DeleteCommand with the tapped item as parameter.
                deleteTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DeleteCommand", source: this));
                deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                deleteLabel.GestureRecognizers.Add(deleteTap);
                cardContainer.Children.Add(deleteLabel);

                itemGrid.Children.Add(cardContainer);
                return itemGrid;
            });
        }

        /// <summary>
        /// Searches this view's Resources first, then the application's, so a local entry takes the
        /// place of an application-wide one with the same key.
        /// </summary>
        private object FindTemplateResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            // Returning null lets the cast at the call sites succeed and leaves those bindings
            // without a converter.
            return null;
        }
    }
}
