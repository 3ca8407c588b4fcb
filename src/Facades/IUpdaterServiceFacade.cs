/*
 * Contract that returns the products reported as installed.
 */
using TelroTo.Modules.Core.Models;
using System.Collections.Generic;

namespace TelroTo.Modules.Core.Facades
{
    public interface IUpdaterServiceFacade
    {
        IEnumerable<Product> GetInstalledProducts();
    }
}
