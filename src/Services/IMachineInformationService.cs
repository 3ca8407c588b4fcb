/*
 * Declares a disposable service returning general MachineInformation and, separately, a
 * HardwareInformation description of the machine.
 */
using System;
using TelroTo.Modules.Core.Models;
using TelroTo.Modules.Core.Models.Hardware;

namespace TelroTo.Modules.Core.Services
{
    public interface IMachineInformationService : IService, IDisposable
    {
        MachineInformation GetMachineInformation();
        HardwareInformation GetMachineHardwareInformation();
    }
}
