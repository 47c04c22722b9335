/*
 * Verifies how Bioseal handles field extensions on a seal whose payload fields use portrait,
 * image, biometric, compression and encryption extensions. Each test builds the seal again with
 * the shared SealMaker and then checks the Contains flags, field searches, per-field extension
 * data, zlib inflation, decryption through the callback and the manifest's rules. Verify passes
 * this class's Manifest to the maker's resource callback, and it also passes an optional
 * DecryptionCallback before verifying.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

namespace galnerix.Bioseal.Tests
{
    public class ExtensionTests
    {
        /// <summary>
        /// Each field is bound to an extension by name; plain is present in the payload but has no
        /// manifest entry, so it has no extension.
        /// </summary>
        const string Manifest = @"{""manifestId"": 1001, ""languages"": [""en""],
            ""extensions"": {
                ""portrait"": {""type"": ""Portrait"", ""format"": ""jpeg""}, ""image"": {""type"": ""Image"", ""format"": ""png""},
                ""face"": {""type"": ""Biometric"", ""dataType"": ""FacialFeatures"", ""format"": ""ISO19794-5""},
                ""finger"": {""type"": ""Biometric"", ""dataType"": ""Fingerprint"", ""format"": ""ISO19794-2""},
                ""zip"": {""type"": ""Compression""}, ""aes"": {""type"": ""Encryption"", ""algorithm"": ""AES-CBC"", ""keyId"": ""k1""}},
            ""userAuthentication"": {""method"": ""Password"", ""passwordFieldName"": ""pin"", ""passwordHashAlgorithm"": ""SHA-256""},
            ""biometricVerificationRules"": {""verifyAll"": true, ""rules"": [
                {""dataType"": ""FacialFeatures"", ""count"": 1, ""threshold"": 3000}, {""dataType"": ""Fingerprint"", ""count"": 2, ""threshold"": 4000}]},
            ""fields"": {
                ""photo"": {""type"": ""Binary"", ""extension"": ""portrait""}, ""scan"": {""type"": ""Binary"", ""extension"": ""image""},
                ""faceTemplate"": {""type"": ""Binary"", ""extension"": ""face""}, ""fingerTemplate"": {""type"": ""Binary"", ""extension"": ""finger""},
                ""notes"": {""type"": ""Binary"", ""extension"": ""zip""}, ""secret"": {""type"": ""String"", ""extension"": ""aes""}}}";

        /// <summary>
        /// Static, so every test signs and verifies with the same keys and certificates.
        /// </summary>
        static readonly SealMaker Maker = new SealMaker();
        /// <summary>
        /// An AES-128 key of bytes 1 to 16; the decryption callback must use the same Key and Iv as
        /// the encryption in Seal.
        /// </summary>
        static readonly byte[] Key = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray(), Iv = new byte[16];
        static readonly byte[] Notes = Encoding.UTF8.GetBytes("notes, notes, notes, notes");

        static string B64(byte[] data) => Convert.ToBase64String(data);

        static string Seal()
        {
            var zipped = new MemoryStream();
            // The ZLibStream must be disposed before zipped is read, since disposing flushes the
            // compressed bytes.
            using (var z = new ZLibStream(zipped, CompressionLevel.Optimal))
            {
                z.Write(Notes);
            }
            using Aes aes = Aes.Create();
            aes.Key = Key;
            JsonObject message = SealMaker.Message();
            // The secret's plaintext includes JSON quotes, so the decrypted bytes form a JSON
            // string; the decryption test expects the value without the quotes.
            message["payload"] = new JsonObject
            {
                ["photo"] = B64(new byte[] { 1 }), ["scan"] = B64(new byte[] { 2 }), ["faceTemplate"] = B64(new byte[] { 3 }),
                ["fingerTemplate"] = B64(new byte[] { 4 }), ["notes"] = B64(zipped.ToArray()),
                ["secret"] = B64(aes.EncryptCbc(Encoding.UTF8.GetBytes("\"classified\""), Iv)), ["plain"] = "p",
            };
            return Maker.Seal(message);
        }

        static Bioseal Verify(DecryptionCallbackHandler decrypt = null)
        {
            var seal = new Bioseal();
            seal.ExternalResourceCallback = Maker.Answer(Manifest);
            // Null leaves no decryption callback, and the tests then expect the encrypted field to
            // read as null.
            seal.DecryptionCallback = decrypt;
            seal.VerifyFromString(Seal());
            return seal;
        }

        static string[] Names(FieldList list) => list.Cast<Field>().Select(f => f.Name).ToArray();

        [Fact]
        public void ContainsFlagsLookAtTheFields()
        {
            using Bioseal seal = Verify();
            // All six flags hold because the payload has a field for each extension kind.
            Assert.True(seal.ContainsImages && seal.ContainsPortraits && seal.ContainsBiometrics && seal.ContainsFaceTemplates
                        && seal.ContainsFingerTemplates && seal.ContainsExtensions);
            using Bioseal plain = Maker.Verify();
            // The default SealMaker manifest declares an Image extension, yet ContainsExtensions
            // is false because its payload has no field using it.
            Assert.False(plain.ContainsPortraits || plain.ContainsBiometrics || plain.ContainsFaceTemplates || plain.ContainsFingerTemplates);
            Assert.False(plain.ContainsExtensions);
        }

        [Fact]
        public void FindsFieldsByExtension()
        {
            using Bioseal seal = Verify();
            Assert.Equal(new[] { "photo" }, Names(seal.FindFieldsByExtension(FieldExtensionType.Portrait)));
            Assert.Equal(new[] { "fingerTemplate" }, Names(seal.FindFieldsByExtensionName("finger")));
            Assert.Equal(new[] { "faceTemplate" }, Names(seal.FindBiometrics(BiometricDataType.FacialFeatures, "ISO19794-5")));
            // A null format matches any format; a format that no field has gives an empty list
            // rather than an error.
            Assert.Equal(new[] { "fingerTemplate" }, Names(seal.FindBiometrics(BiometricDataType.Fingerprint, null)));
            using FieldList none = seal.FindBiometrics(BiometricDataType.FacialFeatures, "other");
            Assert.Equal(0, none.Count);
            using FieldList both = seal.FindFieldsByExtension(FieldExtensionType.Biometric);
            // Results keep payload order, so index 1 of the biometric list is fingerTemplate, with
            // value 4.
            Assert.Equal(new byte[] { 4 }, both[1].ValueAsBinary);
            both.Clear();
            Assert.Equal(0, both.Count);
        }

        [Fact]
        public void FieldsKnowTheirExtension()
        {
            using Bioseal seal = Verify();
            using Field p = seal.Payload;
            using Field face = p["faceTemplate"];
            Assert.Equal(FieldExtensionType.Biometric, face.ExtensionType);
            Assert.Equal("face", face.FieldExtension.Name);
            // The extension's indexer reads the extension's members from the manifest by key.
            Assert.Equal("FacialFeatures", face.FieldExtension["dataType"]);
            Assert.True(face.ContainsBiometrics);
            Assert.True(face.ContainsBiometricData(BiometricDataType.FacialFeatures, null));
            Assert.False(face.ContainsBiometricData(BiometricDataType.Fingerprint, null));
            // Called on the payload object, the check finds extensions on its child fields.
            Assert.True(p.ContainsExtension(FieldExtensionType.Compression));
            Assert.True(p.ContainsExtensionByName("aes"));
            Assert.False(p["plain"].ContainsExtensionByName("aes"));
            // A field without an extension reports None and a null FieldExtension instead of
            // throwing.
            Assert.Equal(FieldExtensionType.None, p["plain"].ExtensionType);
            Assert.Null(p["plain"].FieldExtension);
        }

        [Fact]
        public void CompressedFieldIsInflated()
        {
            using Bioseal seal = Verify();
            // The stored zlib bytes come back inflated to the original Notes.
            Assert.Equal(Notes, seal.Payload["notes"].ValueAsBinary);
        }

        [Fact]
        public void EncryptedFieldGoesThroughTheCallback()
        {
            string fieldName = null, keyId = null;
            string[] keys = null;
            using Bioseal seal = Verify((context, args) =>
            {
                fieldName = args.FieldName;
                // Keys lists the extension's members in manifest order, and the indexer reads them
                // by name.
                keys = args.Keys.Cast<string>().ToArray();
                keyId = args["keyId"];
                using Aes aes = Aes.Create();
                aes.Key = Key;
                // The callback returns the decrypted bytes in OutputData and returns 0 for
                // success.
                args.OutputData = aes.DecryptCbc(args.InputData, Iv);
                return 0;
            });
            Assert.Equal("classified", seal.Payload["secret"].ValueAsString);
            Assert.Equal("secret", fieldName);
            Assert.Equal(new[] { "type", "algorithm", "keyId" }, keys);
            Assert.Equal("k1", keyId);
        }

        [Fact]
        public void WithoutDecryptionTheFieldIsNull()
        {
            using Bioseal seal = Verify();
            Assert.True(seal.Payload["secret"].IsNull);
            // Without a callback, the failure is logged as DecryptionError and verification does
            // not throw.
            Assert.Contains(seal.Log.Cast<LogItem>(), i => i.ErrorCode == BiosealError.DecryptionError);
            using Bioseal failing = Verify((context, args) => (int)BiosealError.DecryptionError);
            Assert.True(failing.Payload["secret"].IsNull);
        }

        [Fact]
        public void RulesAndUserAuthenticationComeFromTheManifest()
        {
            using Bioseal seal = Verify();
            using BiometricVerificationRules rules = seal.BiometricVerificationRules;
            Assert.True(rules.VerifyAll);
            // Each rule maps to a (data type, count, threshold) tuple, in manifest order.
            Assert.Equal(new[] { (BiometricDataType.FacialFeatures, 1, 3000), (BiometricDataType.Fingerprint, 2, 4000) },
                         rules.Cast<BiometricVerificationRule>().Select(r => (r.DataType, r.Count, r.Threshold)));
            using UserAuthentication auth = seal.UserAuthentication;
            Assert.Equal((UserAuthenticationMethod.Password, "pin", "SHA-256"), (auth.Method, auth.PasswordFieldName, auth.PasswordHashAlgorithm));

            using Bioseal plain = Maker.Verify();
            // When the manifest has no rules or user authentication, both properties still return
            // objects with defaults: VerifyAll false, no rules, method Undefined and an empty
            // field name.
            Assert.Equal((false, 0), (plain.BiometricVerificationRules.VerifyAll, plain.BiometricVerificationRules.Count));
            Assert.Equal((UserAuthenticationMethod.Undefined, ""), (plain.UserAuthentication.Method, plain.UserAuthentication.PasswordFieldName));
        }
    }
}
