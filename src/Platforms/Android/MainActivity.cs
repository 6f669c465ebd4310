/*
 * Android launcher activity that hosts the MAUI app and shows the splash theme at startup.
 */
using Android.App;
using Android.Content.PM;

namespace PetRescueAPP;

/// <summary>
/// The listed configuration changes, such as rotation, are handled by the running activity instead
/// of recreating it.
/// </summary>
[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
public class MainActivity : MauiAppCompatActivity
{
}
