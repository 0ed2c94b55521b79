/*
 * Entity that may point to one Parametri and that NaloziLog entries and Redovi reference by
 * NalogId; each Redovi in turn owns its Celije.
 */
using System;
using System.Collections.Generic;

namespace pbxReporter.Data.CcExchange
{
    public class Nalozi
    {
        /// <summary>
        /// Both child collections start as empty sets, so children can be added to a new instance
        /// without a null check.
        /// </summary>
        public Nalozi()
        {
            NaloziLog = new HashSet<NaloziLog>();
            Redovi = new HashSet<Redovi>();
        }

        public int Id { get; set; }
        public string Fajala { get; set; }
        public int? ParametriId { get; set; }
        public string Naziv { get; set; }
        public string Stauts { get; set; }
        public DateTime? Ts { get; set; }
        public string User { get; set; }
        public string FileName { get; set; }

        public Parametri Parametri { get; set; }
        public ICollection<NaloziLog> NaloziLog { get; set; }
        public ICollection<Redovi> Redovi { get; set; }
    }
}
