// Stand-in for the native id3Bioseal library (see common.h): the barcode reader. stb_image
// decodes the image (PNG, JPEG, BMP, PGM) and zxing-cpp reads QR Code, DataMatrix, Aztec or PDF417.
#include "common.h"
#define ZX_USE_UTF8
#include <ZXing/ReadBarcode.h>
#include <stb/stb_image.h>

struct BarcodeReader { std::string output; };

LIFECYCLE(id3BiosealBarcodeReader, BarcodeReader)

API int id3BiosealBarcodeReader_GetOutputData(void* h, char* buf, int* size)
{
    HANDLE_OF(BarcodeReader, r, h);
    return outStr(r->output, buf, size);
}

API int id3BiosealBarcodeReader_Decode(void* h, const unsigned char* data, int size, BOOL32* result)
{
    HANDLE_OF(BarcodeReader, r, h);
    if (!data || size <= 0 || !result) return E_PARAM;
    int width, height, channels;
    unsigned char* pixels = stbi_load_from_memory(data, size, &width, &height, &channels, 1);
    if (!pixels) return E_FORMAT;
    ZXing::DecodeHints hints;
    hints.setFormats(ZXing::BarcodeFormat::QRCode | ZXing::BarcodeFormat::DataMatrix |
                     ZXing::BarcodeFormat::Aztec | ZXing::BarcodeFormat::PDF417);
    ZXing::Result found = ZXing::ReadBarcode(ZXing::ImageView(pixels, width, height, ZXing::ImageFormat::Lum), hints);
    stbi_image_free(pixels);
    r->output.clear();
    if (found.isValid()) r->output.assign(found.bytes().begin(), found.bytes().end());
    *result = found.isValid();
    return 0;
}
