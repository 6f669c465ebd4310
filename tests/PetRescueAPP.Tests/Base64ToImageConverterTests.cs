/*
 * Checks that Base64ToImageConverter turns a Base64 string into a StreamImageSource whose stream
 * yields exactly the decoded bytes, and that it returns null for empty or non-Base64 text.
 */
using System.Globalization;
using Microsoft.Maui.Controls;
using PetRescueAPP.Converters;
using Xunit;

namespace PetRescueAPP.Tests;

public class Base64ToImageConverterTests
{
    /// <summary>
    /// Calls Convert the way a binding would, with ImageSource as the target type, no parameter and
    /// the invariant culture.
    /// </summary>
    private static object Convert(string value) =>
        new Base64ToImageConverter().Convert(value, typeof(ImageSource), null, CultureInfo.InvariantCulture);

    [Fact]
    public async Task ValidBase64GivesAnImageOfItsBytes()
    {
        var source = Assert.IsType<StreamImageSource>(Convert(System.Convert.ToBase64String([1, 2, 3])));

        using var stream = await source.Stream(CancellationToken.None);
        using var bytes = new MemoryStream();
        await stream.CopyToAsync(bytes);
        Assert.Equal(new byte[] { 1, 2, 3 }, bytes.ToArray());
    }

    [Fact]
    public void EmptyAndInvalidGiveNoImage()
    {
        Assert.Null(Convert(""));
        Assert.Null(Convert("not base64!"));
    }
}
