/*
 * Tests the actions outside the job flow. TestXLSX reads a baza.xlsx written into the working
 * directory, UploadFiles stores posted files under wwwroot, and a client with an empty StandInUser
 * setting is refused.
 */
using System.Net;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Xunit;

namespace pbxReporter.Tests
{
    [Collection("app")]
    public class StartTests
    {
        private readonly App app;
        public StartTests(App app) { this.app = app; }

        [Fact]
        public async Task TestXLSX_returns_the_rows_of_the_db_sheet_of_baza_xlsx()
        {
            var header = new object[] { "id", "Status", "FailureCode", "FailureCause", "Napomena", "IS_ERROR", "KLINET_FIX", "KLINET_MOB", "ZIRATN_FIX", "ZIRANT_MOBILE", "SUDUZNIK_FIX", "SUDUZNIK_MOB", "IS_DEFAULT" };
            var row = new object[] { 7, "FAILED", 17, "Zauzeto", "napomena", 1, "033111222", "061111222", "033", "061", "034", "062", 0 };
            var withoutNapomena = new object[] { 8, "OK", 0, "", null, 0, "", "", "", "", "", "063", 1 };
            // The sheet must be named db. The second data row leaves Napomena null to check that
            // it comes back as an empty string.
            File.WriteAllBytes("baza.xlsx", App.Xlsx("db", new[] { header, row, withoutNapomena }));

            // Property names follow the serializer's camel-casing, which turns IS_ERROR into
            // iS_ERROR and SUDUZNIK_MOB into suduzniK_MOB.
            var rows = JsonDocument.Parse(await app.Http.GetStringAsync("/Nalozi/TestXLSX")).RootElement.EnumerateArray().ToList();

            Assert.Equal(2, rows.Count);
            var first = rows[0];
            Assert.Equal(7, first.GetProperty("id").GetInt32());
            Assert.Equal("FAILED", first.GetProperty("status").GetString());
            Assert.Equal(17, first.GetProperty("failureCode").GetInt32());
            // The values 1 and 0 in the flag columns read as true and false.
            Assert.True(first.GetProperty("iS_ERROR").GetBoolean());
            Assert.Equal("062", first.GetProperty("suduzniK_MOB").GetString());
            Assert.False(first.GetProperty("iS_DEFAULT").GetBoolean());
            Assert.Equal("", rows[1].GetProperty("napomena").GetString());
            Assert.False(rows[1].GetProperty("iS_ERROR").GetBoolean());
            Assert.Equal("063", rows[1].GetProperty("suduzniK_MOB").GetString());
            Assert.True(rows[1].GetProperty("iS_DEFAULT").GetBoolean());
        }

        [Fact]
        public async Task UploadFiles_saves_the_posted_files_into_wwwroot()
        {
            // wwwroot is relative to the working directory, where the action writes.
            Directory.CreateDirectory("wwwroot");
            string name = App.Unique();
            var form = new MultipartFormDataContent { { new ByteArrayContent(new byte[] { 1, 2, 3 }), "files", name + ".a" }, { new ByteArrayContent(new byte[] { 4, 5 }), "files", name + ".b" } };

            var answer = JsonDocument.Parse(await (await app.Http.PostAsync("/Nalozi/UploadFiles", form)).Content.ReadAsStringAsync()).RootElement;

            Assert.Equal(2, answer.GetProperty("count").GetInt32());
            // size is the total of both files: 3 + 2 = 5 bytes.
            Assert.Equal(5, answer.GetProperty("size").GetInt64());
            Assert.False(answer.TryGetProperty("env", out _));
            Assert.Equal(new byte[] { 4, 5 }, File.ReadAllBytes(Path.Combine("wwwroot", name + ".b")));

            var again = new MultipartFormDataContent { { new ByteArrayContent(new byte[] { 9 }), "files", name + ".b" } };
            // Posting a name that already exists fails and leaves the first file's bytes
            // unchanged.
            Assert.False((await app.Http.PostAsync("/Nalozi/UploadFiles", again)).IsSuccessStatusCode);
            Assert.Equal(new byte[] { 4, 5 }, File.ReadAllBytes(Path.Combine("wwwroot", name + ".b")));
        }

        [Fact]
        public async Task Without_a_signed_in_user_the_actions_are_refused()
        {
            // A copy of the app with StandInUser emptied, so no user is signed in.
            var anonymous = app.WithWebHostBuilder(b => b.UseSetting("StandInUser", "")).CreateClient();

            Assert.Equal(HttpStatusCode.Unauthorized, (await anonymous.GetAsync("/Nalozi/ListaNaloga")).StatusCode);
        }
    }
}
