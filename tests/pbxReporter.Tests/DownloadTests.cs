/*
 * Tests the job download endpoints: the campaign CSV in plain, header and grouped forms, the
 * bad-number and bad-row CSVs, the original upload, and csvDataOrg called directly on
 * Engines.Nalozi. Most tests import Kontakti with numbers in C,D and other columns B,E, so the
 * expected text is built from those rows.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace pbxReporter.Tests
{
    [Collection("app")]
    public class DownloadTests
    {
        private readonly App app;
        public DownloadTests(App app) { this.app = app; }

        /// <summary>
        /// The five OK rows, with K5 the only BADNUM row left out. Each line holds the row's valid
        /// numbers joined by '-', then B, E and key A. For K1, "+387 61 234-567" and "033/123-456"
        /// become 0038761234567-033123456.
        /// </summary>
        private const string OkRows =
            "\"0038761234567-033123456\",\"Ana\",\"Sarajevo\",\"K1\"\n" +
            "\"061234567\",\"Bojan\",\"Mostar\",\"K2\"\n" +
            "\"061234567-033123456\",\"Cana\",\"Sarajevo\",\"K3\"\n" +
            "\"0038761234567-062234567\",\"Dino\",\"Tuzla\",\"K4\"\n" +
            "\"062111222\",\"Faris\",\"Sarajevo\",\"K6\"\n";

        private async Task<int> Import(string groupBy = "", int skip = 1, bool header = false) =>
            await app.Import(await app.NewParams("C,D", "B,E", groupBy, skip, header), App.Xlsx("Kontakti", App.Kontakti));

        [Fact]
        public async Task The_campaign_csv_has_a_line_per_ok_row_and_each_download_is_logged()
        {
            int id = await Import();

            // Without FillCsvHeader the first line is empty, hence the leading newline.
            Assert.Equal("\n" + OkRows, await app.Http.GetStringAsync($"/Nalozi/CSVData?id={id}"));
            // Lower-case column letters must produce the same file.
            int lowerCase = await app.Import(await app.NewParams("c,d", "b,e"), App.Xlsx("Kontakti", App.Kontakti));
            Assert.Equal("\n" + OkRows, await app.Http.GetStringAsync($"/Nalozi/CSVData?id={lowerCase}"));
            // These downloads only create log entries; their content is checked in other tests.
            await app.Http.GetAsync($"/Nalozi/NeispravniBrojevi?id={id}");
            await app.Http.GetAsync($"/Nalozi/NeispravniRedovi?id={id}");

            string details = await app.Http.GetStringAsync($"/Nalozi/NalogDetalji?id={id}");
            // Each download must be logged under user operater with its own description.
            foreach (var opis in new[] { "Preuzimanje CSV podataka za kampanju", "Preuzimanje nepispvanih telefonskih brojeva naloga", "Preuzimanje nepispvanih redova naloga" })
                Assert.Contains($"<td>operater</td><td>{opis}</td>", details);
        }

        [Fact]
        public async Task With_FillCsvHeader_the_campaign_csv_starts_with_the_names_of_the_first_row()
        {
            // With skip 0 the first row is kept and supplies the header names, and the number
            // column is headed TelNumber.
            int id = await Import(skip: 0, header: true);

            Assert.Equal("\"TelNumber\",\"Ime\",\"Grad\",\"Id\"\n" + OkRows, await app.Http.GetStringAsync($"/Nalozi/CSVData?id={id}"));
        }

        [Fact]
        public async Task Grouped_the_campaign_csv_has_a_line_per_group_with_each_number_once()
        {
            // Grouped by E (Grad), Sarajevo gathers K1, K3 and K6. Its numbers are C's
            // 0038761234567, 061234567 and 062111222, then D's 033123456, which K1 and K3 share
            // but which is written once. Groups appear in first-seen order, and the widest group
            // fixes the header, with later members' columns suffixed 1 and 2. Tuzla has only Dino,
            // because K5 is BADNUM.
            int id = await app.Import(await app.NewParams("C,D", "E,B", "E", 0, true), App.Xlsx("Kontakti", App.Kontakti));

            Assert.Equal(
                "\"TelNumber\",\"Grad\",\"Id\",\"Ime\",\"Id 1\",\"Ime 1\",\"Id 2\",\"Ime 2\"\n" +
                "\"0038761234567-061234567-062111222-033123456\",\"Sarajevo\",\"K1\",\"Ana\",\"K3\",\"Cana\",\"K6\",\"Faris\"\n" +
                "\"061234567\",\"Mostar\",\"K2\",\"Bojan\"\n" +
                "\"0038761234567-062234567\",\"Tuzla\",\"K4\",\"Dino\"\n",
                await app.Http.GetStringAsync($"/Nalozi/CSVData?id={id}"));

            // The group column leads each line even when it is not among the other columns.
            id = await app.Import(await app.NewParams("C,D", "B", "E", 0, true), App.Xlsx("Kontakti", App.Kontakti));
            Assert.StartsWith("\"TelNumber\",\"Grad\",\"Id\",\"Ime\",\"Id 1\",\"Ime 1\",\"Id 2\",\"Ime 2\"\n", await app.Http.GetStringAsync($"/Nalozi/CSVData?id={id}"));

            // Grouping by E and the unique key A makes every group a single row, so no numbered
            // columns appear.
            id = await app.Import(await app.NewParams("C,D", "E", "E,A", 0, true), App.Xlsx("Kontakti", App.Kontakti));
            Assert.StartsWith("\"TelNumber\",\"Grad\",\"Id\"\n\"0038761234567-033123456\",\"Sarajevo\",\"K1\"\n", await app.Http.GetStringAsync($"/Nalozi/CSVData?id={id}"));
        }

        [Fact]
        public async Task The_bad_numbers_and_bad_rows_csvs_list_the_BADNUM_cells_and_rows()
        {
            int id = await Import();

            var badNumbers = (await app.Http.GetStringAsync($"/Nalozi/NeispravniBrojevi?id={id}")).Split('\n');
            Assert.Equal("\"Rbr\",\"Kolona\",\"Broj\",\"PK\"", badNumbers[0]);
            // Line order is not asserted, so the bad numbers are sorted. K6 appears because its D
            // is bad, although its valid C keeps the row OK.
            Assert.Equal(new[] { "\"6\",\"C\",\"abc\",\"K5\"", "\"6\",\"D\",\"12\",\"K5\"", "\"8\",\"D\",\"nema\",\"K6\"" }, badNumbers.Skip(1).Where(l => l != "").Order());

            // Only K5, whose numbers are both bad, is a bad row, and its values are listed under
            // the number columns C and D.
            Assert.Equal("\"RBR\",\"PK\",\"C\",\"D\"\n\"6\",\"K5\",\"abc\",\"12\"\n", await app.Http.GetStringAsync($"/Nalozi/NeispravniRedovi?id={id}"));
        }

        [Fact]
        public async Task The_original_file_comes_back_byte_for_byte_under_its_uploaded_name()
        {
            byte[] xlsx = App.Xlsx("Kontakti", App.Kontakti);
            int id = await app.Import(await app.NewParams("C", "B"), xlsx, "moji kontakti.xlsx");

            var response = await app.Http.GetAsync($"/Nalozi/OrginalExcelZaNalog?id={id}");

            // The uploaded name, space included, must come back in the filename* parameter.
            Assert.Equal("moji kontakti.xlsx", response.Content.Headers.ContentDisposition.FileNameStar);
            Assert.Equal(xlsx, await response.Content.ReadAsByteArrayAsync());
        }

        [Fact]
        public async Task csvDataOrg_gives_the_ok_rows_with_the_key_column_first()
        {
            int id = await Import();

            // Called in-process with a context from Db and the app's configuration. Unlike
            // CSVData, it places the key column right after the number.
            string csv = app.Db(c => new Engines.Nalozi(c, app.Services.GetRequiredService<IConfiguration>()).csvDataOrg(id));

            Assert.Equal("\n" +
                "\"0038761234567-033123456\",\"K1\",\"Ana\",\"Sarajevo\"\n" +
                "\"061234567\",\"K2\",\"Bojan\",\"Mostar\"\n" +
                "\"061234567-033123456\",\"K3\",\"Cana\",\"Sarajevo\"\n" +
                "\"0038761234567-062234567\",\"K4\",\"Dino\",\"Tuzla\"\n" +
                "\"062111222\",\"K6\",\"Faris\",\"Sarajevo\"\n", csv);
        }
    }
}
