/*
 * Limits the text length of an Entry it is attached to: while attached it listens to TextChanged,
 * and whenever the text grows past MaxLength it cuts the last character and writes the text back.
 */
using System.Collections.Generic;

using Xamarin.Forms;

namespace TOWNSHIP_APP
{
    public class EntryLengthValidatorBehavior : Behavior<Entry>
    {
        private int _maxLength;

        public int MaxLength
        {
            get { return _maxLength; }
            set
            {
                if (_maxLength == value)
                {
                    return;
                }
                _maxLength = value;
                OnPropertyChanged("MaxLength");
            }
        }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnEntryTextChanged;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.TextChanged -= OnEntryTextChanged;
        }

        public void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            // Writing Text back raises TextChanged again, so longer text loses one character per
            // pass until it fits; MaxLength 10 and 12 characters take two passes. With the default
            // MaxLength of 0, any text is cleared.
            if (entry.Text != null && entry.Text.Length > MaxLength)
            {
                var text = entry.Text;
                text = text.Remove(text.Length - 1);
                entry.Text = text;
            }
        }
    }
}
