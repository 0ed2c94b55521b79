/*
 * Carries what a job's detail page shows: the settings of the parameter set it was converted with,
 * counts taken from its stored rows and phone-number cells, and its log entries. It only holds
 * values, and whatever fills it decides their meaning.
 */
using System;
using System.Collections.Generic;

namespace pbxReporter.Models
{
    /// <summary>
    /// The detail view of a job: its parameters, the counts of its rows and phone cells, and its log.
    /// </summary>
    public class NalogDetalji
    {
        public int id { get; set; }
        public string naziv { get; set; }
        public string status { get; set; }
        public string korisnik { get; set; }
        public DateTime ts { get; set; }
        public string imeFajle { get; set; }
        public string fileName { get; set; }
        public string paramName { get; set; }
        public string commandTip { get; set; }
        public string sheetName { get; set; }
        public string colIdPk { get; set; }
        public string columnsNumber { get; set; }
        public string columnsOther { get; set; }
        public string groupByColumns { get; set; }
        public int rowsToSkip { get; set; }
        public bool fillCsvHeader { get; set; }
        /// <summary>
        /// Row counts. For the Kontakti import with one header row skipped, the tests show 7 rows,
        /// 5 OK and 1 without a contact.
        /// </summary>
        public int redova { get; set; }
        public int redovaOk { get; set; }
        public int redovaBezKontakta { get; set; }
        public int redovaError { get; set; }
        /// <summary>
        /// Number-cell counts. The Kontakti import has 11 number cells, of which 8 are valid and 3
        /// are not.
        /// </summary>
        public int brojeva { get; set; }
        public int brojevaIspravnih { get; set; }
        public int neispravnih { get; set; }
        public List<Data.CcExchange.NaloziLog> naloziLogs { get; set; }
    }
}
