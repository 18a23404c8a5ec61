// Part of the phone stand-in: the screen as text. One numbered line per visible element of the page
// shown (list rows expanded from their item template), then any open alert; the numbers are what
// the commands name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using CheckBox = XLabs.Forms.Controls.CheckBox;

namespace TownshipPhone
{
    /// <summary>A numbered line of the screen: an element, or a row of a list.</summary>
    sealed class ScreenItem
    {
        public Element Element;
        public ListView List;
        public int Row;
        public Cell Cell;
    }

    sealed class Screen
    {
        readonly StringBuilder text = new StringBuilder();
        readonly Dictionary<Element, string> fieldNames = new Dictionary<Element, string>();

        public Screen(Page page, string title, IEnumerable<AlertArguments> alerts)
        {
            // Pages that build their layout in code name their controls only by their fields.
            foreach (FieldInfo field in page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
            {
                if (field.GetValue(page) is Element element && !fieldNames.ContainsKey(element))
                    fieldNames[element] = field.Name;
            }
            text.AppendLine("== " + title + " ==");
            Walk(page, 0);
            foreach (AlertArguments alert in alerts)
            {
                string answers = alert.Accept == null ? "answer: " + alert.Cancel : "answer yes: " + alert.Accept + " | answer no: " + alert.Cancel;
                text.AppendLine("alert: " + alert.Title + ": " + OneLine(alert.Message) + " (" + answers + ")");
            }
        }

        public List<ScreenItem> Items { get; } = new List<ScreenItem>();

        public string Text
        {
            get { return text.ToString(); }
        }

        /// <summary>The element of that name on the page, visible or not.</summary>
        public static Element Find(Element root, string name)
        {
            if (root.StyleId == name)
                return root;
            if (root is Page page && page.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.GetValue(page) is Element field)
                return field;
            foreach (Element child in Children(root))
            {
                Element found = Find(child, name);
                if (found != null)
                    return found;
            }
            return null;
        }

        static IEnumerable<Element> Children(Element element)
        {
            if (element is ListView list)
                return ((ITemplatedItemsView<Cell>)list).TemplatedItems.Cast<Element>();
            if (element is ViewCell cell)
                return new Element[] { cell.View };
            return ((IElementController)element).LogicalChildren;
        }

        void Walk(Element element, int depth)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            string line = Describe(element);
            if (line != null)
                Add(new ScreenItem { Element = element }, depth, line);
            if (element is ListView list)
            {
                var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                for (int i = 0; i < rows.Count; i++)
                {
                    Cell cell = rows[i];
                    string row = "row " + (i + 1) + (cell is TextCell textCell ? ": " + OneLine(textCell.Text) : "");
                    Add(new ScreenItem { List = list, Row = i, Cell = cell }, depth + 1, row);
                    if (cell is ViewCell viewCell && viewCell.View != null)
                        Walk(viewCell.View, depth + 2);
                }
                return;
            }
            foreach (Element child in ((IElementController)element).LogicalChildren)
                Walk(child, line == null ? depth : depth + 1);
        }

        void Add(ScreenItem item, int depth, string line)
        {
            Items.Add(item);
            text.AppendLine("[" + Items.Count + "] " + new string(' ', depth * 2) + line);
        }

        string Name(Element element)
        {
            if (!string.IsNullOrEmpty(element.StyleId))
                return " " + element.StyleId;
            return fieldNames.TryGetValue(element, out string name) ? " " + name : "";
        }

        static string OneLine(string value)
        {
            return (value ?? "").Replace("\r", "").Replace("\n", " ");
        }

        string Describe(Element element)
        {
            string name = Name(element);
            string line;
            switch (element)
            {
                case Label label:
                    string labelText = label.FormattedText?.ToString() ?? label.Text;
                    if (string.IsNullOrEmpty(labelText) && !Tappable(label))
                        return null;
                    line = "Label" + name + ": " + OneLine(labelText);
                    break;
                case Entry entry:
                    line = "Entry" + name + ": \"" + entry.Text + "\"" + (string.IsNullOrEmpty(entry.Placeholder) ? "" : " (placeholder " + entry.Placeholder + ")");
                    break;
                case Editor editor:
                    line = "Editor" + name + ": \"" + OneLine(editor.Text) + "\"" + (string.IsNullOrEmpty(editor.Placeholder) ? "" : " (placeholder " + editor.Placeholder + ")");
                    break;
                case Button button:
                    line = "Button" + name + ": " + OneLine(button.Text);
                    break;
                case Picker picker:
                    string selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "(none)";
                    line = "Picker" + name + (string.IsNullOrEmpty(picker.Title) ? "" : " \"" + picker.Title + "\"") + ": " + selected
                        + " [" + string.Join(" | ", picker.Items.Select((item, i) => i + " " + item)) + "]";
                    break;
                case Switch toggle:
                    line = "Switch" + name + ": " + (toggle.IsToggled ? "on" : "off");
                    break;
                case CheckBox checkBox:
                    line = "CheckBox" + name + ": " + (checkBox.Checked ? "[x] " : "[ ] ") + checkBox.DefaultText;
                    break;
                case DatePicker datePicker:
                    line = "DatePicker" + name + ": " + datePicker.Date.ToString("dd'/'MM'/'yyyy");
                    break;
                case TimePicker timePicker:
                    line = "TimePicker" + name + ": " + timePicker.Time.ToString(@"hh\:mm");
                    break;
                case ActivityIndicator indicator:
                    line = "ActivityIndicator" + name + ": " + (indicator.IsRunning ? "running" : "stopped");
                    break;
                case Image image:
                    line = "Image" + name + ": " + Source(image.Source);
                    break;
                case ListView list:
                    int count = ((ITemplatedItemsView<Cell>)list).TemplatedItems.Count;
                    line = "List" + name + ": " + count + (count == 1 ? " row" : " rows");
                    break;
                case View view when Tappable(view):
                    line = view.GetType().Name + name;
                    break;
                default:
                    return null;
            }
            if (element is View tappable && Tappable(tappable))
                line += " (tap)";
            if (element is VisualElement visual && !visual.IsEnabled)
                line += " (disabled)";
            return line;
        }

        static bool Tappable(View view)
        {
            return view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
        }

        static string Source(ImageSource source)
        {
            switch (source)
            {
                case null: return "(none)";
                case FileImageSource file: return file.File;
                case UriImageSource uri: return uri.Uri?.ToString();
                default: return "(picture)";
            }
        }
    }
}
