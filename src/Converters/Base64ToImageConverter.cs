/*
 * Turns a Base64 string from a binding into an image source for display, in one direction only;
 * anything else gives null.
 */
using Microsoft.Maui.Controls;
using System;
using System.Globalization;
using System.IO;

namespace PetRescueAPP.Converters
{
    public class Base64ToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Verifica se o valor é uma string (Base64)
            if (value is string base64String && !string.IsNullOrEmpty(base64String))
            {
                try
                {
                    // Converte Base64 para Stream
                    byte[] imageBytes = System.Convert.FromBase64String(base64String);
                    // The bytes are decoded once, but the factory builds a fresh stream each time
                    // it is called, so the image can be reloaded.
                    return ImageSource.FromStream(() => new MemoryStream(imageBytes));
                }
                catch (Exception ex)
                {
                    // Bad Base64 throws here. It is logged and gives null, so the view shows no
                    // image instead of failing the binding.
                    Console.WriteLine($"Erro ao decodificar imagem base64: {ex.Message}");
                    return null;
                }
            }

            // Se for null ou tipo desconhecido, retorna null
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported.
            throw new NotSupportedException();
        }
    }
}
