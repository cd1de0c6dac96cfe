// Stand-in for the phone (host platform): draws the app's visible views as text and finds the views commands name.
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace DevSesh.Device;

// A view drawn on the screen; List/Item when it stands in a list's item
sealed record Shown(Element View, string Name, string Text, ItemsView List, object Item);

sealed class TextScreen
{
    #region Drawing
    static readonly Assembly app = typeof(MauiProgram).Assembly;
    static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> realized = new(); // item views, kept until the list is reset
    readonly StringBuilder text = new();
    readonly Dictionary<Element, string> names = new();
    public readonly List<Shown> Views = new(); // what commands can reach (the topmost layer only)
    bool collect;

    public void Line(string line) => text.AppendLine(line);
    public override string ToString() => text.ToString().TrimEnd();

    // Draws root and its visible views; collect = commands act on this layer
    public void Draw(Element root, string heading, bool collect)
    {
        this.collect = collect;
        if (collect) Views.Clear();
        Line(heading);
        if (root != null) Walk(root, 1, null, null);
    }

    // A menu entry (flyout item) commands can tap
    public void Entry(Element item, string title) { Line("  [" + title + "]"); Views.Add(new Shown(item, null, title, null, null)); }

    void Walk(Element e, int depth, ItemsView list, object item)
    {
        if (e is VisualElement { IsVisible: false }) return;
        for (var t = e.GetType(); t != null && t.Assembly == app; t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (!f.Name.Contains('<') && typeof(Element).IsAssignableFrom(f.FieldType) && f.GetValue(e) is Element named) names.TryAdd(named, f.Name);
        names.TryGetValue(e, out string name);
        string what = Describe(e);
        if (what != null)
        {
            text.Append(' ', depth * 2).Append(what).AppendLine(name == null ? "" : "   #" + name);
            depth++;
        }
        if (collect) Views.Add(new Shown(e, name, TextOf(e), list, item));
        if (IsField(e))
        {
            // a material field: its own line, then only its visible message labels
            foreach (var label in e.GetVisualTreeDescendants().OfType<Label>().Where(l => l.IsVisible && !string.IsNullOrEmpty(l.Text) && l.Text != Prop(e, "Title") as string))
                Walk(label, depth, list, item);
            return;
        }
        if (e is ItemsView items) { Items(items, depth); return; }
        foreach (var child in ((IVisualTreeElement)e).GetVisualChildren().OfType<Element>()) Walk(child, depth, list, item);
    }

    // List items drawn through their ItemTemplate with the item as BindingContext
    void Items(ItemsView list, int depth)
    {
        var source = list.ItemsSource?.Cast<object>().ToList() ?? [];
        if (source.Count == 0)
        {
            if (list.EmptyView != null) text.Append(' ', depth * 2).AppendLine("\"" + list.EmptyView + "\"");
            return;
        }
        var views = realized.GetValue(list, Cells);
        for (int n = 0; n < source.Count; n++)
        {
            object item = source[n];
            var template = list.ItemTemplate;
            bool selected = list is SelectableItemsView s && s.SelectedItem == item;
            text.Append(' ', depth * 2).AppendLine($"- item {n + 1}" + (selected ? " (selected)" : "") + (template == null ? ": " + item : ""));
            if (!views.TryGetValue(item, out View view) && template != null)
            {
                views[item] = view = (View)template.CreateContent();
                view.BindingContext = item;
                view.Parent = list;
            }
            // "item N" taps the item itself
            if (collect) Views.Add(new Shown((Element)view ?? list, null, $"item {n + 1}", list, item));
            if (view != null) Walk(view, depth + 1, list, item);
        }
    }

    // As a phone's list does, item views are made again when ItemsSource is set anew
    static Dictionary<object, View> Cells(ItemsView list)
    {
        var views = new Dictionary<object, View>(ReferenceEqualityComparer.Instance);
        list.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(ItemsView.ItemsSource)) views.Clear(); };
        return views;
    }

    static string Describe(Element e) => e switch
    {
        _ when IsField(e) => $"{e.GetType().Name} \"{Prop(e, "Title")}\": {Value(Prop(e, "Text") ?? Prop(e, "Date") ?? Prop(e, "Time"))}",
        Label l => string.IsNullOrEmpty(TextOf(l)) ? null : "\"" + TextOf(l) + "\"" + (Tappable(l) ? " (tap)" : ""),
        Button b => "[" + b.Text + "]" + (b.IsEnabled ? "" : " (disabled)"),
        Entry en => $"Entry \"{en.Placeholder}\": {en.Text}",
        Editor ed => $"Editor \"{ed.Placeholder}\": {ed.Text}",
        Picker p => $"Picker \"{p.Title}\": {p.SelectedItem ?? "(none)"}   options: {string.Join(" | ", p.Items)}",
        CheckBox c => c.IsChecked ? "[x] checkbox" : "[ ] checkbox",
        Slider s => $"Slider {s.Value:0.###} ({s.Minimum}..{s.Maximum})",
        DatePicker d => "DatePicker " + Value(d.Date),
        TimePicker t => "TimePicker " + Value(t.Time),
        Image i => "Image " + Source(i.Source) + (Tappable(i) ? " (tap)" : ""),
        ActivityIndicator { IsRunning: true } => "(busy)",
        ItemsView list => $"List ({list.ItemsSource?.Cast<object>().Count() ?? 0} items)",
        View v when Tappable(v) => "(tap area" + ((v.BackgroundColor ?? (v.Background as SolidColorBrush)?.Color) is Color c ? " " + c.ToArgbHex() : "") + ")",
        _ => null,
    };

    static string TextOf(Element e) => e switch
    {
        _ when IsField(e) => Prop(e, "Title") as string,
        Label l => l.Text,
        Button b => b.Text,
        Entry en => en.Placeholder,
        Editor ed => ed.Placeholder,
        Picker p => p.Title,
        _ => null,
    };
    #endregion

    #region Helpers
    // UraniumUI material fields: Grids with a Title and a public Text/Date/Time
    public static bool IsField(Element e) => e is Layout && e.GetType().Namespace?.StartsWith("UraniumUI") == true && e.GetType().GetProperty("Title") != null;
    public static object Prop(object o, string name) => o.GetType().GetProperty(name)?.GetValue(o);
    static bool Tappable(View v) => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
    static string Value(object v) => v switch { DateTime d => d.ToString("yyyy-MM-dd"), TimeSpan t => t.ToString(@"hh\:mm"), null => "", _ => v.ToString() };
    static string Source(ImageSource s) => s switch
    {
        FileImageSource { File.Length: > 0 } f => f.File,
        StreamImageSource => "(picture)",
        null or FileImageSource => "(none)",
        _ => s.ToString(),
    };

    // By x:Name first, then by visible text (case-insensitive)
    public Shown Find(string query, Func<Element, bool> kind = null)
    {
        query = query.Trim();
        var candidates = Views.Where(v => kind == null || kind(v.View)).ToList();
        return candidates.FirstOrDefault(v => string.Equals(v.Name, query, StringComparison.OrdinalIgnoreCase))
            ?? candidates.FirstOrDefault(v => string.Equals(v.Text?.Trim(), query, StringComparison.OrdinalIgnoreCase));
    }

    // "name words rest": the longest leading words that name a view of that kind; the rest is the value
    public (Shown, string) FindPrefix(string words, Func<Element, bool> kind)
    {
        string[] parts = words.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        for (int n = parts.Length; n > 0; n--)
            if (Find(string.Join(' ', parts[..n]), kind) is Shown found) return (found, string.Join(' ', parts[n..]));
        return (null, null);
    }
    #endregion
}
