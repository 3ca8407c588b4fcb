// Stand-in for the maker's TelroTo.Common library: the enumerations the module uses.
using System;

namespace TelroTo.Common
{
    public enum CollectionPolicy
    {
        Off = 0,
        Private = 1,
        Public = 2,
        Anonymous = 3
    }

    /// <summary>
    /// Privacy grades. A report sent under a policy leaves out every property whose attribute shares a bit with it:
    /// X (restricted, private) leaves out every attributed property, D (anonymous) the raw identifiers, the opt-out one none.
    /// </summary>
    [Flags]
    public enum CollectionPolicyFlags
    {
        None = 0,
        X = 1,
        D = 2,
        XD = X | D,
        Extended = X,
        Basic = D,
        NotProductSupport = X,
        NeverSend = D,
        IT_Policy_Restricted__Send_report = X,
        End_User__Send_report_with_optional_upload = D,
        Opt_Out__Send_report_and_upload_diagnostic_contents = 4
    }

    public enum GusType
    {
        Standalone,
        Master,
        Slave
    }

    public enum InstalledSoftwareType
    {
        SecurityCenter,
        UpdaterService
    }

    public enum FederatedState
    {
        NotFederated,
        Federated,
        All
    }

    public enum LogSeverityLevel
    {
        Debug,
        Information,
        Warning,
        Error
    }

    public enum Modules
    {
        Core
    }
}
