/*
 * Builds, in code, the template for each item in this collection view. Each item becomes a
 * fixed-height grid that accepts drops. Inside it sits a draggable grid that layers a drag-state
 * background, the item's text and a tappable label bound to DeleteCommand. Every command binds
 * through this view's BindingContext, and every command parameter binds the item itself, so one
 * set of view-model commands serves all items. FindTextResource supplies the converters, checking
 * the view's resources before the application's.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo;
public partial class FolderInfoCollectionViewEdit2Template : ContentView {
    /// <summary>
    /// Searches this view's own resources first and only then the application's, so a local entry
    /// overrides an app-wide one with the same key. It returns null when neither dictionary holds
    /// the key or there is no current application.
    /// </summary>
    private object FindTextResource(string key) {
        if (Resources != null && Resources.TryGetValue(key, out var value)) {
            return value;
        }
        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue)) {
            return appValue;
        }
        // Callers cast this result to IValueConverter, so a missing key gives the binding a null
        // converter instead of throwing.
        return null;
    }

    private DataTemplate CreateTextItemTemplate() {
        // The factory runs once for each realized item, so every recognizer and binding below is
        // created fresh per item.
        return new DataTemplate(() => {
            // HeightRequest fixes each item at 200 units, and the single star row and column let
            // every child fill one shared cell.
            var container = new Grid {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                ColumnSpacing = 0,
                HeightRequest = 200,
                RowDefinitions = { new RowDefinition { Height = GridLength.Star } },
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star } }
            };

            var dropGesture = new DropGestureRecognizer { AllowDrop = true };
            // The source: this makes the path resolve against this view's BindingContext rather
            // than the item. The parameter binding "." has no source, so it passes the item itself
            // and the command knows which item was hovered or dropped on.
            dropGesture.SetBinding(DropGestureRecognizer.DragLeaveCommandProperty, new Binding("BindingContext.ItemDragLeave", source: this));
            dropGesture.SetBinding(DropGestureRecognizer.DragLeaveCommandParameterProperty, new Binding("."));
            dropGesture.SetBinding(DropGestureRecognizer.DragOverCommandProperty, new Binding("BindingContext.ItemDraggedOver", source: this));
            dropGesture.SetBinding(DropGestureRecognizer.DragOverCommandParameterProperty, new Binding("."));
            // Both the Drop event handler and the bound DropCommand are attached, so a drop
            // reaches both.
            dropGesture.Drop += DropGestureRecognizer_Drop_Collection;
            dropGesture.SetBinding(DropGestureRecognizer.DropCommandProperty, new Binding("BindingContext.ItemDropped", source: this));
            dropGesture.SetBinding(DropGestureRecognizer.DropCommandParameterProperty, new Binding("."));
            container.GestureRecognizers.Add(dropGesture);

            var itemGrid = new Grid {
                RowDefinitions = { new RowDefinition { Height = GridLength.Star } },
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star } }
            };
            Grid.SetRow(itemGrid, 0);
            Grid.SetColumn(itemGrid, 0);

            // The drag source sits on the inner grid while the drop target sits on the outer
            // container, so each item can be dragged and can also receive a drop.
            var dragGesture = new DragGestureRecognizer { CanDrag = true };
            dragGesture.DragStarting += DragGestureRecognizer_DragStarting_Collection;
            dragGesture.SetBinding(DragGestureRecognizer.DragStartingCommandProperty, new Binding("BindingContext.ItemDragged", source: this));
            dragGesture.SetBinding(DragGestureRecognizer.DragStartingCommandParameterProperty, new Binding("."));
            itemGrid.GestureRecognizers.Add(dragGesture);

            var dragBackground = new BoxView {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // All children share row 0, column 0 and stack in the order they are added: this
            // background at the bottom, then the text, then the DeleteCommand label on top.
            Grid.SetRow(dragBackground, 0);
            Grid.SetColumn(dragBackground, 0);
            // The background colour follows the item's OptionDragged value through the
            // DragColorConverter resource.
            dragBackground.SetBinding(VisualElement.BackgroundColorProperty, new Binding("OptionDragged", converter: (IValueConverter)FindTextResource("DragColorConverter")));
            itemGrid.Children.Add(dragBackground);

            // FontSize is read from DataService.ChatSizeFont once, when the item is built.
            // MaxLines and tail truncation keep long text inside the fixed height.
            var imageItem = new Label {
                StyleId = "imageItem",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(5, 5, 5, 5),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = DataService.ChatSizeFont,
                MaxLines = 3,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            Grid.SetRow(imageItem, 0);
            Grid.SetColumn(imageItem, 0);
            imageItem.SetBinding(Label.TextProperty, new Binding("TextToShow"));
            imageItem.SetDynamicResource(VisualElement.BackgroundColorProperty, "InverseTextColor");

            var labelTap = new TapGestureRecognizer();
            // A tap on the text sends the item to the view model's LabelCommand.
            labelTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.LabelCommand", source: this));
            labelTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            imageItem.GestureRecognizers.Add(labelTap);
            itemGrid.Children.Add(imageItem);

            var deleteIcon = new Label {
                FontFamily = "MaterialCommunityIcons",
                Text = "\uF1C0",
                FontSize = 20,
                Margin = new Thickness(10, 10, 10, 10),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(deleteIcon, 0);
            Grid.SetColumn(deleteIcon, 0);
            // These are dynamic resources, so the colours update if the resource values change at
            // run time.
            deleteIcon.SetDynamicResource(VisualElement.BackgroundColorProperty, "ColorNotAccept");
            deleteIcon.SetDynamicResource(Label.TextColorProperty, "InverseTextColor");
            // Visibility follows the view's IsReadOnly through the InvertedBoolConverter resource,
            // so one view-level flag governs this label on every item.
            deleteIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsReadOnly", converter: (IValueConverter)FindTextResource("InvertedBoolConverter"), source: this));

            var deleteTap = new TapGestureRecognizer();
            deleteTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DeleteCommand", source: this));
            deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            deleteIcon.GestureRecognizers.Add(deleteTap);
            itemGrid.Children.Add(deleteIcon);

            container.Children.Add(itemGrid);
            return container;
        });
    }
}
