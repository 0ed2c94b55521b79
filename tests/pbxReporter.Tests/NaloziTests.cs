/*
 * Tests the job lifecycle. An upload turns each sheet row into stored rows and cells with a
 * status, and incomplete forms are refused with messages. A missing sheet ends the job in
 * ERROR-KONVERT, large sheets convert whole, and deletion removes rows and file but keeps the job
 * listed. Assertions read both the database through App.Db and the rendered pages.
 */
using System.Text.Json;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace pbxReporter.Tests
{
    [Collection("app")]
    public class NaloziTests
    {
        private readonly App app;
        public NaloziTests(App app) { this.app = app; }

        /// <summary>
        /// Maps each cell of a job to "value status", keyed by column letter plus sheet row, so C6
        /// maps to "abc BADNUM".
        /// </summary>
        private Dictionary<string, string> Cells(int nalogId) => app.Db(c => c.Celije.Where(x => x.Red.NalogId == nalogId)
            .Select(x => new { x.Red.Rbr, x.Colona, x.Vrijednost, x.Status }).ToList()
            .ToDictionary(x => x.Colona + x.Rbr, x => x.Vrijednost + " " + x.Status));

        [Fact]
        public async Task An_upload_converts_its_rows_normalises_the_numbers_and_is_listed()
        {
            int paramId = await app.NewParams("c,d", "b,E,F,G");
            // Copies only the outer array, so replacing its rows leaves the shared Kontakti
            // untouched.
            var rows = App.Kontakti.Select(r => r).ToArray();
            // Row 2 gains F (a date) and G (a decimal), both listed as other columns, to check how
            // they are rendered as text.
            rows[1] = rows[1].Concat(new object[] { new DateTime(2023, 3, 15), 12.5 }).ToArray();
            // K6's mobile is written as an inline string to cover that cell type.
            rows[7] = new object[] { "K6", "Faris", new InlineString(new Text("062 111 222")), "nema", "Sarajevo" };

            int id = await app.Import(paramId, App.Xlsx("Kontakti", rows));

            var statuses = app.Db(c => c.Redovi.Where(r => r.NalogId == id).OrderBy(r => r.Rbr).Select(r => r.Rbr + r.Status).ToList());
            // Row 1 is the skipped header, empty row 7 stores nothing, and K5 has no valid number.
            // K6 stays OK on its one good number.
            Assert.Equal(new[] { "1SKIPED", "2OK", "3OK", "4OK", "5OK", "6BADNUM", "8OK" }, statuses);
            var cells = Cells(id);
            // Numbers keep only their digits, and 387 becomes 00387, so "+387 61 234-567" and
            // 38761234567 both give 0038761234567. A bare 61234567 gains a leading 0.
            Assert.Equal("0038761234567 OK", cells["C2"]);
            Assert.Equal("033123456 OK", cells["D2"]);
            Assert.Equal("061234567 OK", cells["C3"]);
            Assert.Equal("061234567 OK", cells["C4"]);
            Assert.Equal("033123456 OK", cells["D4"]);
            Assert.Equal("0038761234567 OK", cells["C5"]);
            Assert.Equal("062234567 OK", cells["D5"]);
            Assert.Equal("abc BADNUM", cells["C6"]);
            Assert.Equal("062111222 OK", cells["C8"]);
            Assert.Equal("nema BADNUM", cells["D8"]);
            // Dates render as dd.MM.yyyy and decimals with two places, so 12.5 becomes 12.50.
            Assert.Equal("15.03.2023 OK", cells["F2"]);
            Assert.Equal("12.50 OK", cells["G2"]);
            Assert.Equal("K6 OK", cells["A8"]);

            string details = await app.Http.GetStringAsync($"/Nalozi/NalogDetalji?id={id}");
            // The counts trace as follows: seven stored rows (1–6 and 8), five OK and K5 without a
            // contact. There are eleven number cells because K2 has no D, and of these abc, 12 and
            // nema are bad.
            foreach (var (label, value) in new[] { ("Status", "KONVERTOVAN"), ("Redova", "7"), ("Redova OK", "5"), ("Redova bez kontakta", "1"), ("Brojeva", "11"), ("Ispravnih brojeva", "8"), ("Neispravnih brojeva", "3") })
                Assert.Contains($"<th>{label}</th><td>{value}</td>", details);
            Assert.Contains($"<td>{id}</td><td>nalog</td><td>operater</td><td>KONVERTOVAN</td>", await app.Http.GetStringAsync("/Nalozi/ListaNaloga"));
        }

        [Fact]
        public async Task An_upload_without_file_parameter_set_or_name_is_refused()
        {
            int paramId = await app.NewParams("C", "B");
            var file = new ByteArrayContent(App.Xlsx("Kontakti", App.Kontakti));
            // Each form lacks one of file, parameter set or name, and must produce its own
            // message.
            var cases = new (string, MultipartFormDataContent)[]
            {
                ("Molimo Vas pošaljetie XLSX daoteku za konverziju", new MultipartFormDataContent { { new StringContent(paramId.ToString()), "ParametriId" }, { new StringContent("n"), "Naziv" } }),
                ("Molimo Vas odaberite parametre za konverziju datoteke", new MultipartFormDataContent { { file, "fajla", "k.xlsx" }, { new StringContent("n"), "Naziv" } }),
                ("Molimo Vas daj te naziv prenosu", new MultipartFormDataContent { { file, "fajla", "k.xlsx" }, { new StringContent(paramId.ToString()), "ParametriId" } }),
            };
            foreach (var (message, form) in cases)
            {
                // The page is HTML-decoded because the messages contain non-ASCII letters that the
                // view encodes.
                string page = System.Net.WebUtility.HtmlDecode(await (await app.Http.PostAsync("/Nalozi/NoviNalog", form)).Content.ReadAsStringAsync());
                Assert.Contains("<li>" + message + "</li>", page);
            }
        }

        [Fact]
        public async Task A_sheet_that_the_file_lacks_ends_the_job_in_error_with_the_message_logged()
        {
            // The parameter set names a sheet that the workbook does not have.
            int id = await app.Import(await app.NewParams("C", "B", sheet: "Nema"), App.Xlsx("Kontakti", App.Kontakti));

            string details = System.Net.WebUtility.HtmlDecode(await app.Http.GetStringAsync($"/Nalozi/NalogDetalji?id={id}"));
            Assert.Contains("<th>Status</th><td>ERROR-KONVERT</td>", details);
            Assert.Contains("U execlu ne postoji stranica Nema te je konverzija nemoguća</td><td>Da</td>", details);
        }

        [Fact]
        public async Task A_sheet_of_more_than_a_thousand_rows_converts_whole()
        {
            // 1500 data rows follow one header, to show the conversion is not capped at a thousand
            // rows.
            var rows = Enumerable.Range(1, 1500).Select(i => new object[] { "K" + i, "Ime", 61000000 + i }).Prepend(new object[] { "Id", "Ime", "Mobitel" }).ToArray();

            int id = await app.Import(await app.NewParams("C", "B"), App.Xlsx("Kontakti", rows));

            Assert.Equal(1500, app.Db(c => c.Redovi.Count(r => r.NalogId == id && r.Status == "OK")));
            Assert.Equal("KONVERTOVAN", app.Db(c => c.Nalozi.Find(id).Stauts));
        }

        [Fact]
        public async Task Deleting_a_job_keeps_it_listed_as_deleted_without_rows_or_file()
        {
            int id = await app.Import(await app.NewParams("C", "B"), App.Xlsx("Kontakti", App.Kontakti));
            // The stored file sits under the XlsxDirecotry setting with the job's FileName.
            string file = Path.Combine(app.Services.GetRequiredService<IConfiguration>()["XlsxDirecotry"], app.Db(c => c.Nalozi.Find(id).FileName));
            Assert.True(File.Exists(file));

            // The delete action answers with JSON whose valid flag reports success.
            var answer = JsonDocument.Parse(await (await app.Post("/Nalozi/ObrisNalog", ("nalogId", id.ToString()))).Content.ReadAsStringAsync()).RootElement;

            Assert.True(answer.GetProperty("valid").GetBoolean());
            Assert.False(File.Exists(file));
            Assert.Equal(0, app.Db(c => c.Redovi.Count(r => r.NalogId == id)));
            // The job keeps its list row, now with status Obrisan.
            Assert.Contains($"<td>{id}</td><td>nalog</td><td>operater</td><td>Obrisan</td>", await app.Http.GetStringAsync("/Nalozi/ListaNaloga"));
        }
    }
}
