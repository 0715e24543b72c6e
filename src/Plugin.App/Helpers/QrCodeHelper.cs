/*
 * Renders text as a QR code bitmap through QRCoder and System.Drawing, then re-encodes it as PNG
 * into a frozen WPF BitmapImage. The light modules take the application's Primary brush colour
 * when one is available.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using QRCoder;
using Color = System.Drawing.Color;

namespace Plugin.App.Helpers;

public static class QrCodeHelper
{
    public static BitmapImage GenerateQrCode(string text)
    {
        using var qrGenerator = new QRCodeGenerator();
        // Error correction level Q keeps the code readable even when part of it is damaged or
        // covered.
        using var qrCodeData = qrGenerator.CreateQrCode(text, QRCodeGenerator.ECCLevel.Q);
        using var qrCode = new QRCode(qrCodeData);

        // Each module is drawn 20 pixels wide, with black dark modules and no quiet zone margin
        // around the symbol.
        using var qrCodeImage = qrCode.GetGraphic(20, Color.Black, GetLightColorOrDefault(), drawQuietZones: false);

        return ConvertBitmapToBitmapImage(qrCodeImage);
    }

    private static BitmapImage ConvertBitmapToBitmapImage(Bitmap bitmap)
    {
        using var memoryStream = new MemoryStream();
        // Position is reset after Save because BitmapImage reads from the stream's current
        // position.
        bitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
        memoryStream.Position = 0;

        var bitmapImage = new BitmapImage();
        bitmapImage.BeginInit();
        bitmapImage.StreamSource = memoryStream;
        // OnLoad decodes the whole image during EndInit, so the memory stream can be disposed when
        // the method returns.
        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
        bitmapImage.EndInit();
        bitmapImage.Freeze(); // Замораживаем для кросс-потокового использования
        return bitmapImage;
    }

    private static Color GetLightColorOrDefault()
    {
        try
        {
            // Any exception, or a Primary resource that is not a SolidColorBrush, falls back to
            // white.
            if (Application.Current?.Resources["Primary"] is SolidColorBrush brush)
            {
                var c = brush.Color;
                return Color.FromArgb(c.A, c.R, c.G, c.B);
            }
        }
        catch (Exception)
        {
            // Игнорируем и возвращаем белый
        }

        return Color.White;
    }
}
