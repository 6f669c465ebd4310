// Stand-in for the Android phone (stubs/Phone): the screen as text. The current page's title and
// toolbar items, then in order its labels, entries and editors (by x:Name), picker, buttons and list
// rows (drawn through the page's own item template and bindings).
using System.Text;

namespace PhoneStandIn;

internal static class ScreenText
{
    /// <summary>The elements below the root, in the order they stand on the screen.</summary>
    public static IEnumerable<Element> Elements(Element root) =>
        ((IVisualTreeElement)root).GetVisualChildren().OfType<Element>().SelectMany(child => Elements(child).Prepend(child));

    public static string Render(Page page)
    {
        var screen = new StringBuilder($"== {page.GetType().Name}{(string.IsNullOrEmpty(page.Title) ? "" : ": " + page.Title)} ==\n");
        foreach (var item in page.ToolbarItems)
            screen.AppendLine($"  toolbar: {{{item.Text}}}");
        foreach (var element in Elements(page))
        {
            string line = element switch
            {
                Label label => "label: " + Text(label),
                InputView input => $"{input.StyleId}: " +
                                   (input is Entry { IsPassword: true } ? new string('*', input.Text?.Length ?? 0) : input.Text),
                Picker picker => $"{picker.StyleId}: {(picker.SelectedIndex < 0 ? "-" : picker.Items[picker.SelectedIndex])}" +
                                 $" ({string.Join(", ", picker.Items.Select((shown, index) => $"{index} {shown}"))})",
                Button button => $"button: [{button.Text}]",
                CollectionView list => Rows(list),
                _ => null
            };
            if (line != null)
                screen.AppendLine("  " + line.TrimEnd().Replace("\n", "\n    "));
        }
        return screen.ToString();
    }

    private static string Text(Label label) =>
        label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(span => span.Text)) : label.Text;

    private static string Rows(CollectionView list)
    {
        var rows = new StringBuilder("list:");
        foreach (var item in list.ItemsSource ?? Array.Empty<object>())
        {
            var row = (View)list.ItemTemplate.CreateContent();
            row.BindingContext = item;
            var parts = Elements(row).Select(element => element switch
            {
                Label label => Text(label),
                Image { Source: not null } => "[foto]",
                _ => null
            }).Where(part => !string.IsNullOrEmpty(part));
            rows.Append("\n    - " + string.Join(" | ", parts));
        }
        return rows.ToString();
    }
}
