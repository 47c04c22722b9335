/*
 * Verifies reading payload values through Field. One seal carries every JSON kind: some are typed
 * by the manifest (Date, Time, Timestamp, Binary and their arrays), the rest are inferred from the
 * JSON, and an optional aux object can be added. The tests then check typed reads, key order, time
 * zone offsets, localized labels and values, visibility, and the error codes of wrong reads, which
 * Code takes from the exception's HResult.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

namespace galnerix.Bioseal.Tests
{
    public class FieldTests
    {
        /// <summary>
        /// Only fields listed here get a declared type; born also has labels in both languages and
        /// a NotExpired visibility, and sex has a value map but no type.
        /// </summary>
        const string Manifest = @"{""manifestId"": 1001, ""languages"": [""en"", ""fr""],
            ""fields"": {
                ""born"": {""type"": ""Date"", ""label"": {""en"": ""Born"", ""fr"": ""Né""}, ""visibility"": ""NotExpired""},
                ""alarm"": {""type"": ""Time""}, ""stamp"": {""type"": ""Timestamp""}, ""blob"": {""type"": ""Binary""},
                ""dates"": {""type"": ""DateArray""}, ""stamps"": {""type"": ""TimestampArray""}, ""blobs"": {""type"": ""BinaryArray""},
                ""sex"": {""label"": {""en"": ""Sex"", ""fr"": ""Sexe""}, ""values"": {""en"": {""F"": ""Female""}, ""fr"": {""F"": ""Femme""}}}}}";

        static readonly SealMaker Maker = new SealMaker();

        static string B64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

        static Bioseal Verify(JsonObject aux = null)
        {
            JsonObject message = SealMaker.Message();
            // Doubled braces are literal braces in the interpolated string; blob and blobs hold
            // base64 of UTF-8 text.
            message["payload"] = JsonNode.Parse($@"{{""born"": ""1990-12-10"", ""alarm"": ""07:30:00"", ""stamp"": 1700000000,
                ""blob"": ""{B64("hello")}"", ""count"": 42, ""ratio"": 1.5, ""flag"": true, ""text"": ""plain"",
                ""nested"": {{""b"": 1, ""a"": 2}}, ""nothing"": null, ""ints"": [1, 2, 3], ""bools"": [true, false, true],
                ""floats"": [0.5, 2], ""strings"": [""x"", ""y""], ""dates"": [""2020-01-02"", ""2021-03-04""],
                ""stamps"": [0, 86400], ""objects"": [{{""k"": 1}}, {{""k"": 2}}], ""blobs"": [""{B64("ab")}"", ""{B64("cd")}""],
                ""sex"": ""F""}}");
            if (aux != null)
            {
                // Added only when asked for, so ContainsAuxData can be tested both ways.
                message["aux"] = aux;
            }
            return Maker.Verify(message, Manifest);
        }

        static int Code(Action call) => Assert.Throws<BiosealException>(call).HResult;

        [Fact]
        public void EachKindReadsBack()
        {
            using Bioseal seal = Verify();
            using Field p = seal.Payload;
            Assert.Equal(("payload", FieldType.Object), (p.Name, p.FieldType));
            Assert.Equal(FieldType.Date, p["born"].FieldType);
            Assert.Equal("1990-12-10", p["born"].ValueAsDate.ToString());
            // A Date field yields a date without a valid time part.
            Assert.True(p["born"].ValueAsDate.IsDateValid());
            Assert.False(p["born"].ValueAsDate.IsTimeValid());
            Assert.Equal("07:30:00", p["alarm"].ValueAsTime.ToString());
            Assert.Equal(FieldType.Timestamp, p["stamp"].FieldType);
            Assert.Equal(1700000000L, p["stamp"].ValueAsTimestamp);
            // 1700000000 seconds since the Unix epoch, shown with no offset applied.
            Assert.Equal("2023-11-14T22:13:20", p["stamp"].ValueAsDateTime.ToString());
            Assert.Equal("hello", Encoding.UTF8.GetString(p["blob"].ValueAsBinary));
            Assert.Equal(42L, p["count"].ValueAsInteger);
            Assert.Equal(1.5f, p["ratio"].ValueAsFloat);
            Assert.True(p["flag"].ValueAsBoolean);
            Assert.Equal("plain", p["text"].ValueAsString);
            Assert.Equal(FieldType.Object, p["nested"].FieldType);
            Assert.True(p["nothing"].IsNull);
            Assert.False(p["text"].IsNull);
            Assert.Equal(new long[] { 1, 2, 3 }, p["ints"].ValueAsIntegerArray);
            Assert.Equal(new[] { true, false, true }, p["bools"].ValueAsBooleanArray);
            // The integer 2 reads back as 2f in a float array.
            Assert.Equal(new[] { 0.5f, 2f }, p["floats"].ValueAsFloatArray);
            Assert.Equal(new[] { "x", "y" }, p["strings"].ValueAsStringArray.Cast<string>());
            Assert.Equal(new[] { "2020-01-02", "2021-03-04" }, p["dates"].ValueAsDateTimeArray.Cast<DateTime>().Select(d => d.ToString()));
            Assert.Equal(new long[] { 0, 86400 }, p["stamps"].ValueAsTimestampArray);
            // 86400 seconds is exactly one day past the epoch, so the time part is midnight.
            Assert.Equal("1970-01-02T00:00:00", p["stamps"].ValueAsDateTimeArray[1].ToString());
            Assert.Equal(FieldType.ObjectArray, p["objects"].FieldType);
            Assert.Equal(2L, p["objects"].GetObjectAtIndex(1)["k"].ValueAsInteger);
            Assert.Equal("cd", Encoding.UTF8.GetString(p["blobs"].GetBinaryAtIndex(1)));
            // On an array field, Count is its element count.
            Assert.Equal(3, p["ints"].Count);
        }

        [Fact]
        public void KeysKeepTheJsonOrder()
        {
            using Bioseal seal = Verify();
            using Field p = seal.Payload;
            Assert.Equal("born", p.Keys[0]);
            // The members of nested come out as written, b before a, and are not sorted by name.
            Assert.Equal(new[] { "b", "a" }, p["nested"].Cast<Field>().Select(f => f.Name));
            // The IListSource view yields the same fields in the same order.
            Assert.Equal(new long[] { 1, 2 }, ((IListSource)p["nested"]).GetList().Cast<Field>().Select(f => f.ValueAsInteger));
            Assert.Equal(p.Keys.Count, p.Count);
            Assert.True(p.ContainsKey("sex"));
            Assert.False(p.ContainsKey("age"));
        }

        [Fact]
        public void AuxDataIsItsOwnObject()
        {
            using Bioseal seal = Verify(new JsonObject { ["batch"] = 7 });
            Assert.True(seal.ContainsAuxData);
            using Field aux = seal.AuxData;
            Assert.Equal("aux", aux.Name);
            Assert.Equal(7L, aux["batch"].ValueAsInteger);
            using Bioseal plain = Verify();
            Assert.False(plain.ContainsAuxData);
        }

        [Fact]
        public void TimeZoneOffsetShiftsTimestampsOnly()
        {
            using Bioseal seal = Verify();
            // A seal-wide offset of 3600 seconds moves timestamps one hour later; date fields are
            // untouched.
            seal.SetTimeZoneOffset(3600);
            using Field p = seal.Payload;
            Assert.Equal("2023-11-14T23:13:20", p["stamp"].ValueAsDateTime.ToString());
            Assert.Equal("1990-12-10", p["born"].ValueAsDate.ToString());
            using Field stamp = p["stamp"];
            // A field's own offset overrides the seal's: -7200 puts the stamp two hours before its
            // UTC time.
            stamp.SetTimeZoneOffset(-7200);
            Assert.Equal("2023-11-14T20:13:20", stamp.ValueAsDateTime.ToString());
        }

        [Fact]
        public void LabelsAndValuesFollowTheManifest()
        {
            using Bioseal seal = Verify();
            using Field p = seal.Payload;
            Assert.Equal(("Born", "Né"), (p["born"].GetLocalizedLabel("en"), p["born"].GetLocalizedLabel("fr")));
            Assert.Equal(("Female", "Femme"), (p["sex"].GetLocalizedValue("en"), p["sex"].GetLocalizedValue("fr")));
            // A field without a label falls back to its name in any language, and a value without
            // a map falls back to its text; a null language is accepted.
            Assert.Equal(("count", "42"), (p["count"].GetLocalizedLabel("fr"), p["count"].GetLocalizedValue(null)));
            Assert.Equal(VisibilityCondition.NotExpired, p["born"].VisibilityCondition);
            // Fields without a visibility default to Always.
            Assert.Equal(VisibilityCondition.Always, p["count"].VisibilityCondition);
            // A language outside the manifest's languages throws LanguageNotAvailable.
            Assert.Equal((int)BiosealError.LanguageNotAvailable, Code(() => p["born"].GetLocalizedLabel("de")));
        }

        [Fact]
        public void WrongReadsFail()
        {
            using Bioseal seal = Verify();
            using Field p = seal.Payload;
            // Asking a string field for an integer, or a date field for bytes, fails with
            // InvalidParameter.
            Assert.Equal((int)BiosealError.InvalidParameter, Code(() => _ = p["text"].ValueAsInteger));
            Assert.Equal((int)BiosealError.InvalidParameter, Code(() => _ = p["born"].ValueAsBinary));
            // objects has two elements, so index 2 is out of range and is reported as
            // InvalidParameter.
            Assert.Equal((int)BiosealError.InvalidParameter, Code(() => p["objects"].GetObjectAtIndex(2)));
            // Get on an absent key throws ObjectDoesNotExist.
            Assert.Equal((int)BiosealError.ObjectDoesNotExist, Code(() => p.Get("age")));
            // Reading a date from a JSON null gives null instead of throwing.
            Assert.Null(p["nothing"].ValueAsDate);
        }
    }
}
