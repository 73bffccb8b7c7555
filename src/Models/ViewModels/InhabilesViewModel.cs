/*
 * Holds a period, one Inhabile to add or edit, and a list of Inhabile entries.
 */
using System.Collections.Generic;

namespace SGI2.Models.ViewModels
{
    public class InhabilesViewModel
    {
        public Periodo Periodo { get; set; }
        public Inhabile Inhabil { get; set; }
        public IEnumerable<Inhabile> Inhabiles { get; set; }
    }
}
