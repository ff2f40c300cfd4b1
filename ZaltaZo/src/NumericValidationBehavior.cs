/*
 * Keeps an Entry's text to digits: it listens to each text change and, when the new text holds a
 * non-digit, writes the text back without its last character.
 */
using Xamarin.Forms;
using System.Linq;

namespace ZaltaZo
{
    public class NumericValidationBehavior : Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry bindable)
        {
            // The handler is static and works only on the sender, so it keeps no state for any
            // particular entry.
            bindable.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(bindable);
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            // Unsubscribing on detach stops the Entry from calling this handler after the
            // behaviour is removed.
            bindable.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(bindable);
        }

        static void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            // Null, empty or whitespace-only text is left alone; for example typing "12a" sets the
            // text to "12".
            if (!string.IsNullOrWhiteSpace(args.NewTextValue))
            {
                bool isValid = args.NewTextValue.ToCharArray().All(x => char.IsDigit(x)); //Make sure all characters are numbers
                ((Entry)sender).Text = isValid ? args.NewTextValue : args.NewTextValue.Remove(args.NewTextValue.Length - 1);
            }
        }
    }
}
