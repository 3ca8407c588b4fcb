namespace TelroTo.Modules.Core.Factories
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Management;
    using Managers.Models.Hardware;

    public class HardwareCollectionFactory : IHardwareCollectionFactory
    {
        /// <summary>
        /// Gets a list of <see cref="IHardware"/> instances for the given <paramref name="hardwareType"/>.
        /// </summary>
        /// <param name="hardwareType">The type of hardware to retrieve.</param>
        /// <returns>A list of <see cref="IHardware"/> instances for the given <paramref name="hardwareType"/>.</returns>
        public IEnumerable<IHardware> GetHardwareCollection(string hardwareType)
        {
            using (var managementClass = new ManagementClass(hardwareType))
            using (var managementObjectCollection = managementClass.GetInstances())
            {
                // ToList reads every instance before both using blocks dispose the class and the
                // collection. Returning the lazy query would enumerate an already disposed
                // collection. Callers still receive the undisposed Hardware items.
                return
                    managementObjectCollection
                        .Cast<ManagementBaseObject>()
                        .Select(x => new Hardware(x))
                        .ToList();
            }
        }
    }
}
