/*
 * Lookup entity whose CodeName and StoreType are both required; every ParametriStavke row points
 * at one through its tip column.
 */
using System.Collections.Generic;

namespace pbxReporter.Data.CcExchange
{
    public class ParametriTip
    {
        public ParametriTip()
        {
            ParametriStavke = new HashSet<ParametriStavke>();
        }

        public int Id { get; set; }
        public string CodeName { get; set; }
        public string StoreType { get; set; }

        public ICollection<ParametriStavke> ParametriStavke { get; set; }
    }
}
