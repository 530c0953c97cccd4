using System;
using System.Collections.Generic;
using DataObjects;

namespace MyCar.Shared
{
    /// <summary>
    /// Orders vehicles by name, ignoring case; equal names fall back to the registration number.
    /// </summary>
    public class VehicleComparer : IComparer<Vehicle>
    {
        public int Compare(Vehicle x, Vehicle y)
        {
            int result = string.Compare(x?.UniqName, y?.UniqName, StringComparison.CurrentCultureIgnoreCase);
            return result != 0 ? result : string.Compare(x?.RegistrationNr, y?.RegistrationNr, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
