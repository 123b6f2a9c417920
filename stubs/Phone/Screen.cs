// The phone stand-in (stubs/Phone): it plays the part of the native head project and the device.
// This file: what the screen shows. It finds the page on screen (the top modal page, else the main
// page, through navigation pages to their current page and through the side-menu page to its
// detail, or to its menu while open) and reads it as a person would: title, toolbar, labels,
// buttons, numbered fields, switches and pickers, list rows, map pins. Each thing that can be
// tapped is kept with the text it shows and what a tap on it does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;

namespace PhoneStandIn
{
    public sealed class Screen
    {
        /// <summary>Something on screen that a tap reaches, by the text (or picture name) it shows.</summary>
        public sealed record Target(string Text, Action Tap);

        public Page Page { get; private set; }
        public List<Page> Pages { get; private set; } = new();
        public List<string> Lines { get; } = new();
        public List<Target> Targets { get; } = new();
        public List<InputView> Fields { get; } = new();
        public List<Switch> Switches { get; } = new();
        public List<Picker> Pickers { get; } = new();
        public string Text => string.Join(Environment.NewLine, Lines);

        List<string> row;   // the parts of the list row being read, or null

        /// <summary>The pages on screen, from the outermost (the main or top modal page) to the one shown.</summary>
        public static List<Page> Chain(Application app)
        {
            var chain = new List<Page>();
            var page = app.MainPage?.Navigation.ModalStack.LastOrDefault() ?? app.MainPage;
            while (page != null && !chain.Contains(page))
            {
                chain.Add(page);
                page = page switch
                {
                    MasterDetailPage md => md.IsPresented ? md.Master : md.Detail,
                    IPageContainer<Page> container => container.CurrentPage,
                    _ => null,
                };
            }
            return chain;
        }

        /// <summary>Every page the app holds: the main page's and the modal pages' trees.</summary>
        public static IEnumerable<Page> AllPages(Application app)
        {
            var roots = new List<Page>();
            if (app.MainPage != null) roots.Add(app.MainPage);
            if (app.MainPage != null) roots.AddRange(app.MainPage.Navigation.ModalStack);
            var seen = new HashSet<Page>();
            var todo = new Stack<Page>(roots);
            while (todo.Count > 0)
            {
                var page = todo.Pop();
                if (page == null || !seen.Add(page)) continue;
                yield return page;
                switch (page)
                {
                    case MasterDetailPage md: todo.Push(md.Master); todo.Push(md.Detail); break;
                    case NavigationPage np: foreach (var p in np.Navigation.NavigationStack) todo.Push(p); break;
                    case IPageContainer<Page> c: todo.Push(c.CurrentPage); break;
                }
            }
        }

        /// <summary>Reads the screen; call on the UI thread.</summary>
        public static Screen Read(Application app)
        {
            var screen = new Screen();
            if (app?.MainPage == null) { screen.Lines.Add("(pantalla vacía)"); return screen; }
            screen.Pages = Chain(app);
            screen.Page = screen.Pages.Last();
            screen.Lines.Add($"== {screen.Page.Title} ==");
            foreach (var item in screen.Pages.SelectMany(p => p.ToolbarItems).Distinct())
            {
                var icon = FileName(item.IconImageSource);
                var shown = string.IsNullOrEmpty(item.Text) ? icon : icon == null ? item.Text : $"{item.Text} ({icon})";
                screen.Lines.Add("[barra] " + shown);
                Action tap = () => ((IMenuItemController)item).Activate();
                if (!string.IsNullOrEmpty(item.Text)) screen.Targets.Add(new Target(item.Text, tap));
                if (icon != null) screen.Targets.Add(new Target(icon, tap));
            }
            screen.Walk(screen.Page, null);
            return screen;
        }

        void Emit(string line, string text = null, Action tap = null)
        {
            if (row != null) row.Add(line); else Lines.Add(line);
            if (tap != null && !string.IsNullOrWhiteSpace(text)) Targets.Add(new Target(text.Trim(), tap));
        }

        void Walk(Element element, Action tap)
        {
            if (element is VisualElement visual && !visual.IsVisible) return;
            if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is { } gesture)
                tap = () => gesture.SendTapped(view);

            switch (element)
            {
                case Label label:
                    var text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                    if (!string.IsNullOrWhiteSpace(text)) Emit(text.Trim(), text, tap);
                    return;
                case Button button:
                    var caption = string.IsNullOrEmpty(button.Text) ? FileName(button.ImageSource) : button.Text;
                    Emit("[botón] " + caption + (button.IsEnabled ? "" : " (desactivado)"), caption,
                         () => { if (button.IsEnabled) button.SendClicked(); else Phone.Current?.Print($"[?] el botón {caption} está desactivado"); });
                    return;
                case ImageButton imageButton:
                    var source = FileName(imageButton.Source) ?? "(imagen)";
                    Emit("[botón-imagen] " + source, source, () => imageButton.SendClicked());
                    return;
                case Image image:
                    if (image.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                        Emit("[imagen] " + (FileName(image.Source) ?? "(imagen)"), FileName(image.Source), tap);
                    return;
                case InputView input when input is Entry || input is Editor || input is SearchBar:
                    Fields.Add(input);
                    var placeholder = input is Entry e ? e.Placeholder : input is Editor ed ? ed.Placeholder : ((SearchBar)input).Placeholder;
                    var value = input is Entry { IsPassword: true } && !string.IsNullOrEmpty(input.Text) ? new string('*', input.Text.Length) : input.Text;
                    var kind = input is SearchBar ? "búsqueda" : "campo";
                    Emit($"[{kind} {Fields.Count}] {placeholder}: {value}".Replace(" : ", ": "));
                    return;
                case Switch toggle:
                    Switches.Add(toggle);
                    Emit($"[interruptor {Switches.Count}] {(toggle.IsToggled ? "on" : "off")}");
                    return;
                case Picker picker:
                    Pickers.Add(picker);
                    var items = picker.ItemsSource != null ? picker.ItemsSource.Cast<object>().Select(o => picker.ItemDisplayBinding == null ? o?.ToString() : DisplayOf(picker, o)).ToList() : picker.Items.ToList();
                    var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < items.Count ? items[picker.SelectedIndex] : "(nada)";
                    Emit($"[selector {Pickers.Count}] {picker.Title}: {selected} {{{string.Join(" | ", items.Select((s, i) => $"{i}: {s}"))}}}".Replace(" : ", ": "));
                    return;
                case Map map:
                    foreach (var pin in map.Pins)
                        Emit(string.Format(CultureInfo.InvariantCulture, "[pin] {0} ({1}, {2})", pin.Label, pin.Position.Latitude, pin.Position.Longitude));
                    return;
                case WebView web:
                    Emit("[web] " + (web.Source is UrlWebViewSource url ? url.Url : "(html)"));
                    return;
                case ListView list:
                    WalkList(list, tap);
                    return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                Walk(child, tap);
        }

        void WalkList(ListView list, Action tap)
        {
            if (list.HeaderElement != null) Walk(list.HeaderElement, tap);
            else if (list.Header is string header) Emit(header);
            ITemplatedItemsList<Cell> items = list.TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < items.Count; g++)
                {
                    var group = items.GetGroup(g);
                    if (group.HeaderContent is TextCell groupCell && !string.IsNullOrEmpty(groupCell.Text)) Emit("[grupo] " + groupCell.Text);
                    for (int i = 0; i < group.Count; i++)
                    {
                        int gi = g, ii = i;
                        var cell = group[i];
                        WalkCell(cell, () => list.NotifyRowTapped(gi, ii, cell));
                    }
                }
            }
            else
            {
                for (int i = 0; i < items.Count; i++)
                {
                    int index = i;
                    var cell = items[i];
                    WalkCell(cell, () => list.NotifyRowTapped(index, cell));
                }
            }
            if (list.FooterElement != null) Walk(list.FooterElement, tap);
            else if (list.Footer is string footer) Emit(footer);
        }

        void WalkCell(Cell cell, Action tap)
        {
            var outer = row;
            row = new List<string>();
            switch (cell)
            {
                case ViewCell viewCell when viewCell.View != null:
                    Walk(viewCell.View, tap);
                    break;
                case TextCell textCell:
                    if (!string.IsNullOrEmpty(textCell.Text)) Emit(textCell.Text, textCell.Text, tap);
                    if (!string.IsNullOrEmpty(textCell.Detail)) Emit(textCell.Detail, textCell.Detail, tap);
                    break;
                case SwitchCell switchCell:
                    Emit($"{switchCell.Text}: {(switchCell.On ? "on" : "off")}", switchCell.Text, () => switchCell.On = !switchCell.On);
                    break;
            }
            var parts = row;
            row = outer;
            if (parts.Count > 0) Emit("[fila] " + string.Join(" | ", parts));
        }

        static string DisplayOf(Picker picker, object item)
        {
            // A picker shows each item through its display binding (a copy: a binding serves one target).
            if (!(picker.ItemDisplayBinding is Binding binding)) return item?.ToString();
            var probe = new Label { BindingContext = item };
            probe.SetBinding(Label.TextProperty, new Binding(binding.Path, BindingMode.OneWay, binding.Converter, binding.ConverterParameter, binding.StringFormat));
            return probe.Text;
        }

        /// <summary>The file name of a picture, as a person would name it ("filter_off.png").</summary>
        public static string FileName(ImageSource source) => source switch
        {
            FileImageSource file => file.File,
            UriImageSource uri => uri.Uri?.ToString(),
            null => null,
            _ => "(imagen)",
        };
    }
}
