// Stand-in for ZintNet (not served): it checks the data as Zint would and hands the drawing on to ZXing.Net (encoding)
// and SkiaSharp (painting). ZXing.Net cannot encode GS1 DataBar, so DBARSTK is drawn as GS1-128 of the same data.
using SkiaSharp;
using System;
using System.Text.RegularExpressions;
using ZXing;
using ZXing.Common;

namespace ZintNet
{
    public enum Symbology
    {
        DBARSTK,
        PDF417
    }

    public class ZintNetDLLException : Exception
    {
        public ZintNetDLLException(string message)
            : base(message)
        {
        }
    }

    public class ZintNetLib
    {
        private static readonly Regex Gs1Data = new Regex(@"^(\[\d{2,4}\][\x21-\x5A\x5F\x61-\x7A]+)+$");
        private BitMatrix _matrix;

        public Symbology Symbology { get; private set; }

        public int DatabarExpandedSegments { get; set; }

        public float ElementXDimension { get; set; } = 1;

        public float Multiplier { get; set; } = 1;

        public SKColor BarcodeColor { get; set; } = SKColors.Black;

        public float BarcodeHeight { get; set; } = 50;

        public bool TextVisible { get; set; }

        public void CreateBarcode(Symbology symbology, string data)
        {
            Symbology = symbology;
            var writer = new BarcodeWriterGeneric { Options = new EncodingOptions { Margin = 0, PureBarcode = true } };
            if (symbology == Symbology.PDF417)
            {
                writer.Format = BarcodeFormat.PDF_417;
            }
            else
            {
                if (string.IsNullOrEmpty(data) || !Gs1Data.IsMatch(data))
                    throw new ZintNetDLLException("Invalid GS1 data: " + data);
                // Each element is "[AI]value"; FNC1 separates the elements.
                data = Regex.Replace(data.Substring(1), @"\[(\d{2,4})\]", "\u00f1$1").Replace("]", string.Empty);
                writer.Format = BarcodeFormat.CODE_128;
                writer.Options.GS1Format = true;
                // GS1 DataBar Stacked prints more than one row, but the GS1-128 drawn in its place
                // is a single row stretched over BarcodeHeight.
                writer.Options.Height = 1;
            }
            try
            {
                _matrix = writer.Encode(data);
            }
            catch (ArgumentException ex)
            {
                throw new ZintNetDLLException(ex.Message);
            }
        }

        /// <summary>The size the symbol takes when drawn, in pixels.</summary>
        public SKSize SymbolSize(SKCanvas canvas)
        {
            return new SKSize(_matrix.Width * ElementXDimension * Multiplier, BarcodeHeight * Multiplier);
        }

        public void DrawBarcode(SKCanvas canvas, SKPoint position)
        {
            var module = ElementXDimension * Multiplier;
            var rowHeight = BarcodeHeight * Multiplier / _matrix.Height;
            using (var paint = new SKPaint { Color = BarcodeColor, Style = SKPaintStyle.Fill })
            {
                for (var y = 0; y < _matrix.Height; y++)
                    for (var x = 0; x < _matrix.Width; x++)
                        if (_matrix[x, y])
                            canvas.DrawRect(position.X + x * module, position.Y + y * rowHeight, module, rowHeight, paint);
            }
        }
    }
}
