/*
 * Builds the view for one image item in the collection: a fixed-height cell that accepts drops,
 * holding an inner grid that can be dragged and that stacks a highlight box, a cached photo and a
 * tappable corner label. Bindings with this view as source reach commands on the template's
 * BindingContext. Bindings to "." pass the item's own inherited binding context as the command
 * parameter. Converters come from FindResource, which searches local resources before application
 * resources.
 */
using System;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZaltaZo
{
	public partial class FolderInfoCollectionViewEdit2Template : ContentView
	{
		/// <summary>
		/// Each call returns a new view tree. Nothing is shared between items except the template's
		/// BindingContext and the resources looked up.
		/// </summary>
		private View CreateImageItemView()
		{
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

			// The drop target is the outer grid, so the whole 200-unit cell takes drops. Both the
			// Drop event handler and DropCommand are wired, so a drop reaches both.
			var dropRecognizer = new DropGestureRecognizer { AllowDrop = true };
			dropRecognizer.SetBinding(DropGestureRecognizer.DragLeaveCommandProperty, new Binding("BindingContext.ItemDragLeave", source: this));
			dropRecognizer.SetBinding(DropGestureRecognizer.DragLeaveCommandParameterProperty, new Binding("."));
			dropRecognizer.SetBinding(DropGestureRecognizer.DragOverCommandProperty, new Binding("BindingContext.ItemDraggedOver", source: this));
			dropRecognizer.SetBinding(DropGestureRecognizer.DragOverCommandParameterProperty, new Binding("."));
			dropRecognizer.Drop += DropGestureRecognizer_Drop_Collection;
			dropRecognizer.SetBinding(DropGestureRecognizer.DropCommandProperty, new Binding("BindingContext.ItemDropped", source: this));
			dropRecognizer.SetBinding(DropGestureRecognizer.DropCommandParameterProperty, new Binding("."));
			itemGrid.GestureRecognizers.Add(dropRecognizer);

			// The inner grid carries the drag recognizer. Its children all share cell 0,0, so they
			// stack in the order added: highlight at the bottom, then photo, then label on top.
			var contentGrid = new Grid
			{
				RowDefinitions = { new RowDefinition { Height = GridLength.Star } },
				ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star } }
			};
			Grid.SetRow(contentGrid, 0);
			Grid.SetColumn(contentGrid, 0);

			var dragRecognizer = new DragGestureRecognizer { CanDrag = true };
			dragRecognizer.DragStarting += DragGestureRecognizer_DragStarting_Collection;
			dragRecognizer.SetBinding(DragGestureRecognizer.DragStartingCommandProperty, new Binding("BindingContext.ItemDragged", source: this));
			dragRecognizer.SetBinding(DragGestureRecognizer.DragStartingCommandParameterProperty, new Binding("."));
			contentGrid.GestureRecognizers.Add(dragRecognizer);

			var dragHighlight = new BoxView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			Grid.SetRow(dragHighlight, 0);
			Grid.SetColumn(dragHighlight, 0);
			// The converter turns OptionDragged into the box's color. Because the photo has a
			// 5-unit margin, a 5-unit band of this color stays visible around the photo as a
			// frame.
			dragHighlight.SetBinding(VisualElement.BackgroundColorProperty, new Binding("OptionDragged", converter: (IValueConverter)FindResource("DragColorConverter")));
			contentGrid.Children.Add(dragHighlight);

			// The image is decoded at view size rather than full resolution and kept in cache for
			// 30 days. Placeholder files show while the image loads or if it fails.
			var photo = new CachedImage
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Aspect = Aspect.AspectFill,
				Margin = new Thickness(5),
				DownsampleToViewSize = true,
				ErrorPlaceholder = ImageSource.FromFile("error.png"),
				LoadingPlaceholder = ImageSource.FromFile("withoutPhoto.png"),
				CacheDuration = TimeSpan.FromDays(30)
			};
			Grid.SetRow(photo, 0);
			Grid.SetColumn(photo, 0);
			photo.SetBinding(CachedImage.SourceProperty, new Binding("ItemSourceLocal"));
			contentGrid.Children.Add(photo);

			var deleteIcon = new Label
			{
				FontFamily = "MaterialCommunityIcons",
				Text = "\uF1C0",
				FontSize = 20,
				Margin = new Thickness(5),
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.End
			};
			Grid.SetRow(deleteIcon, 0);
			Grid.SetColumn(deleteIcon, 0);
			deleteIcon.SetDynamicResource(VisualElement.BackgroundColorProperty, "ColorNotAccept");
			deleteIcon.SetDynamicResource(Label.TextColorProperty, "InverseTextColor");
			// The inverted converter shows the label only while the template's IsReadOnly is
			// false.
			deleteIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsReadOnly", converter: (IValueConverter)FindResource("InvertedBoolConverter"), source: this));

			var deleteTap = new TapGestureRecognizer();
			// A tap runs the template's DeleteCommand with this item as its parameter.
			deleteTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DeleteCommand", source: this));
			deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
			deleteIcon.GestureRecognizers.Add(deleteTap);
			contentGrid.Children.Add(deleteIcon);

			itemGrid.Children.Add(contentGrid);
			return itemGrid;
		}

		/// <summary>
		/// Returns the value for key from this view's Resources if present, otherwise from the
		/// application's resources, otherwise null.
		/// </summary>
		private object FindResource(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;
			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
				return value;
			return null;
		}
	}
}
