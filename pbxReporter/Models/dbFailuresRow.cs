namespace pbxReporter.Models
{
    /// <summary>
    /// One row of the "db" sheet of baza.xlsx, as the TestXLSX action reads it.
    /// </summary>
    public class dbFailuresRow
    {
        public int id { get; set; }
        public string Status { get; set; }
        public int FailureCode { get; set; }
        public string FailureCause { get; set; }
        public string Napomena { get; set; }
        public bool IS_ERROR { get; set; }
        public string KLINET_FIX { get; set; }
        public string KLINET_MOB { get; set; }
        public string ZIRATN_FIX { get; set; }
        public string ZIRANT_MOBILE { get; set; }
        public string SUDUZNIK_FIX { get; set; }
        public string SUDUZNIK_MOB { get; set; }
        public bool IS_DEFAULT { get; set; }
    }
}
