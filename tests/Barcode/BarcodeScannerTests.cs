using System;
using System.IO;
using System.Linq;
using DravaVo.Features.BarcodeScanner.ViewModels;
using DravaVo.Features.BarcodeScanner.Views;
using DravaVo.Features.ShoppingList.Views;
using SkiaSharp;
using Tests.ShoppingList;
using Xamarin.Forms;
using Xamarin.Forms.Extensions.Svg;
using Xunit;
using ZXing;
using ZXing.Common;
using ZXing.Net.Mobile.Forms;

namespace Tests.Barcode
{
    public class BarcodeScannerTests
    {
        /// <summary>
        /// The random suffix keeps this list apart from lists left by other runs, and the first
        /// test checks that the scanner carries exactly this name.
        /// </summary>
        private readonly string _name = "Scan " + Guid.NewGuid().ToString("N");

        public BarcodeScannerTests()
        {
            Screen.Start();
        }

        /// <summary>Holds a picture of the code, drawn as EAN-13, in front of the scanner's camera.</summary>
        private static void Scan(BarcodeScannerPage page, string code)
        {
            // The 20-module margin leaves a blank border around the bars so the reader can find
            // the code; every test passes a 13-digit code.
            var matrix = new BarcodeWriterGeneric { Format = BarcodeFormat.EAN_13, Options = new EncodingOptions { Width = 400, Height = 120, Margin = 20 } }.Encode(code);
            // The file is named after the code, so scanning the same code again overwrites the
            // earlier picture.
            var file = Path.Combine(Path.GetTempPath(), code + ".png");
            using (var bitmap = new SKBitmap(matrix.Width, matrix.Height))
            {
                // A set module in the matrix is a bar and becomes black; every other pixel is
                // white.
                for (var x = 0; x < matrix.Width; x++)
                    for (var y = 0; y < matrix.Height; y++)
                        bitmap.SetPixel(x, y, matrix[x, y] ? SKColors.Black : SKColors.White);
                using (var png = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100))
                    File.WriteAllBytes(file, png.ToArray());
            }
            // The scan runs on the main thread, and the decoded text must equal the code before
            // any popup is answered.
            Screen.OnMain(() => Assert.Equal(code, page.FindByName<ZXingScannerView>("scanView").Scan(file).Text));
        }

        /// <summary>
        /// True once no scanner page is left on the modal stack.
        /// </summary>
        private static bool Closed() => !Shell.Current.Navigation.ModalStack.Any(p => p is BarcodeScannerPage);

        [Fact]
        public void ProductScannedFromAListIsNamedWithItsPriceAndPutOnThatList()
        {
            var list = Screen.CreateList(_name);
            var listPage = Screen.Show(new ShoppingListPage(list), modal: false);
            var icon = Screen.All(listPage).OfType<SvgImage>().Single(i => i.Source == "barcode_scanner.svg");
            Screen.OnMain(() => icon.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(icon));
            // The tap opens the scanner asynchronously, so its page is polled for on the modal
            // stack.
            Assert.True(Wait.For(() => Shell.Current.Navigation.ModalStack.LastOrDefault() is BarcodeScannerPage));
            var scanner = (BarcodeScannerPage)Shell.Current.Navigation.ModalStack.Last();
            Assert.Equal(_name, ((BarcodeScannerPageViewModel)scanner.BindingContext).ShoppingListName);

            Scan(scanner, "4001234500041");
            Screen.Answer("Kaffee Crema\r\nPreis: € 9,99", "Auf die Einkaufsliste");
            // Both conditions must hold together: the entry is on the list and the scanner has
            // closed.
            Assert.True(Wait.For(() => list.Entries.Count == 1 && Closed()));
            Assert.Equal("Kaffee Crema\r\nPreis: € 9,99", list.Entries[0].Text);
        }

        [Fact]
        public void ProductOnlyInTheGtinDatabaseIsNamedFromThere()
        {
            var scanner = Screen.Show(new BarcodeScannerPage());
            Scan(scanner, "4001234500034");
            // Answering with the cancel button must still close the scanner.
            Screen.Answer("Müsli Nuss-Mix", "Abbrechen");
            Assert.True(Wait.For(Closed));
        }

        [Fact]
        public void UnknownCodeSaysNoProductWasFound()
        {
            var scanner = Screen.Show(new BarcodeScannerPage());
            Scan(scanner, "4001234599991");
            Screen.Answer("Zu diesem Barcode wurde kein Produkt gefunden.", "OK");
            Assert.True(Wait.For(Closed));
        }
    }
}
