/*
 * Pairs two lists of maintenance records, named Actual and Expected.
 */
using System.Collections.Generic;

namespace MyCar.Models
{
   public class OdometerModel
    {

        public List<MaintenanceModel> Actual { get; set; }
        public List<MaintenanceModel> Expected { get; set; }
    }
}
