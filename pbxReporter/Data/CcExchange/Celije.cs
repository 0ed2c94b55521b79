/*
 * Entity tied to exactly one Redovi through RedId; ccexchangeContext maps it to the table celije.
 */
namespace pbxReporter.Data.CcExchange
{
    public class Celije
    {
        public int Id { get; set; }
        public int RedId { get; set; }
        public string Colona { get; set; }
        public string Vrijednost { get; set; }
        public string Status { get; set; }

        public Redovi Red { get; set; }
    }
}
