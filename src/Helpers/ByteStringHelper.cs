/*
 * Turns image bytes, whether raw or held in a protobuf ByteString, into a frozen WPF BitmapImage.
 * It first re-encodes them as PNG through System.Drawing, then decodes that PNG. Null or empty
 * input, or any decode failure, gives null.
 */
using Google.Protobuf;

using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace AnalyzeUI.Engine.Helpers;

internal static class ByteStringHelper
{
    public static BitmapImage? LoadBitmapImage(ByteString byteString)
    {
        if (byteString == null || byteString.Length <= 0)
        {
            return null;
        }

        return LoadBitmapImage(byteString.Memory.ToArray());
    }

    public static BitmapImage? LoadBitmapImage(byte[] bytes)
    {
        if (bytes == null) return null;

        try
        {
            var imgPng = new MemoryStream();
            using (var stream = new MemoryStream(bytes))
            {
                using var bmp = new Bitmap(stream);
                bmp.Save(imgPng, ImageFormat.Png);
            }

            // Saving leaves the stream at its end; the decoder reads from the current position.
            imgPng.Position = 0;

            var bi = new BitmapImage();
            bi.BeginInit();
            bi.StreamSource = imgPng;
            bi.EndInit();
            // Freezing makes the image read-only, so it can be used from threads other than the
            // one that built it.
            bi.Freeze();

            return bi;
        }
        catch (Exception)
        {
        }

        return null;
    }
}
