/*
 * Turns uploaded spreadsheets of phone numbers into stored rows and cells for an order (Nalozi),
 * and reads those cells back as statistics and CSV exports. Each order points to a parameter set
 * whose items, told apart by their type's CodeName, name the sheet, the phone columns (ColNumber),
 * the other columns (ColOther), the key column (ColIdPk), the group-by columns, the header flag
 * and the number of rows to skip. NoviNalog saves the upload and then calls obradiDatoteku, which
 * reads the sheet, cleans phone values through parseTelephoneNumber and jesamLiPhone, and writes
 * rows in batches. obradiDatoteku sets the shared stringTable field before dajMiCellText reads it,
 * and it may swap the ccExchange context partway through. The export methods and ObrisiNalog only
 * work on data that has already been imported.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using Microsoft.AspNetCore.Http;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using MySqlConnector;
using pbxReporter.Data.CcExchange;
using pbxReporter.Models;

namespace pbxReporter.Engines
{
    /// <summary>
    /// Engine over the ccexchange database context that creates, imports, reports on and deletes
    /// orders and their parameter sets.
    /// </summary>
    public class Nalozi
    {
        /// <summary>
        /// Not readonly, because obradiDatoteku disposes this context every 1000 stored rows and
        /// puts a new one here; the callers that run after it use whichever context is current.
        /// </summary>
        private ccexchangeContext ccExchange;
        private IConfiguration Configuration { get; }
        /// <summary>
        /// Shared string part of the workbook being imported, set in obradiDatoteku and read by
        /// dajMiCellText for SharedString cells; it only holds a value during or after an import.
        /// </summary>
        private SharedStringTablePart stringTable;

        public Nalozi(ccexchangeContext context, IConfiguration _Configuration)
        {
            this.ccExchange = context;
            this.Configuration = _Configuration;
        }

        /// <summary>
        /// Builds the detail view of one order: row and cell counts by status, the parameter values
        /// flattened to comma-separated strings, and the log entries; an unknown id gives status
        /// "404" and an empty log list instead of null.
        /// </summary>
        public NalogDetalji nalogDetalji(int id)
        {
            NalogDetalji o = new NalogDetalji();
            // Loads the rows with their cells, the parameter set and the log in one query, so that
            // every count below runs in memory on this single graph.
            var nalog = ccExchange.Nalozi.Include(c => c.Redovi).ThenInclude(c => c.Celije).Include(f => f.Parametri).Include(log => log.NaloziLog).Where(x => x.Id == id).FirstOrDefault();

            if (nalog == null)
            {
                o.status = "404";
                o.id = 0;
                o.naziv = "Nepostjeći nalog";
                o.naloziLogs = new List<Data.CcExchange.NaloziLog>(); 
                return o;
            }

            // Selects the items of the parameter set that this order uses, with their type loaded,
            // because every lookup below filters on TipNavigation.CodeName.
            List<ParametriStavke> parametri = ccExchange.ParametriStavke.Include(c => c.TipNavigation).Where(x => x.Parametar.Nalozi.Where(f => f.Id == id).Any()).ToList();

            // When the parameter has no ColNumber items, brojeva counts cells in column "A".
            // brojevaIspravnih and neispravnih have no such default, so in that case they count
            // zero.
            o.brojeva = nalog.Redovi.SelectMany(x => x.Celije).Where(x =>
            parametri.Where(s => s.TipNavigation.CodeName == "ColNumber")
                .DefaultIfEmpty(new ParametriStavke { Vrijednost = "A" }).Select(f => f.Vrijednost.ToUpper()).ToList().Contains(x.Colona)).Count();

            // Counts the phone-column cells with status "OK"; neispravnih counts the rest, so with
            // ColNumber items present the two add up to brojeva. For example, 3 rows with columns
            // B and C give at most 6 cells, and if one of them is BADNUM the counts are 5 and 1.
            o.brojevaIspravnih = nalog.Redovi.SelectMany(x => x.Celije).Where(x =>
            x.Status == "OK" &&
            parametri.Where(s => s.TipNavigation.CodeName == "ColNumber")
                .Select(f => f.Vrijednost.ToUpper()).ToList().Contains(x.Colona)).Count();

            // Only the first ColIdPk item is used, and the value is null when the set has none.
            o.colIdPk = parametri.Where(x => x.TipNavigation.CodeName == "ColIdPk").Select(x => x.Vrijednost).FirstOrDefault();
            o.columnsNumber = string.Join(",", parametri.Where(x => x.TipNavigation.CodeName == "ColNumber").Select(x => x.Vrijednost).ToList());
            o.columnsOther = string.Join(",", parametri.Where(x => x.TipNavigation.CodeName == "ColOther").Select(x => x.Vrijednost).ToList());
            o.commandTip = nalog.Parametri.ComandTip;
            o.id = nalog.Id;
            o.korisnik = nalog.User;
            o.naloziLogs = nalog.NaloziLog.ToList();
            o.naziv = nalog.Naziv;
            o.neispravnih = nalog.Redovi.SelectMany(x => x.Celije).Where(x =>
            x.Status != "OK" &&
            parametri.Where(s => s.TipNavigation.CodeName == "ColNumber")
                .Select(f => f.Vrijednost.ToUpper()).ToList().Contains(x.Colona)).Count();
            // The row counts go by row status; rows stored as SKIPED count in redova but in none
            // of the three status counts.
            o.redova = nalog.Redovi.Count();
            o.redovaBezKontakta = nalog.Redovi.Where(x => x.Status == "BADNUM").Count();
            o.redovaError = nalog.Redovi.Where(x => x.Status == "ERROR").Count();
            o.redovaOk = nalog.Redovi.Where(x => x.Status == "OK").Count();
            // The type code is spelled "RowsToScip" just as UpisiParametar stores it; a missing
            // item falls back to "0", while a value that is not a number makes int.Parse throw.
            o.rowsToSkip = int.Parse(parametri.Where(x => x.TipNavigation.CodeName == "RowsToScip").Select(x => x.Vrijednost).FirstOrDefault() ?? "0");
            o.sheetName = parametri.Where(x => x.TipNavigation.CodeName == "sheetName").Select(x => x.Vrijednost).FirstOrDefault();
            o.status = nalog.Stauts;
            o.ts = nalog.Ts.Value;
            o.imeFajle = nalog.Fajala;
            o.paramName = nalog.Parametri?.Naziv;
            o.fileName = nalog.FileName;
            o.groupByColumns = string.Join(",", parametri.Where(x => x.TipNavigation.CodeName == "GroupByColumns").Select(x => x.Vrijednost).ToList());
            // UpisiParametar stores bool.ToString(), "True" or "False", which bool.Parse reads
            // case-insensitively; when the item is missing, the value is false.
            o.fillCsvHeader = bool.Parse(parametri.Where(x => x.TipNavigation.CodeName == "FillCsvHeader").Select(x => x.Vrijednost).FirstOrDefault() ?? "false");


            return o;
        }

        /// <summary>
        /// Lists each BADNUM cell in the order's phone columns, along with its row number and the
        /// value of the key column in the same row, through a raw SQL query mapped to
        /// NeispravniBrojevi.
        /// </summary>
        public List<NeispravniBrojevi> neispravniBrojevi(int nalogId)
        {
            List<NeispravniBrojevi> o = new List<NeispravniBrojevi>();
            // Key column and phone column letters are taken as stored, without upper-casing, so
            // they have to match the Colona values saved at import.
            var pk = ccExchange.ParametriStavke.Where(x => x.Parametar.Nalozi.Where(n => n.Id == nalogId).Any() && x.TipNavigation.CodeName == "ColIdPk").Select(f => f.Vrijednost).FirstOrDefault();
            List<string> kolone = ccExchange.ParametriStavke.Where(x => x.Parametar.Nalozi.Where(n => n.Id == nalogId).Any() && x.TipNavigation.CodeName == "ColNumber").Select(f => f.Vrijednost).ToList();

            List<MySqlParameter> parameters = new List<MySqlParameter>() {
                     new MySqlParameter("@nalogId",nalogId)
                    ,new MySqlParameter("@pkKol", pk)
                };

            // Each phone column gets its own numbered parameter; with kolone ["B","C"] the IN list
            // below becomes "(@kol0,@kol1 )", so column names are never spliced into the SQL text.
            for (int i = 0; i < kolone.Count; i++)
                parameters.Add(new MySqlParameter("@kol" + i, kolone[i]));

            // The key cell is joined with a left outer join, so a bad number still appears when
            // its row has no key cell, with pk null.
            string query = @"select   redovi.rbr  
                                    ,cwn.colona ,cwn.vrijednost as broj  ,cpk.vrijednost as pk  ,cwn.id as id
                            from nalozi 
                            inner join redovi on nalozi.id = redovi.nalogId
                            inner join celije cwn on redovi.id = cwn.redId 
                            left outer join celije cpk on redovi.id = cpk.redId and cpk.colona = @pkKol
                            where nalozi.id = @nalogId and cwn.colona in (" + string.Join(",", kolone.Select((k, i) => "@kol" + i)) + " )and cwn.status = 'BADNUM'";

            // AsNoTracking, because the result is only read and NeispravniBrojevi is filled
            // straight from the query columns.
            o = ccExchange.NeispravniBrojevi.FromSqlRaw(query, parameters.ToArray()).AsNoTracking().ToList();

            return o;
        }

        /// <summary>
        /// Formats neispravniBrojevi output as CSV: a fixed header "Rbr","Kolona","Broj","PK" and
        /// one line per entry, with each value wrapped in double quotes as it is, so a null value
        /// gives "".
        /// </summary>
        public string ListToStringNeispravniBrojevi(List<NeispravniBrojevi> brojevi)
        {
            string o = @"""Rbr"",""Kolona"",""Broj"",""PK""" + Environment.NewLine;

            foreach (var broj in brojevi)
                o += @"""" + broj.rbr + @""",""" + broj.colona + @""",""" + broj.broj + @""",""" + broj.pk + @"""" + Environment.NewLine;

            return o;
        }

        /// <summary>
        /// Exports the BADNUM rows of an order as CSV: row number, key value, then one column per
        /// phone column, with the header listing those column letters.
        /// </summary>
        public string neispravniRedovi(int nalogId)
        {
            // Only rows whose own status is BADNUM, meaning rows where no phone cell could be
            // parsed; rows with at least one good number are left out even if they have bad ones.
            List<Redovi> brojevi = ccExchange.Redovi.Include(c => c.Celije).Where(x => x.NalogId == nalogId && x.Status == "BADNUM").ToList();
            List<string> kolone = ccExchange.ParametriStavke.Where(x => x.Parametar.Nalozi.Where(n => n.Id == nalogId).Any() && x.TipNavigation.CodeName == "ColNumber").Select(f => f.Vrijednost.ToUpper()).ToList();
            string pkCol = ccExchange.ParametriStavke.Where(x => x.Parametar.Nalozi.Where(n => n.Id == nalogId).Any() && x.TipNavigation.CodeName == "ColIdPk").Select(f => f.Vrijednost.ToUpper()).FirstOrDefault();
            // Header columns follow the ColNumber items in the order the query returns them, and
            // the row loop below uses the same list, so headers and values stay aligned.
            string o = @"""RBR"",""PK""," + string.Join(",", kolone.Select(x => @"""" + x + @"""").ToList()) + Environment.NewLine; ;

            foreach (var row in brojevi)
            {
                // A row with no key cell gets "" in the PK field, because FirstOrDefault gives
                // null and concatenating null adds nothing.
                string newRow = @"""" + row.Rbr + @""""
                    + @"," + @"""" + row.Celije.Where(x => x.Colona == pkCol).Select(f => f.Vrijednost).FirstOrDefault() + @"""";

                // Each phone column adds one quoted field, and a column with no cell in this row
                // still adds "" so every line has the same width as the header.
                foreach (var kol in kolone)
                    newRow += @",""" + row.Celije.Where(x => x.Colona == kol).Select(f => f.Vrijednost).FirstOrDefault() + @"""" ?? string.Empty;

                o += newRow + Environment.NewLine;
            }

            return o;
        }

        /// <summary>
        /// Older CSV export without grouping or header: one line per OK row, with the phone numbers
        /// joined by "-" followed by the other columns, the key column first.
        /// </summary>
        public string csvDataOrg(int nalogId)
        {
            string o = string.Empty;
            // The output always starts with an empty line where a header would go.
            o += Environment.NewLine;
            List<Redovi> redovi = ccExchange.Redovi.Include(c => c.Celije).Where(x => x.NalogId == nalogId && x.Status == "OK").ToList();
            List<string> kolone = ccExchange.ParametriStavke.Where(x => x.Parametar.Nalozi.Where(n => n.Id == nalogId).Any() && x.TipNavigation.CodeName == "ColNumber").OrderBy(x => x.Rbr).Select(f => f.Vrijednost.ToUpper()).ToList();
            List<string> othersCol = ccExchange.ParametriStavke.Where(x => x.Parametar.Nalozi.Where(n => n.Id == nalogId).Any() && x.TipNavigation.CodeName == "ColOther").OrderBy(x => x.Rbr).Select(f => f.Vrijednost.ToUpper()).ToList();
            string pkCol = ccExchange.ParametriStavke.Where(x => x.Parametar.Nalozi.Where(n => n.Id == nalogId).Any() && x.TipNavigation.CodeName == "ColIdPk").Select(f => f.Vrijednost.ToUpper()).FirstOrDefault();

            // The key column is put first among the other columns unless it is already listed
            // among them, in which case it keeps its place.
            if (!othersCol.Contains(pkCol)) othersCol.Insert(0, pkCol);

            // Rows are written in their sheet row order.
            foreach (var row in redovi.OrderBy(x => x.Rbr))
            {
                List<string> parts = new List<string>();
                // Only OK cells count, so a BADNUM number in an OK row is left out of the joined
                // value.
                foreach (var coln in kolone) parts.Add(row.Celije.Where(x => x.Status == "OK" && coln == x.Colona).Select(f => f.Vrijednost).FirstOrDefault());

                // Empty parts are dropped before the join; with B="061111111", C missing and
                // D="062222222" the field is "061111111-062222222".
                string telNumber = @"""" + string.Join("-", parts.Where(s => !string.IsNullOrEmpty(s))) + @"""";

                // A missing cell gives an empty quoted field, so every line has 1 +
                // othersCol.Count fields.
                foreach (var kol in othersCol) telNumber += @",""" + (row.Celije.Where(x => x.Colona == kol).Select(f => f.Vrijednost).FirstOrDefault() ?? string.Empty) + @"""";


                o += telNumber + Environment.NewLine;
            }

            return o;
        }

        /// <summary>
        /// CSV export of an order's OK rows; it groups rows with equal values in the GroupByColumns
        /// into one line when such columns exist, and otherwise writes one line per row. An
        /// optional header row is built from the first stored row.
        /// </summary>
        public string csvData(int nalogId)
        {
            string o = string.Empty;

            List<Redovi> redovi = ccExchange.Redovi.Include(c => c.Celije).Where(x => x.NalogId == nalogId && x.Status == "OK").ToList();
            List<string> kolone = ccExchange.ParametriStavke.Where(x => x.Parametar.Nalozi.Where(n => n.Id == nalogId).Any() && x.TipNavigation.CodeName == "ColNumber").OrderBy(x => x.Rbr).Select(f => f.Vrijednost.ToUpper()).ToList();
            List<string> othersCol = ccExchange.ParametriStavke.Where(x => x.Parametar.Nalozi.Where(n => n.Id == nalogId).Any() && x.TipNavigation.CodeName == "ColOther").OrderBy(x => x.Rbr).Select(f => f.Vrijednost.ToUpper()).ToList();
            List<string> groupByCol = ccExchange.ParametriStavke.Where(x => x.Parametar.Nalozi.Where(n => n.Id == nalogId).Any() && x.TipNavigation.CodeName == "GroupByColumns").OrderBy(x => x.Rbr).Select(f => f.Vrijednost.ToUpper()).ToList();
            string pkCol = ccExchange.ParametriStavke.Where(x => x.Parametar.Nalozi.Where(n => n.Id == nalogId).Any() && x.TipNavigation.CodeName == "ColIdPk").Select(f => f.Vrijednost.ToUpper()).FirstOrDefault();
            // The value is upper-cased before bool.Parse, which is harmless because parsing
            // ignores case; a missing item gives false.
            bool fillCsvHeader = bool.Parse(ccExchange.ParametriStavke.Where(x => x.Parametar.Nalozi.Where(n => n.Id == nalogId).Any() && x.TipNavigation.CodeName == "FillCsvHeader").Select(f => f.Vrijednost.ToUpper()).FirstOrDefault() ?? "false");

            // Unlike csvDataOrg, the key column goes at the end of the other columns when it is
            // missing from them.
            if (!othersCol.Contains(pkCol)) othersCol.Add(pkCol);

            // Grouped branch: every distinct combination of group-column values becomes one CSV
            // line.
            if (groupByCol != null && groupByCol.Count > 0)
            {
                // The anonymous key has 30 fixed slots, c0 to c29. Slot n holds the row's value in
                // the n-th group column, and ElementAtOrDefault gives null for slots past
                // groupByCol.Count, so only the first 30 group columns take part in the key.
                var groupRows = redovi
                .OrderBy(x => x.Rbr)
                .GroupBy(x => new
                {
                    c0 = x.Celije.Where(f => f.Colona == groupByCol.ElementAtOrDefault(0)).Select(f => f.Vrijednost).FirstOrDefault(),
                    c1 = x.Celije.Where(f => f.Colona == groupByCol.ElementAtOrDefault(1)).Select(f => f.Vrijednost).FirstOrDefault(),
                    c2 = x.Celije.Where(f => f.Colona == groupByCol.ElementAtOrDefault(2)).Select(f => f.Vrijednost).FirstOrDefault(),
                    c3 = x.Celije.Where(f => f.Colona == groupByCol.ElementAtOrDefault(3)).Select(f => f.Vrijednost).FirstOrDefault(),
                    c4 = x.Celije.Where(f => f.Colona == groupByCol.ElementAtOrDefault(4)).Select(f => f.Vrijednost).FirstOrDefault(),
                    c5 = x.Celije.Where(f => f.Colona == groupByCol.ElementAtOrDefault(5)).Select(f => f.Vrijednost).FirstOrDefault(),
                    c6 = x.Celije.Where(f => f.Colona == groupByCol.ElementAtOrDefault(6)).Select(f => f.Vrijednost).FirstOrDefault(),
                    c7 = x.Celije.Where(f => f.Colona == groupByCol.ElementAtOrDefault(7)).Select(f => f.Vrijednost).FirstOrDefault(),
                    c8 = x.Celije.Where(f => f.Colona == groupByCol.ElementAtOrDefault(8)).Select(f => f.Vrijednost).FirstOrDefault(),
                    c9 = x.Celije.Where(f => f.Colona == groupByCol.ElementAtOrDefault(9)).Select(f => f.Vrijednost).FirstOrDefault(),
                    c10 = x.Celije.Where(f => f.Colona == groupByCol.ElementAtOrDefault(10)).Select(f => f.Vrijednost).FirstOrDefault(),
                    c11 = x.Celije.Where(f => f.Colona == groupByCol.ElementAtOrDefault(11)).Select(f => f.Vrijednost).FirstOrDefault(),
                    c12 = x.Celije.Where(f => f.Colona == groupByCol.ElementAtOrDefault(12)).Select(f => f.Vrijednost).FirstOrDefault(),
                    c13 = x.Celije.Where(f => f.Colona == groupByCol.ElementAtOrDefault(13)).Select(f => f.Vrijednost).FirstOrDefault(),
                    c14 = x.Celije.Where(f => f.Colona == groupByCol.ElementAtOrDefault(14)).Select(f => f.Vrijednost).FirstOrDefault(),
                    c15 = x.Celije.Where(f => f.Colona == groupByCol.ElementAtOrDefault(15)).Select(f => f.Vrijednost).FirstOrDefault(),
                    c16 = x.Celije.Where(f => f.Colona == groupByCol.ElementAtOrDefault(16)).Select(f => f.Vrijednost).FirstOrDefault(),
                    c17 = x.Celije.Where(f => f.Colona == groupByCol.ElementAtOrDefault(17)).Select(f => f.Vrijednost).FirstOrDefault(),
                    c18 = x.Celije.Where(f => f.Colona == groupByCol.ElementAtOrDefault(18)).Select(f => f.Vrijednost).FirstOrDefault(),
                    c19 = x.Celije.Where(f => f.Colona == groupByCol.ElementAtOrDefault(19)).Select(f => f.Vrijednost).FirstOrDefault(),
                    c20 = x.Celije.Where(f => f.Colona == groupByCol.ElementAtOrDefault(20)).Select(f => f.Vrijednost).FirstOrDefault(),
                    c21 = x.Celije.Where(f => f.Colona == groupByCol.ElementAtOrDefault(21)).Select(f => f.Vrijednost).FirstOrDefault(),
                    c22 = x.Celije.Where(f => f.Colona == groupByCol.ElementAtOrDefault(22)).Select(f => f.Vrijednost).FirstOrDefault(),
                    c23 = x.Celije.Where(f => f.Colona == groupByCol.ElementAtOrDefault(23)).Select(f => f.Vrijednost).FirstOrDefault(),
                    c24 = x.Celije.Where(f => f.Colona == groupByCol.ElementAtOrDefault(24)).Select(f => f.Vrijednost).FirstOrDefault(),
                    c25 = x.Celije.Where(f => f.Colona == groupByCol.ElementAtOrDefault(25)).Select(f => f.Vrijednost).FirstOrDefault(),
                    c26 = x.Celije.Where(f => f.Colona == groupByCol.ElementAtOrDefault(26)).Select(f => f.Vrijednost).FirstOrDefault(),
                    c27 = x.Celije.Where(f => f.Colona == groupByCol.ElementAtOrDefault(27)).Select(f => f.Vrijednost).FirstOrDefault(),
                    c28 = x.Celije.Where(f => f.Colona == groupByCol.ElementAtOrDefault(28)).Select(f => f.Vrijednost).FirstOrDefault(),
                    c29 = x.Celije.Where(f => f.Colona == groupByCol.ElementAtOrDefault(29)).Select(f => f.Vrijednost).FirstOrDefault(),
                });

                // Flattens each group into the cells of all its rows, kept in row order, because
                // the rows were sorted before grouping.
                var grupe = groupRows.Select(f => new { celije = f.SelectMany(x => x.Celije).ToList() }).ToList();

                List<List<string>> csvRows = new List<List<string>>();

                foreach (var row in grupe)
                {
                    List<string> newRow = new List<string>();
                    List<string> parts = new List<string>();
                    // Collects the distinct OK values of each phone column across the group, phone
                    // column by phone column. Two rows that both hold B="061111111" add that
                    // number once.
                    foreach (var coln in kolone) parts.AddRange(row.celije.Where(x => x.Status == "OK" && coln == x.Colona).GroupBy(x => x.Vrijednost).Select(x => x.Key));
                    // A group without a single OK phone value produces no line at all.
                    if (parts.Count == 0) continue;
                    newRow.Add(string.Join("-", parts.Where(s => !string.IsNullOrEmpty(s))));

                    // One field per group column, taken from the first cell of that column in the
                    // group; all rows in the group share this value by construction.
                    foreach (var kol in groupByCol) newRow.Add(row.celije.Where(x => x.Colona == kol).Select(f => f.Vrijednost).FirstOrDefault() ?? string.Empty);

                    // Adds every non-group other column of every row in the group, ordered by row
                    // and then by column letter. A group of 2 rows with 3 such columns adds 6
                    // fields, so line width grows with group size. Red is available because the
                    // cells were loaded through Include from their rows.
                    foreach (var celija in row.celije.Where(x => othersCol.Contains(x.Colona) && !groupByCol.Contains(x.Colona)).OrderBy(x => x.Red.Rbr).ThenBy(x => x.Colona).ToList())
                        newRow.Add(celija.Vrijednost ?? string.Empty);

                    csvRows.Add(newRow);
                }

                // No qualifying group means an empty result with no leading newline, unlike the
                // other paths.
                if (csvRows.Count == 0) return string.Empty;


                // The widest line decides how many repeated blocks of header names are needed;
                // narrower lines are not padded.
                int maxCol = csvRows.Max(x => x.Count());


                if (fillCsvHeader)
                {
                    // The header names come from the order's lowest-numbered stored row, whatever
                    // its status, since this query does not filter on status.
                    Redovi headerRow = ccExchange.Redovi.Include(c => c.Celije).Where(x => x.NalogId == nalogId).OrderBy(x => x.Rbr).Take(1).FirstOrDefault();
                    List<string> header = new List<string>();
                    if (headerRow != null)
                    {
                        header.Add("TelNumber");

                        foreach (string grupCol in groupByCol) header.Add(headerRow.Celije.Where(x => x.Colona == grupCol).Select(x => x.Vrijednost).FirstOrDefault());

                        // This counts how many times the block of other columns repeats. With
                        // maxCol = 8, one group column and three other non-group columns, it is
                        // (8-1-1)/3 = 2. When every other column is also a group column there is
                        // no block, and the loop does not run.
                        List<string> blockCols = othersCol.Where(x => !groupByCol.Contains(x)).OrderBy(x => x).ToList();
                        for (int i = 0; i < ((maxCol - 1 - groupByCol.Count) / Math.Max(1, blockCols.Count)); i++)
                        {
                            foreach (var otherCol in blockCols)
                            {
                                // Header names come from the first stored row of the order, which
                                // is usually the sheet's own header row, in the column order of
                                // the blocks above. Repeated blocks get a suffix, as in "Name 1".
                                var headerName = headerRow.Celije.Where(x => x.Colona == otherCol).Select(x => x.Vrijednost).FirstOrDefault() + (i == 0 ? "" : " " + i);
                                header.Add(headerName);
                            }
                        }

                        csvRows.Insert(0, header);
                    }
                }
                else
                {
                    // Without a header, the grouped output starts with an empty line, as the
                    // ungrouped branch and csvDataOrg do.
                    o += Environment.NewLine;
                }
                


                // Each field is quoted and followed by a comma, and the trailing comma is then
                // cut; every line has at least one field, so the Remove always finds one.
                foreach (var csvRow in csvRows)
                {
                    foreach (var csvCol in csvRow) o += @"""" + csvCol + @""",";
                    o = o.Remove(o.Length - 1, 1) + Environment.NewLine;
                }

            }
            else
            {
                // Ungrouped branch: a header when requested, then one line per OK row, laid out as
                // in csvDataOrg except that the key column comes last.
                if (fillCsvHeader)
                {
                    Redovi headerRow = ccExchange.Redovi.Include(c => c.Celije).Where(x => x.NalogId == nalogId).OrderBy(x => x.Rbr).Take(1).FirstOrDefault();

                    if (headerRow != null)
                    {
                        // The header only appears when the order has at least one stored row;
                        // otherwise the output starts directly with data and has no empty line.
                        o += @"""TelNumber""";

                        foreach (var otherCol in othersCol)
                            o += @",""" + headerRow.Celije.Where(x => x.Colona == otherCol).Select(x => x.Vrijednost).FirstOrDefault() + @"""";

                        o += Environment.NewLine;
                    }
                }
                else
                {
                    o += Environment.NewLine;
                }

                // Same line layout as csvDataOrg: the phone numbers joined by "-", then one quoted
                // field for each other column.
                foreach (var row in redovi.OrderBy(x => x.Rbr))
                {
                    List<string> parts = new List<string>();
                    foreach (var coln in kolone) parts.Add(row.Celije.Where(x => x.Status == "OK" && coln == x.Colona).Select(f => f.Vrijednost).FirstOrDefault());

                    string telNumber = @"""" + string.Join("-", parts.Where(s => !string.IsNullOrEmpty(s))) + @"""";

                    foreach (var kol in othersCol) telNumber += @",""" + (row.Celije.Where(x => x.Colona == kol).Select(f => f.Vrijednost).FirstOrDefault() ?? string.Empty) + @"""";


                    o += telNumber + Environment.NewLine;
                }
            }

            return o;
        }

        /// <summary>
        /// Lists every parameter set by id, with its single-valued items (key column, sheet name,
        /// rows to skip) and its phone and other columns as comma-separated strings in Rbr order.
        /// </summary>
        public List<ParamDoc> paramDocs()
        {
            // The whole mapping runs inside one query projection; each single-valued field takes
            // the first item of its type in the set.
            var o = ccExchange.Parametri.OrderBy(x => x.Id).Select(x => new ParamDoc
            {
                id = x.Id,
                korisnik = x.UserId,
                aktivan = x.Active.Value,
                colIdPk = x.ParametriStavke.Where(y => y.TipNavigation.CodeName == "ColIdPk").FirstOrDefault().Vrijednost
                , naziv = x.Naziv,
                ts = x.Ts,
                commandTip = x.ComandTip,
                sheetName = x.ParametriStavke.Where(y => y.TipNavigation.CodeName == "sheetName").FirstOrDefault().Vrijednost,
                columnsNumber = string.Join(",", x.ParametriStavke.Where(y => y.TipNavigation.CodeName == "ColNumber").OrderBy(f => f.Rbr).Select(f => f.Vrijednost).ToList()),
                columnsOther = string.Join(",", x.ParametriStavke.Where(y => y.TipNavigation.CodeName == "ColOther").OrderBy(f => f.Rbr).Select(f => f.Vrijednost).ToList()),
                rowsToSkip = int.Parse(x.ParametriStavke.Where(y => y.TipNavigation.CodeName == "RowsToScip").FirstOrDefault().Vrijednost ?? "0")
            }).ToList();

            return o;
        }

        /// <summary>
        /// Saves a parameter set and its items in one SaveChanges. ParametarId is read before the
        /// insert and is still 0 at that point, so the items are linked through Parametar and get
        /// the key EF Core assigns when it saves.
        /// </summary>
        public PocoMsg UpisiParametar(ParamDoc paramDoc, string userId, string commandTip)
        {
            PocoMsg o = new PocoMsg();

            Data.CcExchange.Parametri noviParametar = new Data.CcExchange.Parametri()
            {
                ComandTip = commandTip
                ,Naziv = paramDoc.naziv
                ,Ts = DateTime.Now
                ,UserId = userId
                ,Active = true
            };

            ccExchange.Parametri.Add(noviParametar);

            List<ParametriStavke> parametriStavkes = new List<ParametriStavke>();
            // All type rows are loaded once, and each Tip below is looked up in this list by
            // CodeName; a CodeName that is not present gives Tip 0 from FirstOrDefault.
            var paramTip = ccExchange.ParametriTip.ToList();
            int i = 0;
            // This Split keeps empty entries, so an empty columnsNumber still stores one ColNumber
            // item with an empty value. Rbr records the position, "B,C" giving B=0 and C=1, which
            // the exports sort by.
            foreach(var col in paramDoc.columnsNumber.Split(','))
            {
                ParametriStavke stavka = new ParametriStavke()
                {
                    ParametarId = noviParametar.Id
                    ,Tip = paramTip.Where(x => x.CodeName == "ColNumber").Select(x => x.Id).FirstOrDefault()
                    ,Vrijednost = col
                    ,Rbr = i
                };

                parametriStavkes.Add(stavka);
                i++;
            }


            i = 0;
            // Same as for the phone columns: positions start again at 0 and empty entries are
            // kept.
            foreach(var col in paramDoc.columnsOther.Split(','))
            {
                ParametriStavke stavka = new ParametriStavke()
                {
                    ParametarId = noviParametar.Id
                    , Tip = paramTip.Where(x => x.CodeName == "ColOther").Select(x => x.Id).FirstOrDefault()
                    , Vrijednost = col
                    ,Rbr = i
                };

                parametriStavkes.Add(stavka);
                i++;
            }

            i = 0;
            // Group columns may be null or empty; RemoveEmptyEntries means "" stores no
            // GroupByColumns item, and csvData then takes the ungrouped branch.
            foreach (var col in (paramDoc.groupByColumns ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                ParametriStavke stavka = new ParametriStavke()
                {
                    ParametarId = noviParametar.Id
                    ,Tip = paramTip.Where(x => x.CodeName == "GroupByColumns").Select(x => x.Id).FirstOrDefault()
                    ,Vrijednost = col
                    ,Rbr = i
                };

                parametriStavkes.Add(stavka);
                i++;
            }

            // The single-valued items get no Rbr; readers take the first item of each type.
            ParametriStavke stavkaSheetName = new ParametriStavke()
            {
                ParametarId = noviParametar.Id
                ,Tip = paramTip.Where(x => x.CodeName == "sheetName").Select(x => x.Id).FirstOrDefault()
                ,Vrijednost = paramDoc.sheetName
            };
            parametriStavkes.Add(stavkaSheetName);

            // Stored as "True" or "False", which the readers' bool.Parse accepts.
            ParametriStavke stavkaCsvHeader = new ParametriStavke()
            {
                ParametarId = noviParametar.Id
                ,
                Tip = paramTip.Where(x => x.CodeName == "FillCsvHeader").Select(x => x.Id).FirstOrDefault()
                ,
                Vrijednost = paramDoc.fillCsvHeader.ToString()
            };
            parametriStavkes.Add(stavkaCsvHeader);

            ParametriStavke stavkaIdCol = new ParametriStavke()
            {
                ParametarId = noviParametar.Id
                ,Tip = paramTip.Where(x => x.CodeName == "ColIdPk").Select(x => x.Id).FirstOrDefault()
                ,Vrijednost = paramDoc.colIdPk
            };
            parametriStavkes.Add(stavkaIdCol);

            // Type code "RowsToScip" matches what nalogDetalji, paramDocs and obradiDatoteku look
            // up.
            ParametriStavke stavkaToScip = new ParametriStavke()
            {
                ParametarId = noviParametar.Id
                ,Tip = paramTip.Where(x => x.CodeName == "RowsToScip").Select(x => x.Id).FirstOrDefault()
                ,Vrijednost = paramDoc.rowsToSkip.ToString()
            };
            parametriStavkes.Add(stavkaToScip);

            // Linking each item to the parent entity lets the single SaveChanges insert the parent
            // first and fill in its key on the items.
            parametriStavkes.ForEach(x => x.Parametar = noviParametar);
            ccExchange.ParametriStavke.AddRange(parametriStavkes);
            ccExchange.SaveChanges();

            o.valid = true;
            return o;
        }

        /// <summary>
        /// Creates an order from an uploaded spreadsheet and imports it. The status moves from NEW
        /// to ERROR-SAVE if the file cannot be written, ERROR-KONVERT if the import fails, or
        /// KONVERTOVAN on success, and each step adds a log entry. The returned id is set even when
        /// a later step fails.
        /// </summary>
        public PocoMsgId NoviNalog(IFormFile fajla, int ParametriId, string Naziv, string userId)
        {
            // The target folder comes from the "XlsxDirecotry" setting and has to exist; both
            // checks throw before anything is written to the database.
            string folder = Configuration.GetValue<string>("XlsxDirecotry");
            if (string.IsNullOrEmpty(folder)) throw new Exception("U postavka aplikacije nije definisan XlsxDirecotry molimo kontaktrajte administratora");
            if (!Directory.Exists(folder)) throw new Exception("Folder: " + folder + " ne postoji na serveru");

            PocoMsgId o = new PocoMsgId();
            Data.CcExchange.Nalozi nalog = new Data.CcExchange.Nalozi();
            nalog.ParametriId = ParametriId;
            nalog.User = userId;
            // The file is stored under a new GUID name so uploads never collide; the user's
            // original name is kept in Fajala for display only.
            string newFileName = String.Format("{0}.xlsx", Guid.NewGuid());
            nalog.Naziv = Naziv;
            nalog.Stauts = "NEW";
            nalog.Fajala = fajla.FileName;
            nalog.FileName = newFileName;
            nalog.Ts = DateTime.Now;
            ccExchange.Nalozi.Add(nalog);
            // Saving here assigns nalog.Id, which the log entries, the file save and the import
            // all need.
            ccExchange.SaveChanges();

            o.id = nalog.Id;

            Data.CcExchange.NaloziLog createLog = new Data.CcExchange.NaloziLog()
            {
                NalogId = nalog.Id
                ,IsError = false
                ,Opis = "Nalog kreiran datotekom  " + nalog.Fajala
                ,UserId = userId
                ,Ts = DateTime.Now
            };
            ccExchange.NaloziLog.Add(createLog);
            ccExchange.SaveChanges();


            // saveFile reports failure through its result and does not throw, so the outcome is
            // logged before the status is changed.
            var spasenaFajla = saveFile(fajla, folder, newFileName, nalog.Id);

            Data.CcExchange.NaloziLog logSaveFile = new Data.CcExchange.NaloziLog()
            {
                NalogId = nalog.Id,
                UserId = userId,
                Opis = spasenaFajla.msg,
                IsError = !spasenaFajla.valid,
                Ts = DateTime.Now
            };
            ccExchange.NaloziLog.Add(logSaveFile);
            ccExchange.SaveChanges();

            if (!spasenaFajla.valid)
            {
                nalog.Stauts = "ERROR-SAVE";
                ccExchange.Nalozi.Update(nalog);
                ccExchange.SaveChanges();
                o.msg = spasenaFajla.msg;
                return o;
            }

            // These MySQL session settings are turned off around the bulk import and turned back
            // on afterwards; obradiDatoteku catches its own exceptions, so the restore below runs
            // after both a failed and a successful import.
            ccExchange.Database.ExecuteSqlRaw("SET unique_checks = 0;");
            ccExchange.Database.ExecuteSqlRaw("SET foreign_key_checks=0;");
            ccExchange.Database.ExecuteSqlRaw("SET autocommit=0;");

            ccExchange.SaveChanges();
            // After this call ccExchange may be a new context created inside the import, and the
            // Update calls below attach nalog to that context.
            var obrada = obradiDatoteku(folder, newFileName, nalog.Id);

            ccExchange.Database.ExecuteSqlRaw("SET unique_checks = 1;");
            ccExchange.Database.ExecuteSqlRaw("SET foreign_key_checks=1;");
            ccExchange.Database.ExecuteSqlRaw("SET autocommit=1;");


            // obradiDatoteku turns automatic change detection off on every context it uses, and it
            // is turned back on here before normal tracking resumes.
            ccExchange.ChangeTracker.AutoDetectChangesEnabled = true;
            ccExchange.SaveChanges();


            Data.CcExchange.NaloziLog logKreacijeRedova = new Data.CcExchange.NaloziLog()
            {
                NalogId = nalog.Id,
                UserId = userId,
                Opis = obrada.msg,
                IsError = !obrada.valid,
                Ts = DateTime.Now,
            };
            ccExchange.NaloziLog.Add(logKreacijeRedova);
            ccExchange.SaveChanges();

            // A failed import keeps the rows saved in earlier batches; only the status and the log
            // record the failure.
            if (!obrada.valid)
            {
                nalog.Stauts = "ERROR-KONVERT";
                ccExchange.Nalozi.Update(nalog);
                ccExchange.SaveChanges();
                o.msg = obrada.msg;
                return o;
            }

            nalog.Stauts = "KONVERTOVAN";
            ccExchange.Nalozi.Update(nalog);
            ccExchange.SaveChanges();

            o.valid = true;
            o.msg = "Nalog uspiješo kovretovan " + nalog.Id;

            return o;

        }

        /// <summary>
        /// Lists all orders, newest first by id, for display.
        /// </summary>
        public List<ListaNaloga> listaNaloga()
        {
            return ccExchange.Nalozi.OrderByDescending(x => x.Id).Select(x => new ListaNaloga() { id = x.Id, korisnik = x.User, naziv = x.Naziv, status = x.Stauts, vrijeme = x.Ts.Value }).ToList();
        }

        /// <summary>
        /// Deletes an order's imported data while keeping the order itself: the stored file, cells
        /// and rows are removed and the order is marked "Obrisan". The outcome is logged in either
        /// case.
        /// </summary>
        public PocoMsg ObrisiNalog(int nalogId, string userId)
        {
            PocoMsg o = new PocoMsg();
            Data.CcExchange.Nalozi nalog = ccExchange.Nalozi.Find(nalogId);
            // An unknown id returns a message without setting valid and writes no log entry.
            if (nalog == null)
            {
                o.msg = "NIsam našao nalog pod ID-om: " + nalogId;
                return o;
            }

            Data.CcExchange.NaloziLog log = new Data.CcExchange.NaloziLog
            {
                NalogId = nalog.Id
                ,
                Ts = DateTime.Now
                ,Opis = "Brisanje naloga "
                ,UserId = userId
                ,IsError = false
            };
            
            try
            {
                // Checking FileName first skips the disk step for orders already deleted, because
                // this method sets FileName to null.
                if (!string.IsNullOrEmpty(nalog.FileName))
                {
                    string folder = Configuration.GetValue<string>("XlsxDirecotry");
                    string file = Path.Combine(folder, nalog.FileName);
                    if (System.IO.File.Exists(file)) System.IO.File.Delete(file);
                }

                // Cells are removed before their rows, and both removals go out in the same
                // SaveChanges as the status change.
                ccExchange.Celije.RemoveRange(ccExchange.Celije.Where(x => x.Red.NalogId == nalogId));
                ccExchange.Redovi.RemoveRange(ccExchange.Redovi.Where(x => x.NalogId == nalogId));
                // The order row stays so that its log and its listing in listaNaloga remain; the
                // status, time and user record the deletion.
                nalog.Stauts = "Obrisan";
                nalog.Ts = DateTime.Now;
                nalog.User = userId;
                nalog.FileName = null;
                ccExchange.Nalozi.Update(nalog);
                ccExchange.SaveChanges();

                log.Opis = "Nalog obrisan ";
                o.msg = "Nalog obrisan";
                o.valid = true;
            }
            catch (Exception ex)
            {
                o.msg = "Sistemska greška kod brisanja naloga ex:" + ex.Message;
                log.Opis = "Greška kod brisanja naloga: " + ex.Message;
                log.IsError = true;
            }

            // The log is written in a separate try, so a failure while saving the log leaves the
            // returned result unchanged.
            try
            {
                ccExchange.NaloziLog.Add(log);
                ccExchange.SaveChanges();
            }
            catch { }

            return o;

        }

        /// <summary>
        /// Reads the order's configured sheet and stores one row per sheet row, with one cell for
        /// each non-empty configured column. It returns success or the reason for failure instead
        /// of throwing, and needs the file already saved under folder and filename.
        /// </summary>
        private PocoMsg obradiDatoteku(string folder, string filename, int nalogId)
        {
            // With automatic change detection off, each Add stays cheap while thousands of
            // entities are tracked.
            ccExchange.ChangeTracker.AutoDetectChangesEnabled = false;
            PocoMsg o = new PocoMsg();
            try
            {
                // The parameter items are loaded once through the order, the same way nalogDetalji
                // loads them.
                List<ParametriStavke> parametri = ccExchange.ParametriStavke.Include(c => c.TipNavigation).Where(x => x.Parametar.Nalozi.Where(ff => ff.Id == nalogId).Any()).ToList();
                // The sheet name item has to exist: without it, .Vrijednost on the missing item
                // throws, and the catch below reports the failure.
                string sheetName = parametri.Where(x => x.TipNavigation.CodeName == "sheetName").FirstOrDefault().Vrijednost;
                int rowsToSkip;
                // A non-numeric value leaves rowsToSkip at 0, so no row is skipped.
                int.TryParse(parametri.Where(x => x.TipNavigation.CodeName == "RowsToScip").FirstOrDefault().Vrijednost, out rowsToSkip);
                List<String> kolonsToSave = parametri.Where(x => x.TipNavigation.CodeName == "ColNumber").Select(x => x.Vrijednost.ToUpper()).ToList();
                List<String> kolonsOther = parametri.Where(x => x.TipNavigation.CodeName == "ColOther").Select(x => x.Vrijednost.ToUpper()).ToList();
                // All column letters are upper-cased to match CellColumnName; a missing key column
                // falls back to "A".
                string pkKol = parametri.Where(x => x.TipNavigation.CodeName == "ColIdPk").Select(x => x.Vrijednost.ToUpper()).FirstOrDefault() ?? "A";
                List<String> groupByColumns = parametri.Where(x => x.TipNavigation.CodeName == "GroupByColumns").Select(x => x.Vrijednost.ToUpper()).ToList();

                // Open the source document as read-only.
                using (SpreadsheetDocument document = SpreadsheetDocument.Open(Path.Combine(folder, filename), false))
                {
                    WorkbookPart workbookPart = document.WorkbookPart;
                    // The sheet is matched by its exact displayed name.
                    Sheet theSheet = workbookPart.Workbook.Descendants<Sheet>().Where(s => s.Name == sheetName).FirstOrDefault();                  

                    if (theSheet == null)
                    {
                        o.msg = "U execlu ne postoji stranica " + sheetName + " te je konverzija nemoguća";
                        return o;
                    }

                    var sheetId = theSheet.Id;

                    if (string.IsNullOrEmpty(sheetId))
                    {
                        o.msg = "U excelu nisam našao stranicu pod imenom: " + sheetName;
                        return o;
                    }

                    WorksheetPart worksheetPart = (WorksheetPart)workbookPart.GetPartById(sheetId);
                    SheetData sheetData = worksheetPart.Worksheet.Elements<SheetData>().First();

                    // The shared string part is stored in the field for dajMiCellText; a workbook
                    // without one is rejected before any row is read.
                    stringTable = workbookPart.GetPartsOfType<SharedStringTablePart>().FirstOrDefault();
                    if (stringTable == null)
                    {
                        o.msg = "StringTable mi je null nesto nije u redu sa excelom";
                        return o;
                    }

                    // Only rows that exist in the sheet XML are visited, so blank rows with no Row
                    // element produce no stored row.
                    var rows = sheetData.Elements<Row>().ToList();
                    int unijetRedova = 0;
                    // Batch size: after every 1000 stored rows the pending changes are saved and
                    // the context is replaced.
                    int saveSvakih = 1000;
                    foreach (Row r in rows)
                    {
                        Redovi red = new Redovi();
                        red.NalogId = nalogId;
                        // Rbr is the sheet's own 1-based row number, so with rowsToSkip = 2, rows
                        // 1 and 2 are stored as SKIPED with no cells.
                        red.Rbr = Convert.ToInt32(r.RowIndex.Value);

                        // Skipped rows are added without cells and do not count toward the batch
                        // size.
                        if (rowsToSkip >= red.Rbr)
                        {
                            red.Status = "SKIPED";
                            ccExchange.Redovi.Add(red);
                            continue;
                        }

                        bool imaElemenata = false;
                        bool imaPhone = false;

                        foreach (Cell c in r.Elements<Cell>())
                        {

                            Celije celija = new Celije();
                            string kolona = CellColumnName(c);
                            

                            try
                            {
                                // Cells outside the phone, other, key and group columns are never
                                // stored.
                                if (kolonsToSave.Contains(kolona) || kolonsOther.Contains(kolona) || pkKol == kolona || groupByColumns.Contains(kolona) )
                                {
                                    string celText = dajMiCellText(c);
                                    // An empty cell text stores nothing and does not make the row
                                    // count as non-empty.
                                    if (!string.IsNullOrEmpty(celText))
                                    {
                                        imaElemenata = true;
                                        // red.Id is still 0 here because the row is not saved yet;
                                        // the link is made by adding the cell to red.Celije, and
                                        // SaveChanges fills in the key.
                                        celija.RedId = red.Id;
                                        celija.Status = "OK";
                                        celija.Colona = kolona;

                                        if (kolonsToSave.Contains(kolona))
                                        {
                                            // Phone columns are cleaned in place. A value that
                                            // does not parse keeps its original text and gets
                                            // status BADNUM, while other columns stay OK without
                                            // any check.
                                            if (!parseTelephoneNumber(ref celText))
                                            {
                                                celija.Status = "BADNUM";
                                            }
                                            else
                                            {
                                                imaPhone = true;
                                            }
                                        }                                        
                                        
                                        // The stored value is the cleaned number when parsing
                                        // succeeded, for example "061234567" from "61234567.00".
                                        celija.Vrijednost = celText;
                                        red.Celije.Add(celija);
                                    }
                                }

                            }
                            catch (Exception ex)
                            {
                                // A cell whose read fails is still stored, with the exception
                                // message as its value and status ERROR.
                                celija.Vrijednost = ex.Message;
                                celija.Status = "ERROR";
                                red.Celije.Add(celija);
                            }

                        }

                        // EMPTY rows are never added, so the order only holds rows with at least
                        // one non-empty configured cell.
                        if (!imaElemenata)
                        {
                            red.Status = "EMPTY";
                        }
                        else
                        {

                            // A row is OK when any phone cell parsed. With B good and C bad, the
                            // row is OK and only cell C is BADNUM, which is why nalogDetalji
                            // counts cells and rows separately.
                            if (!imaPhone)
                            {
                                red.Status = "BADNUM";
                            }
                            else
                            {
                                red.Status = "OK";
                            }

                            ccExchange.Redovi.Add(red);
                            unijetRedova++;

                            // A new context keeps the change tracker small; the entities added so
                            // far were saved just before the old context was disposed.
                            if (unijetRedova % saveSvakih == 0)
                            {

                                ccExchange.SaveChanges();
                                ccExchange.Dispose();
                                ccExchange = new ccexchangeContext(Configuration);
                                ccExchange.ChangeTracker.AutoDetectChangesEnabled = false;
                            }
                        }


                    }

                    // Saves the last partial batch.
                    ccExchange.SaveChanges();
                    o.msg = "Uspiješno konvertovan excel";
                    o.valid = true;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a missing sheet name item or a bad file, ends up here;
                // rows from batches already saved stay in the database.
                o.msg = "Neupijšena koverzija u excel ex:" + ex.Message;
                return o;
            }

            return o;
        }

        /// <summary>
        /// Strips the digits from the cell reference, so "AB12" gives "AB", which is then compared
        /// with the upper-cased column letters from the parameters.
        /// </summary>
        public string CellColumnName(Cell cell)
        {
            // Given a cell name, parses the specified cell to get the column name.
            return Regex.Replace(cell.CellReference, @"\d", "").ToUpper();
        }

        /// <summary>
        /// Returns a cell's display text. Style index 9 or 30 is read as an OLE Automation date
        /// formatted dd.MM.yyyy, plain numbers come back with two decimals, shared and inline
        /// strings are resolved, and any other type gives an empty string.
        /// </summary>
        private string dajMiCellText(Cell cc)
        {

            string o = string.Empty;

            // The style check comes first because a date stored as a plain number would otherwise
            // come out in the number format below.
            if (cc != null && cc.CellValue != null && cc.CellValue.InnerText != null && cc.StyleIndex != null)
            {
                // A style value that does not parse as a date falls back to the raw cell text.
                if (cc.StyleIndex.Value == 9U || cc.StyleIndex.Value == 30U)
                {
                    try
                    {
                        o = DateTime.FromOADate(double.Parse(cc.CellValue.InnerText)).ToString("dd.MM.yyyy");
                        return o;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Nisiuspijeo datum koverovati sa ex meesage " + ex.Message);
                        return cc.CellValue.InnerText;
                    }


                }
            }

            // No DataType means a number in the spreadsheet format, so both cases go through the
            // decimal parse.
            if (cc.DataType == null || cc.DataType == CellValues.Number)
            {
                if (cc.CellValue != null)
                {
                    decimal number;

                    // If the parse fails, the raw text is returned. The ".00" that a successful
                    // parse adds is stripped again by parseTelephoneNumber for phone columns.
                    if (decimal.TryParse(cc.CellValue.InnerText, System.Globalization.NumberStyles.Any, new System.Globalization.NumberFormatInfo() { NumberDecimalSeparator = "." }, out number))
                    {
                        // ToString uses the current culture, so the Replace turns a comma decimal
                        // separator back into ".": 61234567 becomes "61234567.00" under any
                        // culture.
                        return number.ToString("0.00").Replace(",", ".");
                    }
                    else
                    {
                        return cc.CellValue.InnerText;
                    }
                }
            }
            else
            {
                // Explicit date cells are converted without the try used above, so a bad value
                // throws and the caller stores the cell as ERROR.
                if (cc.DataType == CellValues.Date)
                {
                    o = DateTime.FromOADate(double.Parse(cc.CellValue.InnerText)).ToString("dd.MM.yyyy");
                    return o;

                }
                else if (cc.DataType == CellValues.SharedString)
                {
                    // The cell value is an index into the shared string table: "3" takes the
                    // fourth element's text.
                    o = stringTable.SharedStringTable.ElementAt(int.Parse(cc.CellValue.InnerText)).InnerText;
                }
                else if (cc.DataType == CellValues.InlineString)
                {
                    o = cc.InlineString.InnerText;
                }
                else
                {
                    // Boolean, error and other remaining types give an empty string, which
                    // obradiDatoteku treats as no value.
                    return string.Empty;
                }
            }

            return o;
        }

        /// <summary>
        /// Tells whether a string is an accepted number: digits only, at least 9 long, and in one
        /// of four length-and-prefix forms; anything else is false.
        /// </summary>
        private bool jesamLiPhone(string phone)
        {
            if (string.IsNullOrEmpty(phone)) return false;
            if (string.IsNullOrWhiteSpace(phone)) return false;

            if (phone.Length < 9) return false;

            var regex = new Regex(@"^[0-9]*$");
            if (!regex.IsMatch(phone)) return false;

            // The accepted forms are: 13 digits starting "00387", 14 starting "003876", 9 starting
            // "0", or 10 starting "06". For example "061234567" passes on the 9-digit rule.
            if (phone.Length == 13 && phone.Substring(0, 5) == "00387") return true;
            if (phone.Length == 14 && phone.Substring(0, 6) == "003876") return true;

            if (phone.Length == 9 && phone.Substring(0, 1) == "0") return true;

            if (phone.Length == 10 && phone.Substring(0, 2) == "06") return true;

            return false;
        }

        /// <summary>
        /// Tries to make an accepted number out of phone. On success it writes the normalized form
        /// back through ref and returns true; on failure phone is left unchanged.
        /// </summary>
        private bool parseTelephoneNumber(ref string phone)
        {
            // Tries the value as it is, then with "0" added in front, then with "00" added in
            // front, before doing any cleaning.
            if (jesamLiPhone(phone)) return true;

            if (jesamLiPhone("0" + phone))
            {
                phone = "0" + phone;
                return true;
            }

            if (jesamLiPhone("00" + phone))
            {
                phone = "00" + phone;
                return true;
            }

            string broj = string.Empty;
            // A numeric cell comes as "61234567.00" (see dajMiCellText): the ".00" goes before the
            // digits are taken, so that the prefixes below can restore the lost leading 0.
            string cifre = Regex.Replace(phone, @"^(\d+)\.00$", "$1");

            // Keeps only digits; "+" throws away what was collected and starts again with "00".
            // For example "+387 61 234 567" becomes "0038761234567", 13 digits starting "00387",
            // which is accepted.
            for (int i = 0; i < cifre.Length; i++)
            {
                char c = cifre[i];
                if (c == '+') broj = "00";
                if (c == '0' || c == '1' || c == '2' || c == '3' || c == '4' || c == '5' || c == '6' || c == '7' || c == '8' || c == '9')
                {
                    broj += c;
                }
            }

            // The cleaned digits get the same three tries. For example "61234567.00" becomes
            // "61234567", which fails at 8 digits, and then "061234567", which passes.
            if (jesamLiPhone(broj))
            {
                phone = broj;
                return true;
            }

            if (jesamLiPhone("0" + broj))
            {
                phone = "0" + broj;
                return true;
            }

            if (jesamLiPhone("00" + broj))
            {
                phone = "00" + broj;
                return true;
            }


            return false;
        }

        /// <summary>
        /// Writes the upload to folder/filename and reports the outcome in the message instead of
        /// throwing; valid is only set on success.
        /// </summary>
        private PocoMsg saveFile(IFormFile fajla, string folder, string filename, int nalogId)
        {
            PocoMsg o = new PocoMsg();
            try
            {
                string file = Path.Combine(folder, filename);
                // CreateNew refuses to overwrite an existing file and raises an IOException, which
                // is caught below.
                using (var fileStream = new FileStream(file, FileMode.CreateNew))
                {
                    fajla.CopyTo(fileStream);
                }

                o.msg = "Datoteka uspiješno spašena u folder " + folder;
                o.valid = true;
                return o;
            }
            catch (IOException ioExp)
            {
                o.msg = "Nisam spasio datoteku sa IOX:" + ioExp.Message;
            }
            catch (Exception ex)
            {
                o.msg = "Nisam spasio datoeku sa EX:" + ex.Message;
            }

            return o;
        }

    }

}
