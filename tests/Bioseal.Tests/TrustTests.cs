/*
 * Tests the trust side of Bioseal verification: the signer certificate details exposed after a
 * verify, revocation checking through a CRL handed to the resource callback, governance that walks
 * a LOTL file to a TSL and then a manifest, and the Lotl reader on its own. Each test builds its
 * keys and certificates through SealMaker, verifies a seal, then reads the result properties and
 * the log. The governance tests write JSON and PEM files into a temporary folder and point the
 * seal at them with file URLs, so the whole chain from LOTL to certificates resolves from local
 * files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Xunit;

namespace galnerix.Bioseal.Tests
{
    public class TrustTests
    {
        /// <summary>
        /// Runs the call, requires it to throw BiosealException and returns that exception's
        /// HResult, which the tests compare with a BiosealError value cast to int.
        /// </summary>
        static int Code(Action call) => Assert.Throws<BiosealException>(call).HResult;

        // certificatePolicies holding the policy 1.2.3.4
        static readonly X509Extension Policy = new X509Extension("2.5.29.32", new byte[] { 0x30, 0x07, 0x30, 0x05, 0x06, 0x03, 0x2A, 0x03, 0x04 }, false);

        [Fact]
        public void CertificateInformationDescribesTheSigner()
        {
            // Reading CertificateInformation before any verify throws NeedToVerify; the Dispose
            // call is there because a bare property read is not a valid statement in an Action
            // lambda.
            Assert.Equal((int)BiosealError.NeedToVerify, Code(() => new Bioseal().CertificateInformation.Dispose()));
            // The key usage flags, the serial bytes and the policy extension given here are what
            // the assertions below read back from the verified seal.
            var maker = new SealMaker(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.NonRepudiation, new byte[] { 0x0A, 0x0B, 0x0C }, Policy);
            using Bioseal seal = maker.Verify();
            using CertificateInformation info = seal.CertificateInformation;
            Assert.Equal(("Seal signer", "Galnerix", "Seals", "FR"), (info.SubjectCommonName, info.SubjectOrganization, info.SubjectOrganizationalUnit, info.SubjectCountry));
            Assert.Equal(("Test CA", "Galnerix", "FR"), (info.IssuerCommonName, info.IssuerOrganization, info.IssuerCountry));
            // The issuer distinguished name is compared in full, in this comma-separated order,
            // while the subject is only required to contain its common name.
            Assert.Equal("CN=Test CA,O=Galnerix,C=FR", info.IssuerDistinguishedName);
            Assert.Contains("CN=Seal signer", info.SubjectDistinguishedName);
            // SerialNumber returns the raw bytes passed to SealMaker, and SerialNumberString must
            // equal the .NET certificate's SerialNumber, which is a hex string.
            Assert.Equal(new byte[] { 0x0A, 0x0B, 0x0C }, info.SerialNumber);
            Assert.Equal(maker.Cert.SerialNumber, info.SerialNumberString);
            // Only the year and the day are compared, after converting the .NET local times to
            // UTC, so the checks hold in any time zone and ignore sub-second precision.
            Assert.Equal(maker.Cert.NotAfter.ToUniversalTime().Year, info.NotAfter.Year);
            Assert.Equal(maker.Cert.NotBefore.ToUniversalTime().Day, info.NotBefore.Day);
            Assert.Equal(3, info.Version);
            // Data is the DER encoding of the whole certificate and PublicKey is its
            // SubjectPublicKeyInfo, both compared byte for byte with the .NET exports.
            Assert.Equal(maker.Cert.RawData, info.Data);
            Assert.Equal(maker.Cert.PublicKey.ExportSubjectPublicKeyInfo(), info.PublicKey);
            Assert.Equal("ecdsa-with-SHA256", info.SignatureAlgorithm);
            // KeyUsage names each flag that is set, and the expected order puts digitalSignature
            // before nonRepudiation.
            Assert.Equal(new[] { "digitalSignature", "nonRepudiation" }, info.KeyUsage.Cast<string>());
            Assert.Equal(new[] { "1.2.3.4" }, info.Policies.Cast<string>());
            using CertificateExtensionList extensions = info.CertificateExtensionList;
            CertificateExtension keyUsage = extensions.Cast<CertificateExtension>().Single(e => e.Oid == "2.5.29.15");
            Assert.True(keyUsage.Critical);
            Assert.False(extensions.Cast<CertificateExtension>().Single(e => e.Oid == "2.5.29.32").Critical);
            Assert.Equal(Policy.RawData, extensions.Cast<CertificateExtension>().Single(e => e.Oid == "2.5.29.32").Value);
        }

        [Fact]
        public void RevokedCertificateFailsTheChainWithCrlUpdates()
        {
            var maker = new SealMaker();
            // A CRL signed by the test CA lists the seal's signing certificate, with CRL number 1
            // and a next update one week ahead; Build needs the CA's private key.
            var builder = new CertificateRevocationListBuilder();
            builder.AddEntry(maker.Cert);
            byte[] crl = builder.Build(maker.Ca, 1, DateTimeOffset.UtcNow.AddDays(7), HashAlgorithmName.SHA256);
            var seen = new List<string>();
            bool requiresUpdate = false;
            ResourceCallbackHandler answer = maker.Answer(crl: crl, seen: seen);
            using var seal = new Bioseal();
            // The wrapper records whether any CRL request arrived with RequiresUpdate set, then
            // passes every request on to the answer that holds the CRL.
            seal.ExternalResourceCallback = (context, args) =>
            {
                requiresUpdate |= args.ResourceType == ResourceType.Crl && args.RequiresUpdate;
                return answer(context, args);
            };
            // With CRL updates off, the revoked certificate still passes the chain check and no
            // CRL is requested: seen holds no entry starting with Crl.
            Assert.Equal(1, seal.VerifyFromString(maker.Seal(SealMaker.Message())).CertificationChainVerified);
            Assert.DoesNotContain(seen, s => s.StartsWith("Crl"));
            // Once VerifiesCrlUpdates is on, the next verify asks for the CRL with RequiresUpdate,
            // finds the certificate listed and fails the chain, logging InvalidCertificationChain
            // with a message that mentions revocation.
            seal.VerifiesCrlUpdates = true;
            Assert.True(seal.VerifiesCrlUpdates);
            Assert.Equal(0, seal.VerifyFromString(maker.Seal(SealMaker.Message())).CertificationChainVerified);
            Assert.True(requiresUpdate);
            Assert.Contains(seal.Log.Cast<LogItem>(), i => i.ErrorCode == BiosealError.InvalidCertificationChain && i.Message.Contains("revoked"));
        }

        /// <summary>
        /// Turns a local path into a file URL by plain prefixing, without any escaping of the path.
        /// </summary>
        static string Url(string path) => "file://" + path;

        /// <summary>
        /// Writes a governance tree for one issuing agency code into a new temporary folder.
        /// lotl.json holds one entry for iac with tsl false, pointing to lotl2.json; that file
        /// holds an entry for the same iac with manifest id 1001 and tsl true, pointing to
        /// tsl.json, which gives the manifest URL and the URLs of the PEM files for certificates C1
        /// and CA1. The folder and the SealMaker whose certificates were written are returned, and
        /// the folder is not deleted.
        /// </summary>
        static (string folder, SealMaker maker) Governance(string iac)
        {
            var maker = new SealMaker();
            string d = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(d, "manifest.json"), SealMaker.Manifest);
            File.WriteAllText(Path.Combine(d, "c1.pem"), maker.Cert.ExportCertificatePem());
            File.WriteAllText(Path.Combine(d, "ca1.pem"), maker.Ca.ExportCertificatePem());
            // In this interpolated verbatim string, doubled braces produce literal JSON braces and
            // doubled quotes produce JSON quotes.
            File.WriteAllText(Path.Combine(d, "tsl.json"), $@"{{""tsl"": {{""manifestUrl"": ""{Url(d + "/manifest.json")}"",
                ""certificates"": {{""C1"": ""{Url(d + "/c1.pem")}"", ""CA1"": ""{Url(d + "/ca1.pem")}""}}}}}}");
            File.WriteAllText(Path.Combine(d, "lotl2.json"), $@"{{""lotl"": [{{""iac"": ""{iac}"", ""manifestIds"": [1001], ""url"": ""{Url(d + "/tsl.json")}"", ""tsl"": true}}]}}");
            File.WriteAllText(Path.Combine(d, "lotl.json"), $@"{{""lotl"": [{{""iac"": ""{iac}"", ""url"": ""{Url(d + "/lotl2.json")}"", ""tsl"": false}}]}}");
            return (d, maker);
        }

        [Fact]
        public void GovernedVerifyFollowsLotlToTsl()
        {
            // FR01 matches the issuing agency code of the default seal, so both LOTL levels find
            // an entry.
            var (d, maker) = Governance("FR01");
            using var seal = new Bioseal();
            Assert.Null(seal.LotlUrl);
            Assert.Null(seal.TslUrl);
            // Only LotlUrl is set and no callback is installed: verify reads the LOTL, follows the
            // non-TSL entry to the nested LOTL, then its TSL entry, and fills TslUrl and
            // ManifestUrl from what it found, leaving all four governance results at 1.
            seal.VerifiesGovernance = true;
            seal.LotlUrl = Url(d + "/lotl.json");
            VerificationResult r = seal.VerifyFromString(maker.Seal(SealMaker.Message()));
            Assert.Equal((1, 1, 1, 1), (r.LotlGovernanceValid, r.TslGovernanceValid, r.ManifestGovernanceValid, r.GovernanceValid));
            Assert.Equal(1, r.CertificationChainVerified);
            Assert.Equal(Url(d + "/tsl.json"), seal.TslUrl);
            Assert.Equal(Url(d + "/manifest.json"), seal.ManifestUrl);
            Assert.Equal(Url(d + "/lotl.json"), seal.LotlUrl);
        }

        [Fact]
        public void LotlWithoutTheIacFailsGovernance()
        {
            // The LOTL entries name DE02, so none matches the seal's FR01 and all four governance
            // results are 0, yet the signature is still checked and passes.
            var (d, maker) = Governance("DE02");
            ResourceCallbackHandler answer = maker.Answer();
            using var seal = new Bioseal();
            seal.VerifiesGovernance = true;
            seal.LotlUrl = Url(d + "/lotl.json");
            // Returning 0 for the LOTL without supplying any data leaves it to be fetched from
            // LotlUrl, as DownloadsFileUrls shows for manifests; every other resource comes from
            // the answer.
            seal.ExternalResourceCallback = (context, args) => args.ResourceType == ResourceType.Lotl ? 0 : answer(context, args);
            VerificationResult r = seal.VerifyFromString(maker.Seal(SealMaker.Message()));
            Assert.Equal((0, 0, 0, 0), (r.LotlGovernanceValid, r.TslGovernanceValid, r.ManifestGovernanceValid, r.GovernanceValid));
            Assert.Equal(1, r.VdsSignatureVerified);
        }

        [Fact]
        public void LotlReadsEntriesAndTsl()
        {
            // Two FR01 entries: one tied to manifest id 7 and marked as a TSL, and one with no
            // manifestIds that points to a nested LOTL.
            byte[] lotl = Encoding.UTF8.GetBytes(@"{""lotl"": [{""iac"": ""FR01"", ""manifestIds"": [7], ""url"": ""u7"", ""tsl"": true},
                {""iac"": ""FR01"", ""url"": ""any"", ""tsl"": false}]}");
            using var reader = new Lotl();
            // GetUrl picks the entry whose manifestIds contain the id and sets IsTsl from that
            // entry; id 8 matches no list, so the entry without manifestIds is used as the
            // fallback for that iac.
            Assert.Equal("u7", reader.GetUrl(lotl, "7", "FR01"));
            Assert.True(reader.IsTsl);
            Assert.Equal("any", reader.GetUrl(lotl, "8", "FR01"));
            Assert.False(reader.IsTsl);
            // An iac with no entry raises ResourceNotFound, a top-level object without lotl raises
            // BadInputLotl, and a TSL that is not an object raises BadInputTsl.
            Assert.Equal((int)BiosealError.ResourceNotFound, Code(() => reader.GetUrl(lotl, "7", "IT03")));
            Assert.Equal("m", reader.GetManifestUrl(Encoding.UTF8.GetBytes(@"{""tsl"": {""manifestUrl"": ""m""}}")));
            Assert.Equal((int)BiosealError.BadInputLotl, Code(() => reader.GetUrl(Encoding.UTF8.GetBytes("{}"), "7", "FR01")));
            Assert.Equal((int)BiosealError.BadInputTsl, Code(() => reader.GetManifestUrl(Encoding.UTF8.GetBytes("[1]"))));
            // Each successful lookup logs one Information item and each failure logs one Error, in
            // call order: two URLs, the unknown iac, the manifest URL, then the two bad inputs.
            Assert.Equal(new[] { LogItemType.Information, LogItemType.Information, LogItemType.Error, LogItemType.Information, LogItemType.Error, LogItemType.Error },
                         reader.Log.Cast<LogItem>().Select(i => i.ItemType));
        }
    }
}
