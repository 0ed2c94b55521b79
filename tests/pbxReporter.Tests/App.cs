/*
 * An xUnit fixture that starts the web app in-process once for every test class in the "app"
 * collection and drives it over HTTP. Tests make a parameter set with NewParams, which finds the
 * new id by its unique name. They then pass that id and a workbook built by Xlsx to Import, which
 * reads the new job's id from the redirect. Db opens a fresh scope for each query, so no tracked
 * entities carry over between reads.
 */
using System.Globalization;
using System.Net;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using pbxReporter.Data.CcExchange;
using Xunit;

namespace pbxReporter.Tests
{
    /// <summary>
    /// Ties the fixture to the collection name that every test class uses, so they all share one
    /// App and run one after another.
    /// </summary>
    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<App> { }

    /// <summary>
    /// The running app over HTTP, signed in by the stand-in, against the MariaDB of db.sh; its
    /// helpers make parameter sets, jobs and XLSX files through the app's own forms.
    /// </summary>
    public class App : WebApplicationFactory<Program>
    {
        /// <summary>
        /// Redirects are not followed, so tests can assert the Redirect status and Import can parse
        /// the Location header. The client is created once and reused.
        /// </summary>
        public HttpClient Http => http ??= CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        private HttpClient http;

        /// <summary>The contacts sheet most tests import: header, five rows, one empty row, one more.</summary>
        public static readonly object[][] Kontakti =
        {
            new object[] { "Id", "Ime", "Mobitel", "Fiksni", "Grad" },
            new object[] { "K1", "Ana", "+387 61 234-567", "033/123-456", "Sarajevo" },
            new object[] { "K2", "Bojan", "61234567", null, "Mostar" },
            new object[] { "K3", "Cana", 61234567, 33123456, "Sarajevo" },
            new object[] { "K4", "Dino", 38761234567L, "062/234-567", "Tuzla" },
            new object[] { "K5", "Edo", "abc", "12", "Tuzla" },
            new object[] { },
            new object[] { "K6", "Faris", "062 111 222", "nema", "Sarajevo" },
        };

        /// <summary>
        /// Runs the query on a context taken from a new DI scope. The scope is disposed on return,
        /// so the query must materialise its result (Single, ToList, Count) rather than hand back a
        /// deferred query.
        /// </summary>
        public T Db<T>(Func<ccexchangeContext, T> query)
        {
            using var scope = Services.CreateScope();
            return query(scope.ServiceProvider.GetRequiredService<ccexchangeContext>());
        }

        /// <summary>
        /// Sends the pairs as a URL-encoded form, in the given order and with any duplicate keys
        /// kept.
        /// </summary>
        public Task<HttpResponseMessage> Post(string path, params (string, string)[] fields) =>
            Http.PostAsync(path, new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2))));

        /// <summary>
        /// Returns "t" plus the first 12 hex digits of a new GUID, so a parameter set can be found
        /// again by name.
        /// </summary>
        public static string Unique() => "t" + Guid.NewGuid().ToString("N")[..12];

        /// <summary>Saves a parameter set through the form and returns its id.</summary>
        public async Task<int> NewParams(string numbers, string others, string groupBy = "", int skip = 1, bool header = false, string sheet = "Kontakti")
        {
            // The unique name is the only handle on the new set, because the form answers with a
            // redirect and not the id. Column A is always the key column.
            string name = Unique();
            var r = await Post("/Nalozi/NoviParametar", ("naziv", name), ("sheetName", sheet), ("colIdPk", "A"), ("columnsNumber", numbers),
                ("columnsOther", others), ("groupByColumns", groupBy), ("rowsToSkip", skip.ToString()), ("fillCsvHeader", header.ToString()));
            // A redirect means the form passed validation. A refused form returns its page
            // instead, and this assert fails.
            Assert.Equal(HttpStatusCode.Redirect, r.StatusCode);
            return Db(c => c.Parametri.Single(p => p.Naziv == name).Id);
        }

        /// <summary>Uploads a workbook through the job form and returns the id of the job it made.</summary>
        public async Task<int> Import(int paramId, byte[] xlsx, string fileName = "kontakti.xlsx")
        {
            // Every job made here is named "nalog", and the listing assertions rely on that.
            var form = new MultipartFormDataContent { { new ByteArrayContent(xlsx), "fajla", fileName }, { new StringContent(paramId.ToString()), "ParametriId" }, { new StringContent("nalog"), "Naziv" } };
            var r = await Http.PostAsync("/Nalozi/NoviNalog", form);
            Assert.Equal(HttpStatusCode.Redirect, r.StatusCode);
            // The job id is whatever follows "id=" in the redirect target, so a Location ending in
            // "?id=42" yields 42.
            return int.Parse(r.Headers.Location.ToString().Split("id=")[1]);
        }

        /// <summary>A workbook of one sheet: strings go to the shared-string table, InlineString stays in its cell, DateTime to a date style, the rest as numbers.</summary>
        public static byte[] Xlsx(string sheet, object[][] rows)
        {
            var stream = new MemoryStream();
            using (var document = SpreadsheetDocument.Create(stream, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
            {
                var workbook = document.AddWorkbookPart();
                workbook.Workbook = new Workbook();
                var strings = workbook.AddNewPart<SharedStringTablePart>();
                strings.SharedStringTable = new SharedStringTable();
                var data = new SheetData();
                for (int r = 0; r < rows.Length; r++)
                {
                    // Row indexes are 1-based and follow the array position. An empty inner array
                    // still yields an empty row, so later rows keep their sheet numbers, such as
                    // row 8 for K6.
                    var row = new Row { RowIndex = (uint)(r + 1) };
                    for (int c = 0; c < rows[r].Length; c++)
                    {
                        // The column letter is 'A' plus the index, so index 2 of the third array
                        // gives C3.
                        var cell = new Cell { CellReference = (char)('A' + c) + (r + 1).ToString() };
                        switch (rows[r][c])
                        {
                            // continue moves on to the next column, so a null leaves no cell at
                            // all rather than an empty one.
                            case null: continue;
                            case string s:
                                // Each string gets its own shared-string entry, duplicates
                                // included. The cell stores that entry's zero-based index, which
                                // is the table's count minus one.
                                strings.SharedStringTable.AppendChild(new SharedStringItem(new Text(s)));
                                cell.DataType = CellValues.SharedString;
                                cell.CellValue = new CellValue((strings.SharedStringTable.Count() - 1).ToString());
                                break;
                            case InlineString s:
                                cell.DataType = CellValues.InlineString;
                                cell.InlineString = s;
                                break;
                            case DateTime d:
                                cell.StyleIndex = 9;
                                // Dates are stored as OLE Automation serial numbers, written with
                                // the invariant culture so the decimal separator is always '.'.
                                cell.CellValue = new CellValue(d.ToOADate().ToString(CultureInfo.InvariantCulture));
                                break;
                            default:
                                // Other values become untyped numeric cells formatted in the
                                // invariant culture, so 12.5 is stored as "12.5".
                                cell.CellValue = new CellValue(Convert.ToString(rows[r][c], CultureInfo.InvariantCulture));
                                break;
                        }
                        row.Append(cell);
                    }
                    data.Append(row);
                }
                var worksheet = workbook.AddNewPart<WorksheetPart>();
                worksheet.Worksheet = new Worksheet(data);
                // The sheet is registered under the caller's name, so a parameter set's sheetName
                // finds it only if the names match.
                workbook.Workbook.AppendChild(new Sheets(new Sheet { Id = workbook.GetIdOfPart(worksheet), SheetId = 1, Name = sheet }));
            }
            // Read only after the using block has disposed the document, which is what writes the
            // package into the stream.
            return stream.ToArray();
        }
    }
}
