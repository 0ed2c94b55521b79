/*
 * Entity owned by one Nalozi through the non-nullable NalogId and owning many Celije; the
 * constructor starts Celije as an empty set.
 */
using System.Collections.Generic;

namespace pbxReporter.Data.CcExchange
{
    public class Redovi
    {
        public Redovi()
        {
            Celije = new HashSet<Celije>();
        }

        public int Id { get; set; }
        public int NalogId { get; set; }
        public string Status { get; set; }
        public int Rbr { get; set; }

        public Nalozi Nalog { get; set; }
        public ICollection<Celije> Celije { get; set; }
    }
}
