/*
 * Creates a GUS web service client, optionally for a given base address.
 */
using TelroTo.Modules.Core.Proxies.Services;
using System;

namespace TelroTo.Modules.Core.Factories
{
    public interface IGusWebServiceFactory
    {
        IGusWebService GetGusWebService();
        IGusWebService GetGusWebService(Uri baseAddress);
    }
}
