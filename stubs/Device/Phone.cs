// Stand-in for the phone and its screen: starts the app's MainActivity as Android does, shows the page on screen
// as text and takes the user's taps, pulls and Back key from the console. No layout, colours or drawing.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Dravetec.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    static class Screen
    {
        static MainActivity activity;
        static Page shown;
        static readonly List<KeyValuePair<string, Action>> taps = new List<KeyValuePair<string, Action>>();

        static void Main()
        {
            Console.WriteLine("Commands: tap <number or text>, refresh, back, look, quit");
            OnMainThread(() =>
            {
                MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Screen), Page.AlertSignalName, (page, alert) =>
                {
                    Console.WriteLine($"Alert: {alert.Title}: {alert.Message} [{alert.Cancel}]");
                    // Every alert is answered false at once, as if its cancel button were pressed,
                    // while a phone waits for the user to choose.
                    alert.SetResult(false);
                });
                activity = new MainActivity();
                activity.PerformCreate(null);
            });
            for (string line; !activity.IsFinishing && (line = Console.ReadLine()) != null;)
            {
                var words = line.Trim().Split(new[] { ' ' }, 2);
                var argument = words.Length > 1 ? words[1].Trim() : "";
                switch (words[0])
                {
                    case "tap":
                        OnMainThread(() =>
                        {
                            var tap = taps.Where((t, i) => argument == (i + 1).ToString() || t.Key.StartsWith(argument, StringComparison.OrdinalIgnoreCase)).ToList();
                            if (tap.Count == 0 || argument == "")
                                Console.WriteLine("Nothing to tap: " + argument);
                            else
                                tap[0].Value();
                        });
                        break;
                    case "refresh":
                        OnMainThread(() =>
                        {
                            // Only lists with pull-to-refresh enabled are refreshed, as a pull
                            // would on a phone, but every such list on the page is refreshed at
                            // once.
                            foreach (var list in Descendants(shown).OfType<ListView>().Where(l => l.IsPullToRefreshEnabled))
                                ((IListViewController)list).SendRefreshing();
                        });
                        break;
                    case "back":
                        OnMainThread(activity.OnBackPressed);
                        break;
                    case "look":
                        OnMainThread(() => { });
                        break;
                    case "quit":
                        Environment.Exit(0);
                        break;
                    default:
                        Console.WriteLine("Unknown command: " + line);
                        continue;
                }
            }
            Environment.Exit(0);
        }

        // Runs the work on the app's main thread, then shows the screen as it is after it.
        static void OnMainThread(Action work)
        {
            Looper.MainLooper.Send(_ =>
            {
                work();
                if (!activity.IsFinishing)
                    Show();
            }, null);
        }

        static void Show()
        {
            var page = Application.Current.MainPage;
            page.IsPlatformEnabled = true;
            while (page is IPageContainer<Page> container)
                page = container.CurrentPage;
            if (page != shown)
            {
                shown?.SendDisappearing();
                shown = page;
                page.IsPlatformEnabled = true;
                page.SendAppearing();
            }

            // As a renderer does, the list's rows are made before the screen is drawn.
            Lines(page);
            Console.WriteLine("----------------------------------------");
            foreach (var line in Lines(page))
                Console.WriteLine(line);
        }

        static List<string> Lines(Page page)
        {
            taps.Clear();
            var lines = new List<string>();
            if (NavigationPage.GetHasNavigationBar(page))
            {
                lines.Add("# " + page.Title);
                foreach (var item in page.ToolbarItems)
                    lines.Add(Tap(item.Text ?? (item.IconImageSource as FileImageSource)?.File, ((IMenuItemController)item).Activate));
            }
            foreach (var element in Descendants(page))
            {
                switch (element)
                {
                    case Label label:
                        lines.Add(label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text);
                        break;
                    case Button button:
                        lines.Add(Tap(button.Text, ((IButtonController)button).SendClicked));
                        break;
                    case Image image when image.Source != null:
                        lines.Add("Image: " + ((image.Source as FileImageSource)?.File ?? "a picture from a stream"));
                        break;
                    case WebView web:
                        lines.Add("Web: " + (web.Source as HtmlWebViewSource)?.Html);
                        break;
                    case ListView list when list.IsRefreshing:
                        lines.Add("(refreshing)");
                        break;
                }
            }
            return lines;
        }

        static string Tap(string text, Action action)
        {
            taps.Add(new KeyValuePair<string, Action>(text ?? "", action));
            return $"[{taps.Count}] {text}";
        }

        // The visible elements in the order they are drawn; a list's rows come from its template and items.
        static IEnumerable<Element> Descendants(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                yield break;
            yield return element;
            // Only ViewCell rows are shown; text and image cells, which a phone would draw, are
            // left out.
            var children = element is ListView list
                ? ((ITemplatedItemsView<Cell>)list).TemplatedItems.OfType<ViewCell>().Select(cell => (Element)cell.View)
                : ((IElementController)element).LogicalChildren;
            foreach (var child in children.ToList())
                foreach (var descendant in Descendants(child))
                    yield return descendant;
        }
    }
}
