/*
 * Entity that any number of Nalozi may reference and that owns ParametriStavke items, each of
 * which is also typed by a ParametriTip.
 */
using System;
using System.Collections.Generic;

namespace pbxReporter.Data.CcExchange
{
    public class Parametri
    {
        /// <summary>
        /// Empty sets let callers add Nalozi or items to a new instance right away.
        /// </summary>
        public Parametri()
        {
            Nalozi = new HashSet<Nalozi>();
            ParametriStavke = new HashSet<ParametriStavke>();
        }

        public int Id { get; set; }
        public string Naziv { get; set; }
        public DateTime Ts { get; set; }
        public string UserId { get; set; }
        public string ComandTip { get; set; }
        public bool? Active { get; set; }

        public ICollection<Nalozi> Nalozi { get; set; }
        public ICollection<ParametriStavke> ParametriStavke { get; set; }
    }
}
