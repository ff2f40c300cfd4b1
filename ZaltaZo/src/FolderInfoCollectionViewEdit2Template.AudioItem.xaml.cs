/*
 * Builds, in code, the view for one audio item in a drag-and-drop collection: an outer grid that
 * accepts drops, wrapping an inner grid that can be dragged and that stacks a colour frame, a
 * page-coloured panel, a rounded bubble, an audio player and a delete label in one cell. Command
 * bindings use `source: this`, so they resolve against this template's own BindingContext, while
 * their `"."` parameters pass whatever BindingContext the element inherits. Colours come from
 * dynamic resources so they follow theme changes, and converters come from `FindStaticResource`.
 */
using Xamarin.Forms;

namespace ZaltaZo
{
    public partial class FolderInfoCollectionViewEdit2Template : ContentView
    {
        /// <summary>
        /// Drop handling is on this outer grid and drag starting is on the inner grid, so one item
        /// can act as both a drag source and a drop target. Each gesture runs both a code-behind
        /// event handler and a bound command.
        /// </summary>
        private Grid CreateAudioItemView()
        {
            var dropGesture = new DropGestureRecognizer { AllowDrop = true };
            dropGesture.SetBinding(DropGestureRecognizer.DragLeaveCommandProperty, new Binding("BindingContext.ItemDragLeave", source: this));
            dropGesture.SetBinding(DropGestureRecognizer.DragLeaveCommandParameterProperty, new Binding("."));
            dropGesture.SetBinding(DropGestureRecognizer.DragOverCommandProperty, new Binding("BindingContext.ItemDraggedOver", source: this));
            dropGesture.SetBinding(DropGestureRecognizer.DragOverCommandParameterProperty, new Binding("."));
            dropGesture.Drop += DropGestureRecognizer_Drop_Collection;
            dropGesture.SetBinding(DropGestureRecognizer.DropCommandProperty, new Binding("BindingContext.ItemDropped", source: this));
            dropGesture.SetBinding(DropGestureRecognizer.DropCommandParameterProperty, new Binding("."));

            // The 200-unit `HeightRequest` fixes the row height, and every child below fills this
            // single star cell.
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
            itemGrid.GestureRecognizers.Add(dropGesture);

            var contentGrid = new Grid
            {
                RowDefinitions = { new RowDefinition { Height = GridLength.Star } },
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star } }
            };
            Grid.SetRow(contentGrid, 0);
            Grid.SetColumn(contentGrid, 0);

            var dragGesture = new DragGestureRecognizer { CanDrag = true };
            dragGesture.DragStarting += DragGestureRecognizer_DragStarting_Collection;
            dragGesture.SetBinding(DragGestureRecognizer.DragStartingCommandProperty, new Binding("BindingContext.ItemDragged", source: this));
            dragGesture.SetBinding(DragGestureRecognizer.DragStartingCommandParameterProperty, new Binding("."));
            contentGrid.GestureRecognizers.Add(dragGesture);

            // Children are added bottom to top, so later ones draw over this one. Because
            // `pageBackground` has a margin of 5, only a 5-unit border of this box shows, and its
            // colour comes from `OptionDragged` through the converter.
            var dragIndicator = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(dragIndicator, 0);
            Grid.SetColumn(dragIndicator, 0);
            dragIndicator.SetBinding(VisualElement.BackgroundColorProperty, new Binding("OptionDragged", converter: (IValueConverter)FindStaticResource("DragColorConverter")));
            contentGrid.Children.Add(dragIndicator);

            var pageBackground = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(5)
            };
            Grid.SetRow(pageBackground, 0);
            Grid.SetColumn(pageBackground, 0);
            pageBackground.SetDynamicResource(VisualElement.BackgroundColorProperty, "BasePageColor");
            contentGrid.Children.Add(pageBackground);

            // Centred at 60 high with a margin of 10. The audio control's margin of 12 keeps it 2
            // units inside the bubble on each side.
            var bubble = new BoxView
            {
                CornerRadius = 8,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 60,
                Margin = new Thickness(10)
            };
            Grid.SetRow(bubble, 0);
            Grid.SetColumn(bubble, 0);
            bubble.SetDynamicResource(VisualElement.BackgroundColorProperty, "MessageLeftColor");
            contentGrid.Children.Add(bubble);

            var audioControl = new AudioControl
            {
                Margin = new Thickness(12),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(audioControl, 0);
            Grid.SetColumn(audioControl, 0);
            // Binds the control's local source and duration to the item's `ItemSourceLocal` and
            // `ItemSourceComplement`.
            audioControl.SetBinding(AudioControl.AudioSourceLocalProperty, new Binding("ItemSourceLocal"));
            audioControl.SetBinding(AudioControl.DurationProperty, new Binding("ItemSourceComplement"));
            contentGrid.Children.Add(audioControl);

            var deleteLabel = new Label
            {
                FontFamily = "MaterialCommunityIcons",
                Text = "\uF1C0",
                FontSize = 20,
                Margin = new Thickness(10),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(deleteLabel, 0);
            Grid.SetColumn(deleteLabel, 0);
            deleteLabel.SetDynamicResource(VisualElement.BackgroundColorProperty, "ColorNotAccept");
            deleteLabel.SetDynamicResource(Label.TextColorProperty, "InverseTextColor");
            // Visibility is driven by the template context's `IsReadOnly` through the
            // `InvertedBoolConverter` resource, not by the item.
            deleteLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsReadOnly", converter: (IValueConverter)FindStaticResource("InvertedBoolConverter"), source: this));

            // The tap sends the item's own BindingContext to the template context's
            // `DeleteCommand`.
            var deleteTap = new TapGestureRecognizer();
            deleteTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DeleteCommand", source: this));
            deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            deleteLabel.GestureRecognizers.Add(deleteTap);
            contentGrid.Children.Add(deleteLabel);

            itemGrid.Children.Add(contentGrid);
            return itemGrid;
        }

        /// <summary>
        /// Looks in this view's resources first, then the application's, and returns null when
        /// neither has the key. The callers cast the result to `IValueConverter`, so a missing key
        /// leaves the binding without a converter, while a value of another type would throw on the
        /// cast.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
