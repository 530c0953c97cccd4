/*
 * Groups observable collections of gas, oil, repeat and maintenance models in one object; each
 * collection stays null until assigned.
 */
using System.Collections.ObjectModel;

namespace MyCar.Models
{
    public class RootModel
    {

        public ObservableCollection<GasModel> Gasls { get; set; }
        public ObservableCollection<OilModel> Oillst { get; set; }
        public ObservableCollection<RepeatModel> Repeatlst { get; set; }
        public ObservableCollection<MaintenanceModel> Maintenancelst { get; set; }
    }

}
