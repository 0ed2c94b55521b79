/*
 * Tests parameter sets: saving and listing one, and refusing column lists that are not
 * comma-separated letters. It also checks that an empty group-by stores no item, and that
 * activating or deactivating a set shows in the job form's options.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace pbxReporter.Tests
{
    [Collection("app")]
    public class ParametriTests
    {
        private readonly App app;
        public ParametriTests(App app) { this.app = app; }

        [Fact]
        public async Task A_saved_set_is_listed_with_its_columns()
        {
            Assert.Contains("href=\"/Nalozi/ListaNaloga\"", await app.Http.GetStringAsync("/Nalozi/NoviParametar"));

            int id = await app.NewParams("C,D", "B,E", "E", skip: 2, sheet: "Popis");

            string list = await app.Http.GetStringAsync("/Nalozi/ListaParametara");
            Assert.Contains($"<td>{id}</td><td>", list);
            // The row lists id, name, type xlsxTOcsv, sheet, key, number columns, other columns,
            // rows to skip and user. The name is matched by pattern because it is random.
            Assert.Matches($"<td>{id}</td><td>t\\w+</td><td>xlsxTOcsv</td><td>Popis</td><td>A</td><td>C,D</td><td>B,E</td><td>2</td><td>operater</td>", list);
        }

        [Fact]
        public async Task Column_lists_that_are_not_comma_separated_letters_are_refused_and_nothing_is_saved()
        {
            foreach (var (field, message) in new[] { ("columnsNumber", "kolone brojeva"), ("columnsOther", "kolone za konverziju"), ("groupByColumns", "kolone za grupisanje") })
            {
                string name = App.Unique();
                // Every field is valid except the one under test, which is set to "1,B" so its
                // digit must be refused.
                var fields = new Dictionary<string, string> { ["naziv"] = name, ["sheetName"] = "Kontakti", ["colIdPk"] = "A", ["columnsNumber"] = "C", ["columnsOther"] = "B", ["rowsToSkip"] = "1", [field] = "1,B" };

                string page = await (await app.Post("/Nalozi/NoviParametar", fields.Select(f => (f.Key, f.Value)).ToArray())).Content.ReadAsStringAsync();

                Assert.Contains("Molimo vas " + message + " navedite samo slovnim oznama A-Z i odvojite iste zarezom", page);
                // The refused form must have saved nothing under the unique name.
                Assert.False(app.Db(c => c.Parametri.Any(p => p.Naziv == name)));
            }
        }

        [Fact]
        public async Task A_set_without_group_by_columns_saves_no_group_by_item()
        {
            int id = await app.NewParams("C", "B", groupBy: "");

            Assert.False(app.Db(c => c.ParametriStavke.Any(s => s.ParametarId == id && s.TipNavigation.CodeName == "GroupByColumns")));
            // With no group-by the set has six items, so the empty value adds none.
            Assert.Equal(6, app.Db(c => c.ParametriStavke.Count(s => s.ParametarId == id)));
        }

        [Fact]
        public async Task Deactivating_a_set_takes_it_out_of_the_job_form_and_activating_brings_it_back()
        {
            int id = await app.NewParams("C", "B");
            string option = $"<option value=\"{id}\">";
            // The antiforgery token is scraped from the hidden field on the list page.
            string token = Regex.Match(await app.Http.GetStringAsync("/Nalozi/ListaParametara"), "__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;

            // The action accepts only POST, and it refuses a POST that lacks the token.
            Assert.Equal(HttpStatusCode.MethodNotAllowed, (await app.Http.GetAsync($"/Nalozi/ParamUpdateFromList?id={id}&akcija=deaktiviraj")).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await app.Post($"/Nalozi/ParamUpdateFromList?id={id}&akcija=deaktiviraj")).StatusCode);
            Assert.Contains(option, await app.Http.GetStringAsync("/Nalozi/NoviNalog"));

            Assert.Equal(HttpStatusCode.Redirect, (await app.Post($"/Nalozi/ParamUpdateFromList?id={id}&akcija=deaktiviraj", ("__RequestVerificationToken", token))).StatusCode);
            Assert.DoesNotContain(option, await app.Http.GetStringAsync("/Nalozi/NoviNalog"));

            // The value aktivraj reactivates the set.
            await app.Post($"/Nalozi/ParamUpdateFromList?id={id}&akcija=aktivraj", ("__RequestVerificationToken", token));
            Assert.Contains(option, await app.Http.GetStringAsync("/Nalozi/NoviNalog"));

            // An unknown id gives 404.
            Assert.Equal(HttpStatusCode.NotFound, (await app.Post("/Nalozi/ParamUpdateFromList?id=0&akcija=aktivraj", ("__RequestVerificationToken", token))).StatusCode);
        }
    }
}
