/*
 * Returns the hardware objects of a named hardware type, each read by property.
 */
using TelroTo.Modules.Core.Managers.Models.Hardware;
using System.Collections.Generic;

namespace TelroTo.Modules.Core.Factories
{
    public interface IHardwareCollectionFactory
    {
        IEnumerable<IHardware> GetHardwareCollection(string hardwareType);
    }
}
