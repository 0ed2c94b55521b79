/*
 * Serves an authorized web area for conversion jobs: listing and creating jobs from uploaded XLSX
 * files, downloading each job's source file and CSV results, and managing the conversion parameter
 * sets. Most work is handed to one Nalozi engine, built in the constructor over the same
 * ccexchangeContext the actions query directly, so reads and writes share one context per request.
 * Each download action first writes a NaloziLog row and then streams the result. TestXLSX and
 * dajMiCellText share the stringTable field, which TestXLSX fills before any cell text is read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.FileProviders;
using pbxReporter.Data.CcExchange;
using pbxReporter.Engines;
using pbxReporter.Models;
using Nalozi = pbxReporter.Engines.Nalozi;

namespace pbxReporter.Controllers
{
    [Authorize]
    [Route("[controller]/[action]")]
    public class NaloziController : Controller
    {
        /// <summary>
        /// Set only by TestXLSX. dajMiCellText reads it for shared-string cells, so it is null
        /// until TestXLSX has loaded a workbook.
        /// </summary>
        private SharedStringTablePart stringTable;
        ccexchangeContext ccexchange;
        Nalozi nalozi;
        public IConfiguration Configuration { get; }


        public ActionResult NoviNalog()
        {
            // Only active parameter sets whose ComandTip is exactly "xlsxTOcsv" are offered. Id is
            // turned into a string for the view's selection list.
            var parametri = ccexchange
                .Parametri
                .Where(x => x.ComandTip == "xlsxTOcsv" && x.Active == true)
                .Select(x => new { Naziv = x.Naziv, Id = x.Id.ToString() })
                .ToList();

            ViewData["parametri"] = parametri;
            return View();
        }

        [HttpPost]
        public ActionResult ObrisNalog(int nalogId)
        {
            // The current user's id is passed along with the job id. The engine's PocoMsg result
            // is returned unchanged as JSON.
            PocoMsg retVal = nalozi.ObrisiNalog(nalogId, UserId());
            return Json(retVal);
        }
        [HttpPost]
        [DisableRequestSizeLimit]
        public ActionResult NoviNalog(IFormFile fajla,  int ParametriId, string Naziv)
        {
            // The list is loaded again on POST so that every return View() below can redraw the
            // parameter selection.
            var parametri = ccexchange
                .Parametri
                .Where(x => x.ComandTip == "xlsxTOcsv" && x.Active == true)
                .Select(x => new { Naziv = x.Naziv, Id = x.Id.ToString() })
                .ToList();

            ViewData["parametri"] = parametri;

            // The checks run in order (file, then parameter, then name), and the first one that
            // fails returns the form with a single error.
            if (fajla == null)
            {
                ModelState.AddModelError(string.Empty, "Molimo Vas pošaljetie XLSX daoteku za konverziju");
                return View();
            }
            // A ParametriId of 0 is what model binding gives when no parameter was chosen.
            if (ParametriId == 0)
            {
                ModelState.AddModelError(string.Empty, "Molimo Vas odaberite parametre za konverziju datoteke");
                return View();
            }
            if(string.IsNullOrEmpty(Naziv))
            {
                ModelState.AddModelError(string.Empty, "Molimo Vas daj te naziv prenosu");
                return View();
            }
            try
            {
                PocoMsgId vratiMsg = nalozi.NoviNalog(fajla, ParametriId, Naziv, UserId());
                if (!vratiMsg.valid)
                {
                    ModelState.AddModelError(string.Empty, vratiMsg.msg);
                }

                // The redirect uses the id the engine returned.
                return RedirectToAction("NalogDetalji", new { id = vratiMsg.id });
            }
            catch (System.Exception ex)
            {
                // Any exception from the engine is shown as a form error instead of propagating.
                ModelState.AddModelError(string.Empty, "Neuspiješna koverza sa ex: "+ex.Message);
            }
            return View();
        }
        public ActionResult NalogDetalji(int id)
        {
            var nalogDetalji = nalozi.nalogDetalji(id);
           
            return View(nalogDetalji);
        }
        /// <summary>
        /// Streams the stored workbook from the directory set by the "XlsxDirecotry" setting. It is
        /// found by its stored FileName but offered to the browser under the Fajala name.
        /// </summary>
        public IActionResult OrginalExcelZaNalog(int id)
        {
            var nalog = ccexchange.Nalozi.Find(id);

            IFileProvider provider = new PhysicalFileProvider(Configuration.GetValue<string>("XlsxDirecotry"));
            IFileInfo fileInfo = provider.GetFileInfo(nalog.FileName);

            return File(fileInfo.CreateReadStream(), "application/octet-stream", nalog.Fajala);
        }

        /// <summary>
        /// Adds a non-error log entry stamped with local time and saves it at once. The download
        /// actions call it before building their file, so a request is logged even if a later step
        /// throws.
        /// </summary>
        private void LogPreuzimanjePodata(int nalogId, string userId, string operacije)
        {
            NaloziLog nl = new NaloziLog();
            nl.NalogId = nalogId;
            nl.Ts = DateTime.Now;
            nl.IsError = false;
            nl.UserId = userId;
            nl.Opis = operacije;
            ccexchange.NaloziLog.Add(nl);
            ccexchange.SaveChanges();
        }
        public IActionResult NeispravniBrojevi(int id)
        {
            LogPreuzimanjePodata(id, UserId(), "Preuzimanje nepispvanih telefonskih brojeva naloga");
            var nalog = ccexchange.Nalozi.Find(id);
            // For example, a Fajala of "ulaz.xlsx" gives "bads-ulaz.csv".
            var fileName = "bads-"+Path.GetFileNameWithoutExtension(nalog.Fajala)+".csv";
            var listBadNumbers = nalozi.neispravniBrojevi(id);
            string csvString = nalozi.ListToStringNeispravniBrojevi(listBadNumbers);
            // The CSV text is encoded as UTF-8 bytes with no byte order mark.
            var bytes = System.Text.Encoding.UTF8.GetBytes(csvString);

            return File(bytes,"text/csv", fileName);

        }

        public IActionResult CSVData(int id)
        {
            LogPreuzimanjePodata(id, UserId(), "Preuzimanje CSV podataka za kampanju");
            var nalog = ccexchange.Nalozi.Find(id);
            // A Fajala of "ulaz.xlsx" gives "ulaz.csv".
            var fileName = Path.GetFileNameWithoutExtension(nalog.Fajala) + ".csv";
            var csvString = nalozi.csvData(id);
            var bytes = System.Text.Encoding.UTF8.GetBytes(csvString);
            return File(bytes, "text/csv", fileName);
        }

        public IActionResult NeispravniRedovi(int id)
        {
            LogPreuzimanjePodata(id, UserId(), "Preuzimanje nepispvanih redova naloga");
            var nalog = ccexchange.Nalozi.Find(id);
            // A Fajala of "ulaz.xlsx" gives "badRows-ulaz.csv".
            var fileName = "badRows-" + Path.GetFileNameWithoutExtension(nalog.Fajala) + ".csv";
            var csvString = nalozi.neispravniRedovi(id);
            var bytes = System.Text.Encoding.UTF8.GetBytes(csvString);
            return File(bytes, "text/csv", fileName);
        }



        public NaloziController(ccexchangeContext ccexchangeContext, IConfiguration _Configuration)
        {
            ccexchange = ccexchangeContext;
            // The engine gets the same context and configuration, so its changes and this
            // controller's are saved through one context.
            nalozi = new Nalozi(ccexchange, _Configuration);
            Configuration = _Configuration;
        }

        public IActionResult ListaNaloga()
        {
            var listaNaloga =  nalozi.listaNaloga();
            return View(listaNaloga);
        }


        /// <summary>
        /// Reads the "db" sheet of baza.xlsx from the working directory into dbFailuresRow objects
        /// and returns them as JSON. The first row is treated as a header.
        /// </summary>
        public JsonResult TestXLSX()
        {
            var retVal = new List<dbFailuresRow>();
            // Open a SpreadsheetDocument based on a package.
            using (SpreadsheetDocument spreadsheetDocument = SpreadsheetDocument.Open("baza.xlsx", false))
            {
                // Retrieve a reference to the workbook part.
                WorkbookPart wbPart = spreadsheetDocument.WorkbookPart;
                string sheetId = string.Empty;
                try
                {
                    // First throws when no sheet is named "db", and that is rethrown as an
                    // ArgumentException.
                    sheetId = wbPart.Workbook.Descendants<Sheet>().First(s => s.Name == "db").Id;
                }
                catch (Exception ex)
                {
                    throw new ArgumentException("nisam našao odgovarajuće sheet name" + ex.Message);
                }

                // Retrieve a reference to the "db" worksheet.
                WorksheetPart worksheetPart = (WorksheetPart)wbPart.GetPartById(sheetId);
                SheetData sheetData = worksheetPart.Worksheet.Elements<SheetData>().First();

                // This must be set before dajMiCellText runs on any cell, because shared-string
                // cells are resolved through it.
                stringTable = wbPart.
                 GetPartsOfType<SharedStringTablePart>()
                 .FirstOrDefault();

                if (stringTable == null)
                {
                    throw new ArgumentException("stringTable mi je null nesto nije u redu sa excelom");
                }
                // Iterate through all Rows in the worksheet.
                var rows = sheetData.Elements<Row>().ToList();
                var brojac = 0;
                foreach (Row row in rows)
                {
                    // preskačem header
                    if(brojac==0)
                    {
                        brojac++;
                        continue;
                    }

                    // Iterate through all the cells in a row.
                    int brojac1 = 0;
                    dbFailuresRow failuresRow = new dbFailuresRow();
                    // Builds a fixed 13-slot list for columns A to M by matching each cell's
                    // column name. A column with no cell gets null, which dajMiCellText reads as
                    // an empty string.
                    var cells = Enumerable.Range(0, 13).Select(i => row.Elements<Cell>().FirstOrDefault(c => nalozi.CellColumnName(c) == ((char)('A' + i)).ToString())).ToList();
                    // brojac1 is pre-incremented on each following line, so the cells are read in
                    // slot order 0 to 12. An empty id or FailureCode cell makes int.Parse throw.
                    failuresRow.id = int.Parse( dajMiCellText(cells[brojac1]));
                    failuresRow.Status = dajMiCellText(cells[++brojac1]);
                    failuresRow.FailureCode = int.Parse(dajMiCellText(cells[++brojac1]));
                    failuresRow.FailureCause = dajMiCellText(cells[++brojac1]);
                    failuresRow.Napomena = dajMiCellText(cells[++brojac1]);
                    // Only the exact text "1" counts as true. Anything else, including an empty
                    // cell, gives false.
                    failuresRow.IS_ERROR = dajMiCellText(cells[++brojac1]) == "1" ? true : false;
                    failuresRow.KLINET_FIX = dajMiCellText(cells[++brojac1]);
                    failuresRow.KLINET_MOB = dajMiCellText(cells[++brojac1]);
                    failuresRow.ZIRATN_FIX = dajMiCellText(cells[++brojac1]);
                    failuresRow.ZIRANT_MOBILE = dajMiCellText(cells[++brojac1]);
                    failuresRow.SUDUZNIK_FIX = dajMiCellText(cells[++brojac1]);
                    failuresRow.SUDUZNIK_MOB = dajMiCellText(cells[++brojac1]);
                    failuresRow.IS_DEFAULT = dajMiCellText(cells[++brojac1])== "1" ? true : false;
                    retVal.Add(failuresRow);
                }



            }
            return Json(retVal);
        }
        /// <summary>
        /// Returns a cell's display text, or an empty string for a null cell or an empty numeric
        /// cell. For a shared-string cell whose value is "3", it returns the text of the fourth
        /// entry in stringTable. Any other DataType gives an empty string.
        /// </summary>
        private string dajMiCellText(Cell cc)
        {
           var retVal = string.Empty;
            if (cc == null) return retVal;
            if (cc.DataType == null || cc.DataType == CellValues.Number)
            {
                if (cc.CellValue != null)
                {
                    retVal = cc.CellValue.InnerText;
                }
            }
            else if (cc.DataType == CellValues.SharedString)
            {
                retVal = stringTable.SharedStringTable.ElementAt(int.Parse(cc.CellValue.InnerText)).InnerText;
            }
            else if (cc.DataType == CellValues.InlineString)
            {
                retVal = cc.InlineString.InnerText;
            }
            return retVal;
        }
        [HttpPost]
        public async Task<IActionResult> UploadFiles(List<IFormFile> files)
        {
            // The total counts every file, including empty ones that are skipped below.
            var size = files.Sum(f => f.Length);

            foreach (var formFile in files)
            {
                if (formFile.Length > 0)
                {
                    // Files are saved under wwwroot in the working directory. Path.GetFileName
                    // keeps only the file-name part of the client's name. FileMode.CreateNew
                    // throws an IOException when a file with that name already exists.
                    using (var stream = new FileStream(Path.Combine(Environment.CurrentDirectory, "wwwroot", Path.GetFileName(formFile.FileName)), FileMode.CreateNew))
                    {
                        await formFile.CopyToAsync(stream);
                    }
                }
            }

            // count is the number of files received, not the number written.
            return Ok(new { count = files.Count, size });
        }

        public ActionResult ListaParametara()
        {
            var retVal = nalozi.paramDocs();
            return View(retVal);
        }
        public IActionResult NoviParametar()
        {
            var paramDoc = new ParamDoc();
            // New parameter sets start with command type "XLSXTOCSV", while the POST handler
            // stores them with "xlsxTOcsv".
            paramDoc.commandTip = "XLSXTOCSV";
            // The column choices are filled again on every render, because ViewData does not
            // survive between requests.
            ViewData["kolone"] = kolone();
            return View("NoviParametar", paramDoc);
        }
        [HttpPost]
        public IActionResult NoviParametar(ParamDoc model)
        {
            ViewData["kolone"] = kolone();
            if (ModelState.IsValid)
            {
                try
                {
                    // columnsNumber and columnsOther must both pass the letter-list check.
                    // groupByColumns is checked only when it is given.
                    var isValid = validateAZsting(model.columnsNumber);
                    if (!isValid)
                    {
                        ModelState.AddModelError("columnsNumber", "Molimo vas kolone brojeva navedite samo slovnim oznama A-Z i odvojite iste zarezom");
                        return View("NoviParametar", model);
                    }
                    isValid = validateAZsting(model.columnsOther);
                    if (!isValid)
                    {
                        ModelState.AddModelError("columnsOther", "Molimo vas kolone za konverziju navedite samo slovnim oznama A-Z i odvojite iste zarezom");
                        return View("NoviParametar", model);
                    }
                    if (!string.IsNullOrEmpty(model.groupByColumns))
                    {
                        isValid = validateAZsting(model.groupByColumns);
                        if (!isValid)
                        {
                            ModelState.AddModelError("groupByColumns", "Molimo vas kolone za grupisanje navedite samo slovnim oznama A-Z i odvojite iste zarezom");
                            return View("NoviParametar", model);
                        }
                    }
                    // The engine can still reject the model, and its message is shown as a
                    // form-wide error.
                    var upisiParametar = nalozi.UpisiParametar(model, UserId(), "xlsxTOcsv");
                    if (!upisiParametar.valid)
                    {
                        ModelState.AddModelError(string.Empty, upisiParametar.msg);
                        return View("NoviParametar", model);
                    }
                    return RedirectToAction("ListaParametara", "Nalozi");

                }
                catch (Exception ex)
                {
                    ModelState.AddModelError(string.Empty, "Sistemksa greška kod upisa ex:" + ex.Message);
                }

            }

            return View("NoviParametar", model);
        }

        private string UserId()
        {
            // Assumes the identity is a ClaimsIdentity with a NameIdentifier claim. If that claim
            // is missing, .Value is read on null and throws.
            var claimsIdentity = (System.Security.Claims.ClaimsIdentity)User.Identity;
            var claims = claimsIdentity.Claims;
            var user_Id = claims.FirstOrDefault(s => s.Type == System.Security.Claims.ClaimTypes.NameIdentifier).Value;
            return user_Id;
        }
        /// <summary>
        /// Accepts a comma-separated list of letter-only column names. "A,B,AC" passes. "A, B"
        /// fails because of the space, and "A,,B" or "A," fail because of the empty item.
        /// </summary>
        private bool validateAZsting(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return false;
            }
            if (string.IsNullOrWhiteSpace(s))
            {
                return false;
            }

            var parse = s.Split(',').ToList();
            foreach (var item in parse)
            {
                if (!System.Text.RegularExpressions.Regex.IsMatch(item, "^[a-zA-Z]+$"))
                {
                    return false;
                }
            }
            return true;

        }

        /// <summary>
        /// Returns 52 column labels: "A" to "Z" at indexes 0 to 25, then "AA" to "AZ", so index 26
        /// is "AA".
        /// </summary>
        private List<string> kolone()
        {
            List<string> retVal = new List<string>();
            for (char c = 'A'; c <= 'Z'; c++)
            {
                retVal.Add(c.ToString());
            }
            for (char c = 'A'; c <= 'Z'; c++)
            {
                retVal.Add("A"+c.ToString());
            }
            return retVal;
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ParamUpdateFromList(int id, string akcija)
        {
            var parametar = ccexchange.Parametri.Find(id);
            if (parametar == null) return NotFound();
            parametar.Ts = DateTime.Now;
            parametar.UserId = UserId();
            // Only "aktivraj" and "deaktiviraj" change Active. Any other value still saves the new
            // Ts and UserId.
            switch (akcija)
            {
                case "aktivraj":
                    parametar.Active = true;
                    break;
                case "deaktiviraj":
                    parametar.Active = false;
                    break;
            }
            ccexchange.Parametri.Update(parametar);
            ccexchange.SaveChanges();

            return RedirectToAction("ListaParametara");
        }

    }
}
