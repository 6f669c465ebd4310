// Stand-in for the Android phone (stubs/Phone): hosts PetRescueAPP as MAUI's Android platform does
// (MauiProgram.CreateMauiApp, App's window, the Shell's first page), on one UI thread, and lets a
// person or a test use it: type, tap, pick, scroll, back, and the screen as text. Camera, GPS and
// geocoder are not stood in.
using System.Reflection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using PetRescueAPP;

namespace PhoneStandIn;

public sealed class Phone
{
    private readonly UiThread _ui = new();
    private readonly DeviceServices _device;
    private readonly TextWriter _output;
    private readonly List<string> _alerts = new();
    private IMauiContext _context;
    private Window _window;

    /// <param name="folder">The phone's storage (secure storage, cache, app data); it lasts between launches.</param>
    /// <param name="output">Where alerts and the quit are told as they happen, if anywhere.</param>
    public Phone(string folder, TextWriter output = null)
    {
        _device = new DeviceServices(folder);
        _output = output;
    }

    /// <summary>Every alert shown so far, as "Title: message [button]".</summary>
    public IReadOnlyList<string> Alerts => _alerts;

    public bool QuitRequested { get; private set; }

    public Page CurrentPage => ((Shell)_window.Page).CurrentPage;

    public void Launch() => _ui.Run(() =>
    {
        DispatcherProvider.SetCurrent(_ui);
        _device.Install();
        var services = MauiProgram.CreateMauiApp().Services;
        _context = new MauiContext(new PhoneServices(services, ShowAlert));
        var app = (Application)services.GetRequiredService<IApplication>();
        app.Handler = new StubElementHandler(_context, new CommandMapper<IElement, IElementHandler> { ["Terminate"] = (_, _, _) => Quit() });
        _window = (Window)((IApplication)app).CreateWindow(new ActivationState(_context));
        _window.Handler = new StubElementHandler(_context);
        _window.DescendantAdded += (_, e) => Attach(e.Element);
        Attach(_window.Page);
        var shell = (Shell)_window.Page;
        ((IShellContentController)shell.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent();
    });

    /// <summary>Types into the Entry or Editor of that x:Name.</summary>
    public void Type(string name, string text) => _ui.Run(() => Named<InputView>(name).Text = text);

    public void Pick(string name, int index) => _ui.Run(() => Named<Picker>(name).SelectedIndex = index);

    /// <summary>The end of the page's list is reached.</summary>
    public void Scroll() => _ui.Run(() =>
        (ScreenText.Elements(CurrentPage).OfType<CollectionView>().FirstOrDefault() ?? throw new ArgumentException("This page has no list."))
            .SendRemainingItemsThresholdReached());

    public void Back() => _ui.Run(() => ((IWindow)_window).BackButtonClicked());

    /// <summary>Taps the button, toolbar item or tappable text that shows this text (whole, or else a part of it).</summary>
    public void Tap(string text) => _ui.Run(() =>
    {
        var targets = Tappables().ToList();
        var matches = targets.Where(target => target.Text?.Trim() == text).ToList();
        if (matches.Count == 0)
            matches = targets.Where(target => target.Text?.Contains(text) == true).ToList();
        if (matches.Count != 1)
            throw new ArgumentException(matches.Count == 0 ? $"Nothing to tap shows \"{text}\"." : $"\"{text}\" shows on {matches.Count} things.");
        matches[0].Tap();
    });

    public string Screen()
    {
        string text = null;
        _ui.Run(() => text = ScreenText.Render(CurrentPage));
        return text;
    }

    private IEnumerable<(string Text, Action Tap)> Tappables()
    {
        var page = CurrentPage;
        foreach (var element in ScreenText.Elements(page))
        {
            if (element is Button button)
                yield return (button.Text, () =>
                {
                    ((IButton)button).Pressed();
                    ((IButton)button).Released();
                    ((IButton)button).Clicked();
                });
            if (element is Label { FormattedText: not null } label)
                foreach (var span in label.FormattedText.Spans)
                    foreach (var recognizer in span.GestureRecognizers.OfType<TapGestureRecognizer>())
                        yield return (span.Text, () => SendTapped.Invoke(recognizer, [label, null]));
        }
        foreach (var item in page.ToolbarItems)
            yield return (item.Text, () => ((IMenuItemController)item).Activate());
    }

    // The platform's tap on a span goes through this internal member of MAUI's recognizer.
    private static readonly MethodInfo SendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic);

    private T Named<T>(string name) where T : Element =>
        CurrentPage.FindByName<T>(name) ?? throw new ArgumentException($"This page has no {typeof(T).Name} named {name}.");

    private void Attach(Element element)
    {
        foreach (var visual in ScreenText.Elements(element).Prepend(element).OfType<VisualElement>().Where(visual => visual.Handler == null))
            visual.Handler = new StubViewHandler(_context);
    }

    private Task<bool> ShowAlert(Page page, AlertArguments alert)
    {
        string line = $"{alert.Title}: {alert.Message} [{alert.Accept ?? alert.Cancel}]";
        _alerts.Add(line);
        _output?.WriteLine("ALERT " + line);
        return Task.FromResult(alert.Accept != null);
    }

    private void Quit()
    {
        QuitRequested = true;
        _output?.WriteLine("The app quit (Application.Quit).");
    }
}
