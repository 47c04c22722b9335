/*
 * Tests verification of a seal from end to end: decoding from text or bytes, the header fields
 * read back, the order of requests to the resource callback, file downloads and their cache,
 * SHA-256 hashing, the log exports, and how faults in the seal, its signature, its certificates or
 * its resources show up. Most tests share one SealMaker and answer resource requests through
 * Maker.Answer. VerificationResult fields are compared as 1 for passed, 0 for failed and -1 for a
 * check that was not run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Xunit;

namespace galnerix.Bioseal.Tests
{
    public class VerifyTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, but this static field is built only
        /// once, so every test uses the same keys and certificates.
        /// </summary>
        static readonly SealMaker Maker = new SealMaker();

        static int Code(Action call) => Assert.Throws<BiosealException>(call).HResult;

        /// <summary>
        /// The signature check and the three certificate checks succeed or fail together in these
        /// tests, so all four are asserted against one value.
        /// </summary>
        static void AssertSignatureChecks(VerificationResult r, int expected)
        {
            Assert.Equal(expected, r.VdsSignatureVerified);
            Assert.Equal(expected, r.CaCertificateVerified);
            Assert.Equal(expected, r.CertificationChainVerified);
            Assert.Equal(expected, r.SigningCertificateUsageAuthorized);
        }

        [Fact]
        public void VerifiesFromTextAndFromBytes()
        {
            string text = Maker.Seal(SealMaker.Message());
            using var seal = new Bioseal();
            // Signature checking is on by default.
            Assert.True(seal.VerifiesSignature);
            seal.ExternalResourceCallback = Maker.Answer();
            // The same Bioseal verifies twice, once from the text and once from its ASCII bytes,
            // and each call leaves a VerificationResult equal to the one it returned.
            foreach (VerificationResult r in new[] { seal.VerifyFromString(text), seal.VerifyFromBuffer(Encoding.ASCII.GetBytes(text)) })
            {
                AssertSignatureChecks(r, 1);
                Assert.Equal(1, r.VdsNotExpired);
                // Governance is off by default, so its result is -1.
                Assert.Equal(-1, r.GovernanceValid);
                Assert.True(r.Equals(seal.VerificationResult));
            }
            // The manifest requested through the callback during verify stays loaded afterwards as
            // Manifest.
            Assert.Equal(1001, seal.Manifest.ManifestId);
        }

        [Fact]
        public void HeaderGivesBackTheMessage()
        {
            using var seal = Maker.Verify();
            Assert.Equal(BiosealFormat.VdsIso22376_2023, seal.Format);
            Assert.Equal(BiosealFormat.VdsIso22376_2023, seal.ExtendedFormat);
            Assert.Equal(4, seal.HeaderVersion);
            Assert.Equal("FR01", seal.IssuingAgencyCode);
            Assert.False(seal.HasPrefix);
            Assert.Null(seal.Prefix);
            Assert.Equal(("FRA", "PERMIT", "A"), (seal.DocumentIssuingCountry, seal.DocumentType, seal.DocumentScope));
            Assert.Equal(1001, seal.ManifestId);
            Assert.Equal(("CA1", "C1"), (seal.CertificateAuthorityReference, seal.CertificateIdentifier));
            // DocumentIssuingDate prints as an ISO date, while the signature date carries a time
            // down to the second.
            Assert.Equal("2026-01-02", seal.DocumentIssuingDate.ToString());
            Assert.Equal((2026, 1, 3, 10, 20, 30), (seal.SignatureDate.Year, seal.SignatureDate.Month, seal.SignatureDate.Day,
                                                    seal.SignatureDate.Hour, seal.SignatureDate.Minute, seal.SignatureDate.Second));
            Assert.True(seal.SignatureDate.IsDateTimeValid());
            Assert.Equal("2099-12-31", seal.ExpirationDate.ToString());
            // Data holds the message JSON followed by a 0x1F separator and further bytes; only the
            // part before the first separator is compared.
            Assert.Equal(SealMaker.Message().ToJsonString(), Encoding.UTF8.GetString(seal.Data).Split('\x1F')[0]);
        }

        [Fact]
        public void PrefixAndAbsentHeaderValues()
        {
            using var seal = new Bioseal();
            seal.ExternalResourceCallback = Maker.Answer();
            // Sealing with a prefix switches ExtendedFormat to the ISO 15459 prefixed variant and
            // exposes the prefix text.
            seal.VerifyFromString(Maker.Seal(SealMaker.Message(), "FR01X"));
            Assert.True(seal.HasPrefix);
            Assert.Equal("FR01X", seal.Prefix);
            Assert.Equal(BiosealFormat.VdsIso22376WithIso15459Prefix, seal.ExtendedFormat);

            JsonObject message = SealMaker.Message();
            // Format 2 with a prefix maps to the AFNOR XP Z42-105 prefixed variant.
            message["format"] = 2;
            seal.VerifyFromString(Maker.Seal(message, "FR01"));
            Assert.Equal(BiosealFormat.VdsAfnorXpZ42105WithIso15459Prefix, seal.ExtendedFormat);

            // With these four keys removed, the matching header properties return null instead of
            // throwing.
            foreach (string key in new[] { "iac", "issued", "signed", "expires" })
            {
                message.Remove(key);
            }
            seal.VerifyFromString(Maker.Seal(message));
            Assert.Null(seal.IssuingAgencyCode);
            Assert.Null(seal.DocumentIssuingDate);
            Assert.Null(seal.SignatureDate);
            Assert.Null(seal.ExpirationDate);
        }

        [Fact]
        public void CallbackSeesEachRequestInOrder()
        {
            var seen = new List<string>();
            using var seal = new Bioseal();
            // A ManifestUrl set before verify is passed along with the manifest request and keeps
            // its value afterwards.
            seal.ManifestUrl = "http://localhost/manifest.json";
            seal.ExternalResourceCallback = Maker.Answer(seen: seen);
            seal.VerifyFromString(Maker.Seal(SealMaker.Message()));
            // Requests arrive in this order: the manifest, then signing certificate C1, then CA
            // certificate CA1; the certificate entries end in a space because their URL part is
            // empty.
            Assert.Equal(new[] { "Manifest 1001 http://localhost/manifest.json", "Certificate C1 ", "Certificate CA1 " }, seen);
            Assert.Equal("http://localhost/manifest.json", seal.ManifestUrl);
        }

        [Fact]
        public void DownloadsFileUrls()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            string manifestFile = Path.Combine(folder, "manifest.json"), noteFile = Path.Combine(folder, "note.txt");
            File.WriteAllText(manifestFile, SealMaker.Manifest);
            File.WriteAllText(noteFile, "a note");
            ResourceCallbackHandler answer = Maker.Answer();
            string note = null;
            using var seal = new Bioseal();
            seal.ManifestUrl = "file://" + manifestFile;
            // For the manifest, the callback fetches the request's own URL with Download and reads
            // an unrelated file through DownloadStringFile; every other resource goes to the
            // shared answer.
            seal.ExternalResourceCallback = (context, args) =>
            {
                if (args.ResourceType != ResourceType.Manifest)
                {
                    return answer(context, args);
                }
                args.Download();
                note = args.DownloadStringFile("file://" + noteFile);
                return 0;
            };
            AssertSignatureChecks(seal.VerifyFromString(Maker.Seal(SealMaker.Message())), 1);
            Assert.Equal("a note", note);

            // The callback sets nothing for the manifest: the stand-in downloads it itself.
            File.Copy(manifestFile, manifestFile + "2");
            seal.ManifestUrl = "file://" + manifestFile + "2";
            seal.ExternalResourceCallback = (context, args) => args.ResourceType == ResourceType.Manifest ? 0 : answer(context, args);
            seal.VerifyFromString(Maker.Seal(SealMaker.Message()));
            Assert.Equal(1001, seal.Manifest.ManifestId);

            // Downloads are cached by URL until the cache is cleared.
            File.Delete(manifestFile + "2");
            // The second manifest file has been deleted, yet this verify succeeds because that URL
            // was already downloaded and is served from the cache.
            seal.VerifyFromString(Maker.Seal(SealMaker.Message()));
            seal.ClearDownloadCache();
            // Once the cache is cleared, the missing file cannot be read and verify throws
            // DownloadError.
            Assert.Equal((int)BiosealError.DownloadError, Code(() => seal.VerifyFromString(Maker.Seal(SealMaker.Message()))));
        }

        [Fact]
        public void ComputeSha256MatchesDotNet()
        {
            byte[] data = Encoding.UTF8.GetBytes(SealMaker.Manifest);
            // Both sides are lowercase hex of SHA-256 over the manifest text.
            string expected = Convert.ToHexString(SHA256.HashData(data)).ToLowerInvariant();
            Assert.Equal(expected, Bioseal.ComputeSha256(data));
            string fromArgs = null;
            using var seal = new Bioseal();
            ResourceCallbackHandler answer = Maker.Answer();
            seal.ExternalResourceCallback = (context, args) =>
            {
                int rc = answer(context, args);
                if (args.ResourceType == ResourceType.Manifest)
                {
                    // ComputeSha256 on the args hashes the resource data the answer supplied, here
                    // the manifest, so it must match the static helper.
                    fromArgs = args.ComputeSha256();
                }
                return rc;
            };
            seal.VerifyFromString(Maker.Seal(SealMaker.Message()));
            Assert.Equal(expected, fromArgs);
        }

        [Fact]
        public void LogExportsDebugItemsOnlyWithDebug()
        {
            using var seal = Maker.Verify();
            using Log log = seal.Log;
            // ExportToJson takes an indent string and a flag for Debug items: with the flag every
            // log item appears, and without it the count equals the number of non-Debug items.
            var items = JsonNode.Parse(log.ExportToJson("  ", true)).AsArray();
            Assert.Equal(log.Count, items.Count);
            Assert.Contains(items, i => (string)i["type"] == "Debug");
            var withoutDebug = JsonNode.Parse(log.ExportToJson(null, false)).AsArray();
            Assert.DoesNotContain(withoutDebug, i => (string)i["type"] == "Debug");
            Assert.Equal(log.Cast<LogItem>().Count(i => i.ItemType != LogItemType.Debug), withoutDebug.Count);
            // The HTML export uses the same flag, and the "Resource requested" text only appears
            // when Debug items are included.
            Assert.Contains("Resource requested", log.ExportToHtml(true));
            Assert.DoesNotContain("Resource requested", log.ExportToHtml(false));
        }

        [Fact]
        public void ClearForgetsTheSeal()
        {
            using var seal = Maker.Verify();
            // Clear drops the decoded seal, so header properties and VerificationResult throw
            // BiosealNotDecoded until the next verify.
            seal.Clear();
            Assert.Equal((int)BiosealError.BiosealNotDecoded, Code(() => _ = seal.Format));
            Assert.Equal((int)BiosealError.BiosealNotDecoded, Code(() => _ = seal.VerificationResult));
        }

        [Fact]
        public void FailedChecksAreLogged()
        {
            using var seal = new Bioseal();
            seal.ExternalResourceCallback = Maker.Answer();
            // Replacing PERMIT with PERMIS changes the sealed bytes after signing, so the
            // signature check fails while the chain still verifies; the failure is logged as an
            // Error instead of thrown.
            VerificationResult r = seal.VerifyFromString(Maker.Seal(SealMaker.Message(), tamper: b => Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(b).Replace("PERMIT", "PERMIS"))));
            Assert.Equal(0, r.VdsSignatureVerified);
            Assert.Equal(1, r.CertificationChainVerified);
            Assert.Contains(seal.Log.Cast<LogItem>(), i => i.ErrorCode == BiosealError.InvalidSignature && i.ItemType == LogItemType.Error);

            // An unsigned seal also gives 0 for the signature and logs NoSignatureFound.
            r = seal.VerifyFromString(Maker.Seal(SealMaker.Message(), sign: false));
            Assert.Equal(0, r.VdsSignatureVerified);
            Assert.Contains(seal.Log.Cast<LogItem>(), i => i.ErrorCode == BiosealError.NoSignatureFound);

            JsonObject message = SealMaker.Message();
            // An expiry in the past fails only the expiry check; the signature still verifies, and
            // BiosealExpired is logged.
            message["expires"] = "2020-01-01";
            r = seal.VerifyFromString(Maker.Seal(message));
            Assert.Equal(0, r.VdsNotExpired);
            Assert.Equal(1, r.VdsSignatureVerified);
            Assert.Contains(seal.Log.Cast<LogItem>(), i => i.ErrorCode == BiosealError.BiosealExpired);
        }

        [Fact]
        public void CertificateFaultsFailTheirChecks()
        {
            // otherCa keeps its own CA certificate, but its signer is issued by a different
            // SealMaker's CA, so the CA certificate still verifies while the chain from signer to
            // CA fails.
            var otherCa = new SealMaker();
            otherCa.Cert = otherCa.Issue(new SealMaker().Ca, X509KeyUsageFlags.DigitalSignature, new byte[] { 9 });
            using var seal = otherCa.Verify();
            Assert.Equal(0, seal.VerificationResult.CertificationChainVerified);
            Assert.Equal(1, seal.VerificationResult.CaCertificateVerified);
            Assert.Contains(seal.Log.Cast<LogItem>(), i => i.ErrorCode == BiosealError.InvalidCertificationChain);

            // A signer with only KeyEncipherment keeps a valid chain but fails the
            // authorized-usage check and logs AuthorizedUsageFailed.
            using var noSigning = new SealMaker(X509KeyUsageFlags.KeyEncipherment).Verify();
            Assert.Equal(0, noSigning.VerificationResult.SigningCertificateUsageAuthorized);
            Assert.Equal(1, noSigning.VerificationResult.CertificationChainVerified);
            Assert.Contains(noSigning.Log.Cast<LogItem>(), i => i.ErrorCode == BiosealError.AuthorizedUsageFailed);
        }

        [Fact]
        public void WithoutSignatureNoCertificateIsAskedFor()
        {
            var seen = new List<string>();
            using var seal = new Bioseal();
            // With signature checks off, all four results are -1 and the callback is never asked
            // for a certificate.
            seal.VerifiesSignature = false;
            seal.ExternalResourceCallback = Maker.Answer(seen: seen);
            AssertSignatureChecks(seal.VerifyFromString(Maker.Seal(SealMaker.Message())), -1);
            Assert.DoesNotContain(seen, s => s.StartsWith("Certificate"));
        }

        [Fact]
        public void BadSealsAndResourcesFailTheVerify()
        {
            using var seal = new Bioseal();
            seal.ExternalResourceCallback = Maker.Answer();
            // These faults throw instead of returning a result: a DE02 prefix gives WrongPrefix,
            // text that cannot be decoded gives DecodingFailed, and format 7 gives
            // UnsupportedAfnorXpZ42_101Id.
            Assert.Equal((int)BiosealError.WrongPrefix, Code(() => seal.VerifyFromString(Maker.Seal(SealMaker.Message(), "DE02"))));
            Assert.Equal((int)BiosealError.DecodingFailed, Code(() => seal.VerifyFromString("NOT BASE32!")));
            JsonObject message = SealMaker.Message();
            message["format"] = 7;
            Assert.Equal((int)BiosealError.UnsupportedAfnorXpZ42_101Id, Code(() => seal.VerifyFromString(Maker.Seal(message))));
            // A verify that throws leaves the seal undecoded.
            Assert.Equal((int)BiosealError.BiosealNotDecoded, Code(() => _ = seal.Format));

            // Renumbering the manifest to 1002 no longer matches the seal's manifest id 1001, so
            // the manifest is rejected with BadInputManifest.
            string otherManifest = SealMaker.Manifest.Replace("1001", "1002");
            seal.ExternalResourceCallback = Maker.Answer(otherManifest);
            Assert.Equal((int)BiosealError.BadInputManifest, Code(() => seal.VerifyFromString(Maker.Seal(SealMaker.Message()))));

            // A callback that returns an error code makes verify throw that same code, and the
            // code is also logged.
            seal.ExternalResourceCallback = (context, args) => (int)BiosealError.ResourceNotFound;
            Assert.Equal((int)BiosealError.ResourceNotFound, Code(() => seal.VerifyFromString(Maker.Seal(SealMaker.Message()))));
            Assert.Contains(seal.Log.Cast<LogItem>(), i => i.ErrorCode == BiosealError.ResourceNotFound);
        }
    }
}
