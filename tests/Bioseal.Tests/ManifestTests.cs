/*
 * Exercises Manifest: loading the same JSON from bytes, a string and a file, reading document
 * texts by language, and walking its extension list. It also checks the Log, which records each
 * load as an Information or Error item. A failed load throws a BiosealException and still adds an
 * entry to the log.
 */
using System.IO;
using System.Linq;
using System.Text;
using galnerix.Bioseal;
using Xunit;

namespace galnerix.Bioseal.Tests
{
    public class ManifestTests
    {
        const string Json = @"{""manifestId"": 1001, ""manifestVersion"": 2, ""languages"": [""en"", ""fr""],
            ""documentName"": {""en"": ""Permit"", ""fr"": ""Permis""},
            ""extensions"": {""photo"": {""type"": ""Portrait"", ""format"": ""jpeg""}, ""zip"": {""type"": ""Compression""}}}";

        static int Code(System.Action call) => Assert.Throws<BiosealException>(call).HResult;

        [Fact]
        public void LoadsFromBytesStringAndFile()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, Json);
            // Each loader gets a fresh Manifest, so the checks prove that all three paths give the
            // same ids, languages and first log entry.
            foreach (System.Action<Manifest> load in new System.Action<Manifest>[] {
                m => m.Load(Encoding.UTF8.GetBytes(Json)), m => m.LoadFromString(Json), m => m.LoadFromFile(file) })
            {
                using var manifest = new Manifest();
                load(manifest);
                Assert.Equal(1001, manifest.ManifestId);
                Assert.Equal(2, manifest.ManifestVersion);
                Assert.Equal(new[] { "en", "fr" }, manifest.SupportedLanguages.Cast<string>());
                Assert.Equal(LogItemType.Information, manifest.Log[0].ItemType);
            }
            File.Delete(file);
        }

        [Fact]
        public void DocumentTextFollowsLanguageRules()
        {
            using var manifest = new Manifest();
            manifest.LoadFromString(Json);
            // A null language yields the "en" text; a language not in the languages list gives
            // LanguageNotAvailable, while a text absent from the manifest gives
            // ObjectDoesNotExist.
            Assert.Equal("Permit", manifest.GetDocumentName(null));
            Assert.Equal("Permis", manifest.GetDocumentName("fr"));
            Assert.Equal((int)BiosealError.LanguageNotAvailable, Code(() => manifest.GetDocumentName("de")));
            Assert.Equal((int)BiosealError.ObjectDoesNotExist, Code(() => manifest.GetDocumentDescription("en")));
        }

        [Fact]
        public void ExtensionsHoldTheirKeys()
        {
            using var manifest = new Manifest();
            manifest.LoadFromString(Json);
            using ExtensionList list = manifest.ExtensionList;
            Assert.Equal(2, list.Count);
            Assert.True(list.ContainsKey("zip"));
            // Enumeration keeps the JSON order of the extensions, and an extension's Keys keep the
            // order of its members, with type first.
            Assert.Equal(new[] { "photo", "zip" }, list.Cast<Extension>().Select(e => e.Name));
            using Extension photo = list["photo"];
            Assert.Equal(new[] { "type", "format" }, photo.Keys.Cast<string>());
            Assert.Equal("jpeg", photo["format"]);
            Assert.False(photo.ContainsKey("dataType"));
            list.Clear();
            Assert.Equal(0, list.Count);
        }

        [Fact]
        public void FailedLoadsAreLogged()
        {
            using var manifest = new Manifest();
            Assert.Equal((int)BiosealError.BadInputManifest, Code(() => manifest.LoadFromString("{not json")));
            // A missing manifest file is reported as ResourceNotFound.
            Assert.Equal((int)BiosealError.ResourceNotFound, Code(() => manifest.LoadFromFile("/nonexistent/manifest.json")));
            using Log log = manifest.Log;
            // Each failed load appends one Error item, in call order.
            Assert.Equal(new[] { BiosealError.BadInputManifest, BiosealError.ResourceNotFound },
                         log.Cast<LogItem>().Select(i => i.ErrorCode));
            Assert.All(log.Cast<LogItem>(), i => Assert.Equal(LogItemType.Error, i.ItemType));
        }

        [Fact]
        public void SettingLogReplacesItWithACopy()
        {
            using var source = new Manifest();
            // A top-level array is not a manifest, so the load fails and leaves a BadInputManifest
            // entry in source's log.
            Assert.ThrowsAny<BiosealException>(() => source.LoadFromString("[]"));
            using var manifest = new Manifest();
            manifest.LoadFromString(Json);
            // Assigning replaces the manifest's own log, which held the Information entry of its
            // load, so one item remains.
            manifest.Log = source.Log;
            Assert.Equal(BiosealError.BadInputManifest, manifest.Log[0].ErrorCode);
            Assert.Equal(1, manifest.Log.Count);
        }
    }
}
