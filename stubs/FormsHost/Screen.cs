// The text screen of the headless head: prints the page that would be on the device's screen and
// carries out one command a line on it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace FormsHost
{
    public static class Screen
    {
        public const string Help = "commands: tap N | type N text | pick N choice | toggle N | select N row | back | menu | answer text | show | quit";

        private static readonly List<object> targets = new List<object>();

        /// <summary>Every page on the device's screen or under it, for the platform to take up.</summary>
        public static IEnumerable<Page> Pages()
        {
            var main = Application.Current?.MainPage;
            if (main == null)
                yield break;
            foreach (var root in new[] { main }.Concat(main.Navigation.ModalStack))
                foreach (var page in Unfold(root))
                    yield return page;
        }

        private static IEnumerable<Page> Unfold(Page page)
        {
            yield return page;
            if (page is MasterDetailPage md)
                foreach (var p in Unfold(md.Master).Concat(Unfold(md.Detail)))
                    yield return p;
            if (page is NavigationPage nav)
                foreach (var p in nav.Navigation.NavigationStack.SelectMany(Unfold))
                    yield return p;
        }

        public static Page Current()
        {
            var main = Application.Current.MainPage;
            return Top(main.Navigation.ModalStack.LastOrDefault() ?? main);
        }

        private static Page Top(Page page)
        {
            if (page is MasterDetailPage md)
                return md.IsPresented ? Top(md.Master) : Top(md.Detail);
            if (page is NavigationPage nav)
                return Top(nav.CurrentPage);
            return page;
        }

        public static string Render()
        {
            var page = Current();
            var text = new StringBuilder();
            targets.Clear();
            text.AppendLine("== " + (page.Title ?? page.GetType().Name) + " ==");
            foreach (var item in page.ToolbarItems)
                text.AppendLine(Target(item) + " toolbar: " + item.Text);
            if (page is ContentPage content && content.Content != null)
                Write(content.Content, text, "");
            lock (Head.Log)
            {
                foreach (var line in Head.Log)
                    text.AppendLine("! " + line);
                Head.Log.Clear();
            }
            var prompt = Head.Pending;
            if (prompt != null)
                text.AppendLine("?? " + prompt.Text + (prompt.Choices == null ? "" : " [" + string.Join(" | ", prompt.Choices) + "]"));
            return text.ToString();
        }

        private static string Target(object element)
        {
            targets.Add(element);
            return "[" + targets.Count + "]";
        }

        private static void Write(Element element, StringBuilder text, string indent)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            switch (element)
            {
                case Label label:
                    if (!string.IsNullOrEmpty(label.Text))
                        text.AppendLine(indent + label.Text);
                    return;
                case Button button:
                    text.AppendLine(indent + Target(button) + " (" + button.Text + ")" + (button.IsEnabled ? "" : " disabled"));
                    return;
                case Entry entry:
                    text.AppendLine(indent + Target(entry) + " entry " + entry.Placeholder + ": " + entry.Text);
                    return;
                case Editor editor:
                    text.AppendLine(indent + Target(editor) + " editor: " + editor.Text);
                    return;
                case SearchBar search:
                    text.AppendLine(indent + Target(search) + " search " + search.Placeholder + ": " + search.Text);
                    return;
                case Switch toggle:
                    text.AppendLine(indent + Target(toggle) + " switch " + (toggle.IsToggled ? "on" : "off") + (toggle.IsEnabled ? "" : " disabled"));
                    return;
                case Picker picker:
                    text.AppendLine(indent + Target(picker) + " picker " + picker.Title + ": " + picker.SelectedItem +
                                    " {" + string.Join(" | ", Choices(picker)) + "}");
                    return;
                case TimePicker time:
                    text.AppendLine(indent + Target(time) + " time: " + time.Time.ToString(@"hh\:mm"));
                    return;
                case ActivityIndicator busy:
                    if (busy.IsRunning)
                        text.AppendLine(indent + "(busy)");
                    return;
                case Image image:
                    if (image.Source != null)
                        text.AppendLine(indent + "[image " + Describe(image.Source) + "]");
                    return;
                case ListView list:
                    if (list.Header is View header)
                        Write(header, text, indent);
                    text.AppendLine(indent + Target(list) + " list:");
                    var row = 0;
                    foreach (var (group, item) in Rows(list))
                    {
                        if (item == null)
                            text.AppendLine(indent + "  -- " + RowText(list.GroupHeaderTemplate, group, Bound(list.GroupDisplayBinding, group)));
                        else
                            text.AppendLine(indent + "  " + row++ + ": " + RowText(list.ItemTemplate, item, item.ToString()));
                    }
                    if (list.Footer is View footer)
                        Write(footer, text, indent);
                    return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                Write(child, text, indent);
        }

        /// <summary>The text a binding such as a list's GroupDisplayBinding gives for an item.</summary>
        private static string Bound(BindingBase binding, object item)
        {
            if (!(binding is Binding bound))
                return item?.ToString();
            var label = new Label { BindingContext = item };
            label.SetBinding(Label.TextProperty, new Binding(bound.Path, BindingMode.OneWay, bound.Converter, bound.ConverterParameter, bound.StringFormat));
            return label.Text;
        }

        private static string Describe(ImageSource source) =>
            source is FileImageSource file ? file.File : source is UriImageSource uri ? uri.Uri.ToString() : source.GetType().Name;

        private static IEnumerable<string> Choices(Picker picker) =>
            picker.ItemsSource != null ? picker.ItemsSource.Cast<object>().Select(o => o?.ToString()) : picker.Items;

        /// <summary>The rows as the device would list them: (group, null) for a group's header, then (group, item).</summary>
        private static IEnumerable<(object, object)> Rows(ListView list)
        {
            if (list.ItemsSource == null)
                yield break;
            foreach (var entry in list.ItemsSource)
            {
                if (list.IsGroupingEnabled && entry is IEnumerable group && !(entry is string))
                {
                    yield return (entry, null);
                    foreach (var item in group)
                        yield return (entry, item);
                }
                else
                    yield return (null, entry);
            }
        }

        private static string RowText(DataTemplate template, object item, string fallback)
        {
            if (template == null)
                return fallback;
            var content = (template is DataTemplateSelector selector ? selector.SelectTemplate(item, null) : template).CreateContent();
            var texts = new List<string>();
            if (content is TextCell cell)
            {
                cell.BindingContext = item;
                texts.Add(cell.Text);
                texts.Add(cell.Detail);
            }
            else if (content is ViewCell view)
            {
                view.BindingContext = item;
                Collect(view.View, texts);
            }
            return string.Join(" | ", texts.Where(t => !string.IsNullOrEmpty(t)));
        }

        private static void Collect(Element element, List<string> texts)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            if (element is Label label)
                texts.Add(label.Text);
            else if (element is Button button)
                texts.Add(Target(button) + " (" + button.Text + ")");
            else if (element is Image image && image.Source != null && !image.Source.IsEmpty)
                texts.Add("[image " + Describe(image.Source) + "]");
            foreach (var child in ((IElementController)element).LogicalChildren)
                Collect(child, texts);
        }

        /// <summary>Carries out one command; returns what went wrong, or null.</summary>
        public static string Execute(string line)
        {
            var words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return null;
            try
            {
                switch (words[0])
                {
                    case "show":
                        return null;
                    case "answer":
                        Head.Answer(line.Trim().Substring(6).Trim());
                        return null;
                    case "back":
                        var main = Application.Current.MainPage;
                        var modal = main.Navigation.ModalStack.LastOrDefault();
                        if (modal != null && !(modal is NavigationPage nav && nav.Navigation.NavigationStack.Count > 1))
                            main.Navigation.PopModalAsync();
                        else
                            Current().Navigation.PopAsync();
                        break;
                    case "menu":
                        if (Application.Current.MainPage is MasterDetailPage md)
                            md.IsPresented = !md.IsPresented;
                        break;
                    default:
                        var target = targets[int.Parse(words[1]) - 1];
                        var value = words.Length > 2 ? words[2] : line.Trim().Substring(words[0].Length + words[1].Length + 1).Trim();
                        if (!Act(words[0], target, value))
                            return "cannot " + words[0] + " " + target.GetType().Name;
                        break;
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is InvalidOperationException || ex is IndexOutOfRangeException)
            {
                return ex.Message + Environment.NewLine + Help;
            }
            Head.Settle();
            return null;
        }

        private static bool Act(string verb, object target, string value)
        {
            switch (verb)
            {
                case "tap" when target is Button button:
                    ((IButtonController)button).SendClicked();
                    return true;
                case "tap" when target is ToolbarItem item:
                    ((IMenuItemController)item).Activate();
                    return true;
                case "type" when target is InputView input:
                    input.Text = value;
                    // Every typed text is followed by Completed here, as if return were pressed;
                    // on a device an Entry raises Completed only when that key is pressed.
                    if (input is Entry entry)
                        entry.SendCompleted();
                    return true;
                case "type" when target is SearchBar search:
                    // Likewise every typed search also presses the search button.
                    search.Text = value;
                    ((ISearchBarController)search).OnSearchButtonPressed();
                    return true;
                case "type" when target is TimePicker time:
                    time.Time = TimeSpan.ParseExact(value, @"hh\:mm", CultureInfo.InvariantCulture);
                    return true;
                case "pick" when target is Picker picker:
                    var choices = Choices(picker).ToList();
                    var index = choices.FindIndex(c => string.Equals(c, value, StringComparison.OrdinalIgnoreCase));
                    picker.SelectedIndex = index >= 0 ? index : int.Parse(value);
                    return true;
                case "toggle" when target is Switch toggle && toggle.IsEnabled:
                    toggle.IsToggled = !toggle.IsToggled;
                    return true;
                case "select" when target is ListView list:
                    var wanted = int.Parse(value);
                    int row = 0, groupIndex = -1, inGroup = 0;
                    foreach (var (group, item) in Rows(list))
                    {
                        if (item == null)
                        {
                            groupIndex++;
                            inGroup = 0;
                            continue;
                        }
                        if (row++ == wanted)
                        {
                            // A fresh cell bound to the item stands in for the cell the list would
                            // show on a device.
                            var cell = list.ItemTemplate?.CreateContent() as Cell ?? new TextCell();
                            cell.BindingContext = item;
                            if (list.IsGroupingEnabled)
                                list.NotifyRowTapped(groupIndex, inGroup, cell);
                            else
                                list.NotifyRowTapped(wanted, cell);
                            return true;
                        }
                        inGroup++;
                    }
                    throw new ArgumentException("no row " + value);
            }
            return false;
        }
    }
}
