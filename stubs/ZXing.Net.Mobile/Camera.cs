// Stand-in for the phone's camera: a frame is the binary PGM image (P5, 8-bit grey) named by the
// environment variable PELTEMEX_CAMERA_IMAGE; ZXing.Net decodes the code it shows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ZXing.Mobile
{
    static class Camera
    {
        // Reads one frame and decodes it; null when there is no image or no code in it.
        public static Result Read(IList<BarcodeFormat> formats)
        {
            var path = Environment.GetEnvironmentVariable("PELTEMEX_CAMERA_IMAGE");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;
            var pgm = File.ReadAllBytes(path);

            int pos = 0;
            string Token()
            {
                while (char.IsWhiteSpace((char)pgm[pos]) || pgm[pos] == '#')
                    if (pgm[pos] == '#') while (pgm[pos] != '\n') pos++; else pos++;
                int start = pos;
                while (!char.IsWhiteSpace((char)pgm[pos])) pos++;
                return Encoding.ASCII.GetString(pgm, start, pos - start);
            }
            if (Token() != "P5")
                throw new InvalidDataException("Caméra : l'image n'est pas un PGM binaire (P5) : " + path);
            int width = int.Parse(Token()), height = int.Parse(Token());
            Token(); // valeur maximale, 255
            pos++;
            var pixels = new byte[width * height];
            Array.Copy(pgm, pos, pixels, 0, pixels.Length);

            var reader = new BarcodeReaderGeneric();
            reader.Options.TryHarder = true;
            if (formats != null && formats.Count > 0)
                reader.Options.PossibleFormats = formats;
            return reader.Decode(new RGBLuminanceSource(pixels, width, height, RGBLuminanceSource.BitmapFormat.Gray8));
        }
    }
}
