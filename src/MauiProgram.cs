/*
 * Builds the MAUI application host with App as its root type, and registers two bundled font files
 * under short aliases before returning the built app.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Hosting;

namespace PetRescueAPP;

public static class MauiProgram
{
	public static MauiApp CreateMauiApp()
	{
		var builder = MauiApp.CreateBuilder();
		builder
			.UseMauiApp<App>()
			.ConfigureFonts(fonts =>
			{
				fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
				fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
			});

		return builder.Build();
	}
}
