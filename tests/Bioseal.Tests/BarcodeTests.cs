/*
 * Checks that BarcodeReader.Decode reports its three outcomes: true with the decoded bytes in
 * OutputData for a QR image, false for a readable image holding no barcode, and a BiosealException
 * with code InvalidInputFormat for bytes that are no image.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace galnerix.Bioseal.Tests
{
    public class BarcodeTests
    {
        [Fact]
        public void ReadsAQrCode()
        {
            using var reader = new BarcodeReader();
            Assert.True(reader.Decode(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "data", "qr.png"))));
            Assert.Equal("Bioseal test barcode", Encoding.UTF8.GetString(reader.OutputData));
        }

        [Fact]
        public void BlankImageHoldsNoBarcode()
        {
            // A 64 by 64 binary PGM header followed by 4096 bytes of 255, which is an all-white
            // image.
            byte[] blank = Encoding.ASCII.GetBytes("P5\n64 64\n255\n").Concat(Enumerable.Repeat((byte)255, 64 * 64)).ToArray();
            using var reader = new BarcodeReader();
            Assert.False(reader.Decode(blank));
        }

        [Fact]
        public void BytesThatAreNoImageFail()
        {
            using var reader = new BarcodeReader();
            var e = Assert.Throws<BiosealException>(() => reader.Decode(Encoding.ASCII.GetBytes("no image here")));
            Assert.Equal((int)BiosealError.InvalidInputFormat, e.HResult);
        }
    }
}
