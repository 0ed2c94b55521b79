/*
 * Log entry that may be tied to one Nalozi; NalogId is nullable, so an entry can exist without
 * one.
 */
using System;

namespace pbxReporter.Data.CcExchange
{
    public class NaloziLog
    {
        public int Id { get; set; }
        public DateTime? Ts { get; set; }
        public string UserId { get; set; }
        public string Opis { get; set; }
        public bool IsError { get; set; }
        public int? NalogId { get; set; }

        public Nalozi Nalog { get; set; }
    }
}
