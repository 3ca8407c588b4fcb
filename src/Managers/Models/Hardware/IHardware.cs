/*
 * Disposable hardware item whose values are read by property name as type T.
 */
using System;

namespace TelroTo.Modules.Core.Managers.Models.Hardware
{
    public interface IHardware : IDisposable
    {
        T GetPropertyValue<T>(string propertyName);
    }
}
