// A site added by scanning its QR code in NewSitePage, and the QRScanPage screen, with the
// camera stand-in showing QR codes made here by ZXing.Net's writer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using PelteMex.Models;
using PelteMex.Views;
using Xamarin.Forms;
using Xunit;
using ZXing;

namespace PelteMex.Tests
{
    public class QRScanTests : AppTest, IDisposable
    {
        /// <summary>
        /// Names the environment variable whose value is the path of the image the app reads as the
        /// camera.
        /// </summary>
        const string CameraVariable = "PELTEMEX_CAMERA_IMAGE";
        /// <summary>
        /// Compared exactly with the alert message, so any change in wording or accents fails the
        /// test.
        /// </summary>
        const string NotForThisApp = "Le QR-Code scanné n'est pas destiné à être utilisé par cette application";

        // The camera shows a QR code of this text (a binary PGM image, as the camera stand-in reads).
        void ShowOnCamera(string text)
        {
            // Encodes the text as a QR matrix sized 200 by 200 with a margin of 4.
            var matrix = new BarcodeWriterGeneric { Format = BarcodeFormat.QR_CODE, Options = { Width = 200, Height = 200, Margin = 4 } }.Encode(text);
            var pixels = new byte[matrix.Width * matrix.Height];
            // Dark modules become 0 and light ones 255, stored row by row at y * width + x; in a
            // 200-wide matrix, x = 3 and y = 2 land at index 403.
            for (int y = 0; y < matrix.Height; y++)
                for (int x = 0; x < matrix.Width; x++)
                    pixels[y * matrix.Width + x] = matrix[x, y] ? (byte)0 : (byte)255;
            var path = Path.Combine(DataFolder, "camera.pgm");
            // Writes the header "P5", the width and height, and the maximum 255, each ended by a
            // newline, then one raw byte per pixel.
            File.WriteAllBytes(path, Encoding.ASCII.GetBytes($"P5\n{matrix.Width} {matrix.Height}\n255\n").Concat(pixels).ToArray());
            // The variable is set only after the file is fully written, so the camera never points
            // at a partial image.
            Environment.SetEnvironmentVariable(CameraVariable, path);
        }

        /// <summary>
        /// Joins the marker and the fields with '|', encodes the result as UTF-8, then as Base64;
        /// SiteCode("X", "a|b") encodes "X|a|b".
        /// </summary>
        static string SiteCode(string check, string fields) => Convert.ToBase64String(Encoding.UTF8.GetBytes(check + "|" + fields));

        [Fact]
        public void NewSitePage_ScanSiteCode_FillsAndLocksFields_ThenSaves_OtherCodesRejected()
        {
            Start();
            TapFlyout("Gestion des sites");
            WaitUntil(() => CurrentPage is SitesPage, "Sites page shown");
            Tap(OnMain(() => CurrentPage.FindByName<ImageButton>("AddSiteButton")));
            WaitUntil(() => CurrentPage is NewSitePage, "New site page shown");
            var page = (NewSitePage)CurrentPage;
            T View<T>(string name) where T : Element => OnMain(() => page.FindByName<T>(name));
            // The entries are listed in the same order as the fields that follow the marker in a
            // site code.
            var entries = new[] { "NameEntry", "LoginEntry", "URLEntry", "ServerPortEntry", "AudioPortEntry", "CommandPortEntry" }.Select(View<Entry>).ToArray();
            var button = View<Button>("QRScanButton");
            // Name, login and URL empty; the ports show the view model's 0.
            var before = entries.Select(entry => OnMain(() => entry.Text)).ToArray();

            // Not Base64, then Base64 of ten fields with another marker.
            foreach (var other in new[] { "https://www.example.org/", SiteCode("AUTRECONF", "Cabinet|dupont|127.0.0.1|5000|5001|5002|0|0|0") })
            {
                ShowOnCamera(other);
                Tap(button);
                var alert = WaitForAlert();
                Assert.Equal(NotForThisApp, alert.Message);
                Answer(alert, true);
                // A rejected code must leave every entry's text exactly as it was before the scan.
                Assert.Equal(before, entries.Select(entry => OnMain(() => entry.Text)));
            }
            var form = (PelteMex.ViewModels.NewSiteViewModel)page.BindingContext;
            // Before any valid scan, the form's flags allow editing and show the properties.
            Assert.Equal((true, true, true), (form.CanEditName, form.CanEditProperties, form.ShowProperties));

            // Name locked, properties shown and locked.
            ShowOnCamera(SiteCode("VMIKSITECONF", "Cabinet|dupont|127.0.0.1|5000|5001|5002|0|1|0"));
            // The last three fields, 0|1|0, give CanEditName false, ShowProperties true and
            // CanEditProperties false, as the saved site shows below.
            Tap(button);
            var green = OnMain(() => (Color)Application.Current.Resources["SenaryColor"]);
            // The scan completes asynchronously, so the test waits for the button to take the
            // SenaryColor resource rather than checking at once.
            WaitUntil(() => button.BackgroundColor == green, "scan button green");
            Assert.Equal("\uF058", OnMain(() => View<FontImageSource>("QrScanButtonImage").Glyph));
            Assert.Equal(new[] { "Cabinet", "dupont", "127.0.0.1", "5000", "5001", "5002" }, entries.Select(entry => OnMain(() => entry.Text)));
            Assert.All(entries, entry => Assert.True(OnMain(() => entry.IsReadOnly && entry.IsVisible)));

            // The save button is found by its text among the page's descendants.
            Tap(OnMain(() => Descendants(page).OfType<Button>().First(b => b.Text == "Sauvegarder")));
            WaitUntil(() => CurrentPage is SitesPage, "back on the Sites page");
            // sites.conf holds a JSON list; Single asserts that exactly one site was written.
            var site = JsonConvert.DeserializeObject<List<Site>>(File.ReadAllText(Path.Combine(DataFolder, "sites.conf"))).Single();
            Assert.Equal(("Cabinet", "dupont", "127.0.0.1", 5000, 5001, 5002), (site.Name, site.Login, site.URL, site.ServerPort, site.AudioPort, site.CommandPort));
            // As the only site, it is saved active.
            Assert.Equal((false, true, false, true), (site.CanEditName, site.ShowProperties, site.CanEditProperties, site.IsActive));
        }

        [Fact]
        public void QRScanPage_ScanButton_OpensScanner_ShowsTextReadInAlertAndEntry()
        {
            Start();
            // No route opens it: pushed on the shell's navigation stack, which its own push needs.
            var page = OnMain(() => new QRScanPage());
            OnMain(() => CurrentShell.Navigation.PushAsync(page));
            WaitUntil(() => CurrentPage == page, "QRScanPage shown");
            Tap(OnMain(() => page.FindByName<Button>("BtnScan")));
            WaitUntil(() => CurrentPage is ZXing.Net.Mobile.Forms.ZXingScannerPage, "scanner page shown");
            // The image is set only once the scanner page is shown, so the scanner reads it after
            // opening.
            ShowOnCamera("Bonjour PelteMex");

            var alert = WaitForAlert();
            Assert.Equal(("Code scanné :", "Bonjour PelteMex"), (alert.Title, alert.Message));
            Answer(alert, true);
            Assert.Equal("Bonjour PelteMex", OnMain(() => page.FindByName<Entry>("txtBarcode").Text));
            // After the alert is answered, the scanner page closes and the test page is current
            // again.
            WaitUntil(() => CurrentPage == page, "scanner page closed");
        }

        void IDisposable.Dispose()
        {
            // Clears the variable before the base cleanup so later tests do not read this camera
            // image.
            Environment.SetEnvironmentVariable(CameraVariable, null);
            base.Dispose();
        }
    }
}
