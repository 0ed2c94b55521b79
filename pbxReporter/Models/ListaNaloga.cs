using System;

namespace pbxReporter.Models
{
    /// <summary>
    /// One line of the job list.
    /// </summary>
    public class ListaNaloga
    {
        public int id { get; set; }
        public string naziv { get; set; }
        public string korisnik { get; set; }
        public string status { get; set; }
        public DateTime vrijeme { get; set; }
    }
}
