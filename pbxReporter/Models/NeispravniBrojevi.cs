namespace pbxReporter.Models
{
    /// <summary>
    /// One BADNUM phone cell as read by the raw query of Engines.Nalozi.neispravniBrojevi; the
    /// property names are the aliases of that query and id, the cell's id, is the key.
    /// </summary>
    public class NeispravniBrojevi
    {
        public int id { get; set; }
        public int rbr { get; set; }
        public string colona { get; set; }
        public string broj { get; set; }
        public string pk { get; set; }
    }
}
