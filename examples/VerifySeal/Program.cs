using System;
using System.IO;
using System.Linq;
using galnerix.Bioseal;

// Reads a seal (a text file, or an image holding its barcode), answers the resources it asks for
// from a folder by their names, verifies it, and prints the result and the payload.
if (args.Length < 2)
{
    Console.Error.WriteLine("usage: VerifySeal <seal file or image> <resource folder> [language]");
    return 2;
}
string folder = args[1], language = args.Length > 2 ? args[2] : null;

try
{
    byte[] sealData = File.ReadAllBytes(args[0]);
    try
    {
        using var reader = new BarcodeReader();
        if (!reader.Decode(sealData))
        {
            Console.Error.WriteLine("No barcode found in " + args[0]);
            return 1;
        }
        sealData = reader.OutputData;
    }
    catch (BiosealException e) when (e.HResult == (int)BiosealError.InvalidInputFormat)
    {
        // Not an image: the file holds the seal's text.
    }

    using var seal = new Bioseal();
    seal.ExternalResourceCallback = (context, resource) =>
    {
        string file = Directory.GetFiles(folder).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == resource.ResourceName);
        if (file == null)
        {
            return (int)BiosealError.ResourceNotFound;
        }
        resource.OutputData = File.ReadAllBytes(file);
        return 0;
    };
    VerificationResult result = seal.VerifyFromBuffer(sealData);

    Console.WriteLine("Signature verified:        " + result.VdsSignatureVerified);
    Console.WriteLine("CA certificate verified:   " + result.CaCertificateVerified);
    Console.WriteLine("Certification chain:       " + result.CertificationChainVerified);
    Console.WriteLine("Signing usage authorized:  " + result.SigningCertificateUsageAuthorized);
    Console.WriteLine("Not expired:               " + result.VdsNotExpired);
    Console.WriteLine("Governance:                " + result.GovernanceValid);
    Console.WriteLine();
    Console.WriteLine(seal.GetDocumentName(language));
    using Field payload = seal.Payload;
    foreach (Field field in payload)
    {
        Console.WriteLine($"  {field.GetLocalizedLabel(language)}: {field.GetLocalizedValue(language)}");
    }
    return 0;
}
catch (BiosealException e)
{
    Console.Error.WriteLine(e.Message);
    return 1;
}
