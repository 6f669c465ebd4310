// Stand-in for the Android phone (stubs/Phone): the platform's handlers, reduced to what gives each
// element its MauiContext (alerts, dispatcher, services) and answers the commands the app sends.
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Handlers;

namespace PhoneStandIn;

internal sealed class StubElementHandler : ElementHandler<IElement, object>
{
    public StubElementHandler(IMauiContext context, CommandMapper commands = null)
        : base(new PropertyMapper<IElement, IElementHandler>(), commands)
    {
        SetMauiContext(context);
    }

    protected override object CreatePlatformElement() => new object();
}

internal sealed class StubViewHandler : ViewHandler<IView, object>
{
    public StubViewHandler(IMauiContext context) : base(new PropertyMapper<IView, IViewHandler>())
    {
        SetMauiContext(context);
    }

    protected override object CreatePlatformView() => new object();
}

/// <summary>The app's services, with the phone's own alert dialog under the key MAUI looks it up by.</summary>
internal sealed class PhoneServices(IServiceProvider app, Func<Page, AlertArguments, Task<bool>> alert) : IKeyedServiceProvider
{
    private const string AlertKey = "Microsoft.Maui.Controls.DisplayAlert";

    public object GetService(Type serviceType) => app.GetService(serviceType);

    public object GetKeyedService(Type serviceType, object serviceKey) =>
        AlertKey.Equals(serviceKey) && serviceType == alert.GetType() ? alert : ((IKeyedServiceProvider)app).GetKeyedService(serviceType, serviceKey);

    public object GetRequiredKeyedService(Type serviceType, object serviceKey) =>
        GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service {serviceType} under {serviceKey}.");
}
