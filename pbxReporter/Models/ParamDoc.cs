using System;

namespace pbxReporter.Models
{
    /// <summary>
    /// A parameter set as the form posts it and the list shows it; column lists are comma-separated
    /// column letters.
    /// </summary>
    public class ParamDoc
    {
        public int id { get; set; }
        public string naziv { get; set; }
        public string korisnik { get; set; }
        public bool aktivan { get; set; }
        public DateTime ts { get; set; }
        public string commandTip { get; set; }
        public string sheetName { get; set; }
        public string colIdPk { get; set; }
        public string columnsNumber { get; set; }
        public string columnsOther { get; set; }
        public string groupByColumns { get; set; }
        public int rowsToSkip { get; set; }
        public bool fillCsvHeader { get; set; }
    }
}
