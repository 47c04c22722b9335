/*
 * Builds signed seal texts and the resources needed to verify them, so tests can run Bioseal end
 * to end without files. The constructor makes a self-signed CA and a signing certificate issued
 * from it. Seal serialises a JSON message, appends 0x1F and the DER ECDSA signature of the
 * untampered body, and Base32-encodes the result. Answer returns a callback that serves the
 * manifest, both certificates and an optional CRL, and Verify wires these together on a new
 * Bioseal.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using galnerix.Bioseal;

namespace galnerix.Bioseal.Tests
{
    /// <summary>
    /// Makes what a seal test needs: a CA and a signing certificate (ECDSA P-256), a manifest, and
    /// seal texts `[PREFIX:]BASE32(MESSAGE 0x1F SIGNATURE)` signed with the signing key.
    /// </summary>
    public sealed class SealMaker
    {
        /// <summary>
        /// The default manifest's id matches the message's manifestId. Its fields cover each
        /// visibility condition, and it declares an Image extension on photo, which the default
        /// payload lacks.
        /// </summary>
        public const string Manifest = @"{""manifestId"": 1001, ""manifestVersion"": 2, ""languages"": [""en"", ""fr""],
            ""documentName"": {""en"": ""Residence permit"", ""fr"": ""Titre de séjour""},
            ""documentDescription"": {""en"": ""A test permit""},
            ""extensions"": {""photo"": {""type"": ""Image"", ""format"": ""png""}},
            ""fields"": {
                ""name"": {""type"": ""String"", ""label"": {""en"": ""Name"", ""fr"": ""Nom""}},
                ""birth"": {""type"": ""Date"", ""label"": {""en"": ""Birth date"", ""fr"": ""Date de naissance""}, ""visibility"": ""SignatureValidated""},
                ""sex"": {""label"": {""en"": ""Sex"", ""fr"": ""Sexe""}, ""values"": {""en"": {""F"": ""Female""}, ""fr"": {""F"": ""Femme""}}, ""visibility"": ""NotExpired""},
                ""pin"": {""visibility"": ""UserAuthenticated""},
                ""secret"": {""visibility"": ""Never""},
                ""photo"": {""type"": ""Binary"", ""extension"": ""photo""}}}";

        public readonly ECDsa CaKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        public readonly ECDsa Key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        public readonly X509Certificate2 Ca;
        /// <summary>
        /// Not readonly, so a test can swap in a certificate from Issue; Answer reads it at each
        /// request, so the swap reaches later verifications.
        /// </summary>
        public X509Certificate2 Cert;

        public SealMaker(X509KeyUsageFlags usage = X509KeyUsageFlags.DigitalSignature, byte[] serial = null,
                         params X509Extension[] extensions)
        {
            var ca = new CertificateRequest("CN=Test CA, O=Galnerix, C=FR", CaKey, HashAlgorithmName.SHA256);
            // Marks the CA as a certificate authority without a path length limit, as a critical
            // extension.
            ca.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            ca.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
            Ca = ca.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(10));
            // Without a serial, the signing certificate gets the serial 01 02 03 04.
            Cert = Issue(Ca, usage, serial ?? new byte[] { 0x01, 0x02, 0x03, 0x04 }, extensions);
        }

        public X509Certificate2 Issue(X509Certificate2 issuer, X509KeyUsageFlags usage, byte[] serial, params X509Extension[] extensions)
        {
            // Every issued certificate carries the same subject and public Key, so a seal signed
            // by Key verifies against whichever issued certificate Answer serves.
            var request = new CertificateRequest("CN=Seal signer, O=Galnerix, OU=Seals, C=FR", Key, HashAlgorithmName.SHA256);
            request.CertificateExtensions.Add(new X509KeyUsageExtension(usage, true));
            foreach (var e in extensions)
            {
                request.CertificateExtensions.Add(e);
            }
            // Create needs the issuer's private key, which Ca has from CreateSelfSigned; the
            // validity starts a day back so that it already holds when the test runs.
            return request.Create(issuer, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5), serial);
        }

        public static JsonObject Message() => new JsonObject
        {
            ["format"] = 3, ["version"] = 4, ["iac"] = "FR01", ["country"] = "FRA", ["documentType"] = "PERMIT",
            ["documentScope"] = "A", ["manifestId"] = 1001, ["caReference"] = "CA1", ["certificateId"] = "C1",
            ["issued"] = "2026-01-02", ["signed"] = "2026-01-03T10:20:30", ["expires"] = "2099-12-31",
            ["payload"] = new JsonObject { ["name"] = "Ada <Lovelace>", ["birth"] = "1990-12-10", ["sex"] = "F", ["pin"] = "1234", ["secret"] = "s" },
        };

        /// <summary>The seal text of message, signed unless sign is false; tamper changes the
        /// message's bytes after signing.</summary>
        public string Seal(JsonObject message, string prefix = null, bool sign = true, Func<byte[], byte[]> tamper = null)
        {
            byte[] body = Encoding.UTF8.GetBytes(message.ToJsonString());
            // The signature covers body, not the tampered bytes, so a tamper function yields a
            // seal whose signature no longer matches its message.
            var data = new List<byte>(tamper == null ? body : tamper(body));
            if (sign)
            {
                data.Add(0x1F);
                data.AddRange(Key.SignData(body, HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence));
            }
            return (prefix == null ? "" : prefix + ":") + Base32(data.ToArray());
        }

        public static string Base32(byte[] data)
        {
            const string alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";
            var text = new StringBuilder();
            // buffer is never masked: older bits shift out of the int, but only its lowest bits+5
            // bits are read.
            int buffer = 0, bits = 0;
            foreach (byte b in data)
            {
                buffer = (buffer << 8) | b;
                bits += 8;
                while (bits >= 5)
                {
                    bits -= 5;
                    text.Append(alphabet[(buffer >> bits) & 31]);
                }
            }
            // Leftover bits are padded with zeros into one last character, and no '=' padding
            // follows. For example, the byte 0x66 gives 01100 (M), then 110 padded to 11000 (Y),
            // so the output is MY.
            if (bits > 0)
            {
                text.Append(alphabet[(buffer << (5 - bits)) & 31]);
            }
            return text.ToString();
        }

        /// <summary>A resource callback that answers the manifest, the two certificates (PEM) and
        /// crl, and records each request as "Type name uri".</summary>
        public ResourceCallbackHandler Answer(string manifest = Manifest, List<string> seen = null, byte[] crl = null)
        {
            return (context, args) =>
            {
                seen?.Add($"{args.ResourceType} {args.ResourceName} {args.Uri}");
                byte[] data = args.ResourceType switch
                {
                    ResourceType.Manifest => Encoding.UTF8.GetBytes(manifest),
                    ResourceType.Certificate => Encoding.ASCII.GetBytes((args.ResourceName == "CA1" ? Ca : Cert).ExportCertificatePem()),
                    ResourceType.Crl => crl,
                    _ => null,
                };
                // Unknown resource types, and a CRL request when no CRL was given, answer
                // ResourceNotFound.
                if (data == null)
                {
                    return (int)BiosealError.ResourceNotFound;
                }
                args.OutputData = data;
                return 0;
            };
        }

        /// <summary>A Bioseal with this maker's callback, verified over the seal of message.</summary>
        public Bioseal Verify(JsonObject message = null, string manifest = Manifest)
        {
            // The caller owns the returned Bioseal and must dispose of it.
            var seal = new Bioseal();
            seal.ExternalResourceCallback = Answer(manifest);
            seal.VerifyFromString(Seal(message ?? Message()));
            return seal;
        }
    }
}
