/*
 * Item owned by one Parametri and typed by one ParametriTip; the integer Tip is that type's key,
 * and the loaded object sits in TipNavigation.
 */
namespace pbxReporter.Data.CcExchange
{
    public class ParametriStavke
    {
        public int Id { get; set; }
        public int ParametarId { get; set; }
        public int Tip { get; set; }
        public string Vrijednost { get; set; }
        public int Rbr { get; set; }

        public Parametri Parametar { get; set; }
        public ParametriTip TipNavigation { get; set; }
    }
}
