// Stand-in for the phone's screen and touch: prints the shown page as text and finds what a
// command names, by x:Name (any field of the page) or by visible text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace TextDevice
{
    static class Screen
    {
        /// <summary>The elements under element, in order, leaving out pages and, if asked, hidden subtrees.</summary>
        public static IEnumerable<Element> Descendants(Element element, bool visibleOnly = false) =>
            ((IElementController)element).LogicalChildren
                .Where(child => child is not Page && (!visibleOnly || child is not VisualElement { IsVisible: false }))
                .SelectMany(child => Descendants(child, visibleOnly).Prepend(child));

        static Dictionary<Element, string> Names(Page page)
        {
            var names = new Dictionary<Element, string>();
            for (var type = page.GetType(); type.Assembly != typeof(Page).Assembly; type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (field.GetValue(page) is Element element && !names.ContainsKey(element))
                        names[element] = field.Name;
            return names;
        }

        static bool Shown(Element element) =>
            element == null || element is Page || (element is not VisualElement { IsVisible: false } && Shown(element.Parent));

        static bool Tappable(Element element) =>
            element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        static string Text(Element element) => element switch
        {
            Label label => label.Text ?? label.FormattedText?.ToString(),
            Button button => button.Text,
            _ => null
        };

        public static void Print(List<Page> shown)
        {
            var page = shown.Last();
            foreach (var tabs in shown.OfType<TabbedPage>())
                Console.WriteLine("Tabs: " + string.Join(" | ", tabs.Children.Select(tab => tab == tabs.CurrentPage ? "*" + tab.Title + "*" : tab.Title)));
            Console.WriteLine("Page " + page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : ": " + page.Title));
            var names = Names(page);
            PrintChildren(page, names, 1);
        }

        static void PrintChildren(Element parent, Dictionary<Element, string> names, int depth)
        {
            foreach (var child in ((IElementController)parent).LogicalChildren)
            {
                if (child is Page || child is VisualElement { IsVisible: false })
                    continue;
                names.TryGetValue(child, out var name);
                var line = Describe(child, name);
                if (line != null)
                    Console.WriteLine(new string(' ', 2 * depth) + line);
                if (child is ListView list)
                    PrintRows(list, depth + 1);
                PrintChildren(child, names, line == null ? depth : depth + 1);
            }
        }

        static string Describe(Element element, string name)
        {
            string label = name == null ? "" : " " + name;
            switch (element)
            {
                case Label text:
                    return "Label" + label + ": " + Text(text)?.Replace("\n", "\\n") + (Tappable(text) ? " (tap)" : "");
                case Button button:
                    return "[Button" + label + ": " + button.Text + "]";
                case SearchBar search:
                    return "SearchBar" + label + ": " + search.Text;
                case InputView input:
                    return input.GetType().Name + label + ": " + input.Text;
                case DatePicker date:
                    return "DatePicker" + label + ": " + date.Date.ToString("yyyy-MM-dd");
                case Picker picker:
                    return "Picker" + label + ": " + picker.SelectedItem;
                case ProgressBar progress:
                    return "ProgressBar" + label + ": " + progress.Progress.ToString("0.00");
                case ListView:
                    return "ListView" + label + ":";
                case Image { Source: FileImageSource file }:
                    return "Image" + label + ": " + file.File;
                case View view when Tappable(view):
                    return view.GetType().Name + label + " (tap)";
                case View view when name != null:
                    return view.GetType().Name + label;
                default:
                    return null;
            }
        }

        static void PrintRows(ListView list, int depth)
        {
            int row = 0;
            foreach (var item in list.ItemsSource ?? new object[0])
            {
                var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate;
                var cell = (Cell)template.CreateContent();
                cell.BindingContext = item;
                var texts = cell switch
                {
                    TextCell text => new[] { text.Text, text.Detail },
                    ViewCell view => Descendants(view.View, true).Prepend(view.View).Select(Text),
                    _ => new[] { item.ToString() }
                };
                Console.WriteLine(new string(' ', 2 * depth) + row++ + ": " + string.Join(" | ", texts.Where(text => !string.IsNullOrEmpty(text))));
            }
        }

        /// <summary>The shown element of page with this x:Name, or else the first one with this text.</summary>
        public static Element Find(Page page, string target)
        {
            var named = Names(page).FirstOrDefault(pair => pair.Value == target && Shown(pair.Key)).Key;
            if (named != null)
                return named;
            return Descendants(page, true).FirstOrDefault(element => Text(element) == target
                || (element as Entry)?.Placeholder == target || (element as SearchBar)?.Placeholder == target);
        }

        /// <summary>
        /// Taps a tab by its title, a Button, or the innermost view with a TapGestureRecognizer
        /// that holds the target.
        /// </summary>
        public static bool Tap(List<Page> shown, string target)
        {
            foreach (var tabs in shown.OfType<TabbedPage>())
                if (tabs.Children.FirstOrDefault(tab => tab.Title == target) is Page tab)
                {
                    tabs.CurrentPage = tab;
                    return true;
                }
            var page = shown.Last();
            for (var element = Find(page, target); element != null && element != page; element = element.Parent)
            {
                if (element is Button button)
                {
                    button.SendClicked();
                    return true;
                }
                if (Tappable(element))
                {
                    foreach (var recognizer in ((View)element).GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        recognizer.SendTapped((View)element);
                    return true;
                }
            }
            return false;
        }
    }
}
