using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace ZaltaZo
{
    /// <summary>
    /// Shows an e-mail field's text in the error colour while it is not a valid address. Attached
    /// to InputView, as the fields add it both to entries and to editors.
    /// </summary>
    public class EmailValidationBehavior : Behavior<InputView>
    {
        private static readonly Regex _emailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant, TimeSpan.FromMilliseconds(250));

        /// <summary>
        /// True for text of the form name@domain.tld, with no spaces and one "@".
        /// </summary>
        public static bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return false;
            try
            {
                return _emailRegex.IsMatch(email.Trim());
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }
        }

        protected override void OnAttachedTo(InputView bindable)
        {
            bindable.TextChanged += OnTextChanged;
            base.OnAttachedTo(bindable);
        }

        protected override void OnDetachingFrom(InputView bindable)
        {
            bindable.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(bindable);
        }

        /// <summary>
        /// Empty text is not marked, so a blank field is left to the required-field check; valid
        /// text gets back the colour its style gives it.
        /// </summary>
        static void OnTextChanged(object sender, TextChangedEventArgs args)
        {
            var input = (InputView)sender;
            if (string.IsNullOrEmpty(args.NewTextValue) || IsValidEmail(args.NewTextValue))
                input.ClearValue(InputView.TextColorProperty);
            else
                input.TextColor = ResourceHelper.FindResource<Color>("ColorNotAccept");
        }
    }
}
