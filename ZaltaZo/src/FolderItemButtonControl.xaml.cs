/*
 * Shows a tappable label whose text is picked from a fixed glyph set by a numeric code string, and
 * forwards taps to a bound command. Setting TextButton runs SetTextButton, which swaps the label
 * text, while a tap runs ButtonCommand with the control's BindingContext as its parameter.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

///<summary>
///Контрол кнопки пункта меню
/// </summary>
namespace ZaltaZo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FolderItemButtonControl : ContentView
	{
		/// <summary>
		/// Two-way bindable string with default "1", and SetTextButton as its property-changed
		/// callback.
		/// </summary>
		public static readonly BindableProperty TextButtonProperty = BindableProperty.Create(nameof(TextButton), typeof(string), typeof(StateMemberControl), "1", BindingMode.TwoWay, null, SetTextButton);
		public FolderItemButtonControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Свойство отвечающее за отображение иконки в зависимости от статуса
		/// </summary>
		public string TextButton
		{
			get { return (string)GetValue(TextButtonProperty); }
			set { SetValue(TextButtonProperty, value); }
		}

		private static void SetTextButton(BindableObject bindable, object oldValue, object newValue)
		{
			var control = (FolderItemButtonControl)bindable;
			if (control != null)
			{
				// Codes "1" through "6" each map to one glyph, and any other string, such as "7"
				// or "", leaves the previous label text in place.
				switch (newValue.ToString())
				{
					case "1":
						control.labelButton.Text = "\uF1D8";
						break;
					case "2":
						control.labelButton.Text = "\uF04D";
						break;
					case "3":
						control.labelButton.Text = "\uF141";
						break;
					case "4":
						control.labelButton.Text = "\uF142";
						break;
					case "5":
						control.labelButton.Text = "\uF140";
						break;
					case "6":
						control.labelButton.Text = "\uF415";
						break;
				}
			}
		}
		/// <summary>
		/// Has no default and no callback, so the command is read only when a tap happens.
		/// </summary>
		public static readonly BindableProperty ButtonCommandProperty = BindableProperty.Create(nameof(ButtonCommand), typeof(ICommand), typeof(FolderItemButtonControl));
		/// <summary>
		/// Свойство команды клика
		/// </summary>
		public ICommand ButtonCommand
		{
			get { return (ICommand)GetValue(ButtonCommandProperty); }
			set { SetValue(ButtonCommandProperty, value); }
		}
		private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			// With no command bound, taps do nothing, and passing BindingContext lets one shared
			// command tell which item was tapped.
			if (ButtonCommand != null)
			{
				ButtonCommand.Execute(BindingContext);
			}
		}
	}
}
