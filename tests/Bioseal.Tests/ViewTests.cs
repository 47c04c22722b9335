/*
 * Tests the views built from a verified seal: document names and supported languages, the HTML
 * view and which fields it shows, and the JSON and XML renderings of header and payload. Each test
 * verifies a message carrying a small base64 photo through the shared SealMaker, then builds and
 * reads the views on the Bioseal.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Xunit;

namespace galnerix.Bioseal.Tests
{
    public class ViewTests
    {
        static readonly SealMaker Maker = new SealMaker();
        /// <summary>
        /// Four bytes, base64-encoded; the HTML view embeds this text unchanged in a PNG data URL.
        /// </summary>
        static readonly string Photo = Convert.ToBase64String(new byte[] { 0x89, 0x50, 0x4E, 0x47 });

        static JsonObject Message()
        {
            JsonObject message = SealMaker.Message();
            message["payload"]["photo"] = Photo;
            return message;
        }

        /// <summary>
        /// BuildHtmlView fills HtmlView for one language and authentication state; HtmlView stays
        /// empty until it is called.
        /// </summary>
        static string Html(Bioseal seal, string language = "en", bool userAuthenticated = false)
        {
            seal.BuildHtmlView(language, userAuthenticated);
            return seal.HtmlView;
        }

        [Fact]
        public void DocumentTextAndLanguages()
        {
            using Bioseal seal = Maker.Verify(Message());
            // A text missing in one language gives null for that language rather than another
            // language's text.
            Assert.Equal(new[] { "en", "fr" }, seal.SupportedLanguages.Cast<string>());
            Assert.Equal("Titre de séjour", seal.GetDocumentName("fr"));
            Assert.Equal("A test permit", seal.GetDocumentDescription("en"));
            Assert.Null(seal.GetDocumentDescription("fr"));
        }

        [Fact]
        public void HtmlViewShowsWhatVisibilityAllows()
        {
            using Bioseal seal = Maker.Verify(Message());
            Assert.Equal("", seal.HtmlView);
            string html = Html(seal);
            Assert.Contains("<title>Residence permit</title>", html);
            // Field values are HTML-escaped, so the angle brackets in the name come out as
            // entities.
            Assert.Contains("<th>Name</th><td>Ada &lt;Lovelace&gt;</td>", html);
            Assert.Contains("<th>Birth date</th>", html);
            Assert.Contains("<th>Sex</th><td>Female</td>", html);
            // The secret field does not appear here, and pin is shown only when userAuthenticated
            // is true.
            Assert.DoesNotContain("secret", html);
            Assert.DoesNotContain("<th>pin</th>", html);
            Assert.Contains($"<img src=\"data:image/png;base64,{Photo}\">", html);
            Assert.Contains("<th>pin</th><td>1234</td>", Html(seal, "en", true));
            Assert.Contains("<th>Nom</th>", Html(seal, "fr"));
            // A language the seal does not support throws LanguageNotAvailable.
            Assert.Equal((int)BiosealError.LanguageNotAvailable, Assert.Throws<BiosealException>(() => seal.BuildHtmlView("de", false)).HResult);
        }

        [Fact]
        public void HtmlViewHidesFieldsWhoseConditionFails()
        {
            using var seal = new Bioseal();
            seal.ExternalResourceCallback = Maker.Answer();
            // With a failed signature the birth date is hidden while sex stays; with an expired
            // seal it is the other way round, so each field depends on its own check.
            seal.VerifyFromString(Maker.Seal(Message(), tamper: b => Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(b).Replace("PERMIT", "PERMIS"))));
            Assert.DoesNotContain("Birth date", Html(seal));
            Assert.Contains("<th>Sex</th>", Html(seal));

            JsonObject expired = Message();
            expired["expires"] = "2020-01-01";
            seal.VerifyFromString(Maker.Seal(expired));
            Assert.DoesNotContain("<th>Sex</th>", Html(seal));
            Assert.Contains("Birth date", Html(seal));
        }

        [Fact]
        public void VdsAsJsonHoldsHeaderAndPayload()
        {
            using Bioseal seal = Maker.Verify(Message());
            // A null indent gives a single line, and an indent string gives multiline output with
            // that indent; both parse to the same JSON, with payload beside header rather than
            // inside it.
            string line = seal.BuildVdsAsJson(null);
            Assert.DoesNotContain("\n", line);
            JsonNode vds = JsonNode.Parse(line);
            Assert.Equal("FR01", (string)vds["header"]["iac"]);
            Assert.Equal(1001, (int)vds["header"]["manifestId"]);
            Assert.Equal("Ada <Lovelace>", (string)vds["payload"]["name"]);
            Assert.Null(vds["header"]["payload"]);
            string indented = seal.BuildVdsAsJson("    ");
            Assert.Contains("\n    \"header\": {\n        \"format\": 3,", indented);
            Assert.True(JsonNode.DeepEquals(vds, JsonNode.Parse(indented)));
        }

        [Fact]
        public void VdsAsXmlUsesTheLanguageLabels()
        {
            using Bioseal seal = Maker.Verify(Message());
            // Header values are written as plain elements, while each payload field carries its
            // name and a label in the requested language.
            XDocument xml = XDocument.Parse(seal.BuildVdsAsXml("fr"));
            Assert.Equal("PERMIT", xml.Root.Element("header").Element("documentType").Value);
            XElement name = xml.Root.Element("payload").Elements("field").Single(f => (string)f.Attribute("name") == "name");
            Assert.Equal(("Nom", "Ada <Lovelace>"), ((string)name.Attribute("label"), name.Value));
            Assert.Equal("Name", (string)XDocument.Parse(seal.BuildVdsAsXml("en")).Root.Element("payload").Element("field").Attribute("label"));
        }
    }
}
