namespace Galretia.PhoenixTakeOff.LicensingCommon
{
    /// <summary>
    /// Defines the configuration code of each Phoenix Take Off edition.
    /// </summary>
    public enum LicenseConfiguration
    {
        /// <summary>
        /// These configuration codes are separate from LicenseEdition and do not map one to one
        /// onto it.
        /// </summary>
        Educational,
        Standard,
        Professional,
        NetworkClient,
        Lite
    }
    /// <summary>
    /// Defines the Phoenix Take Off edition.
    /// </summary>
    public enum LicenseEdition
    {
        /// <summary>
        /// Unknown is the default value, used when there is no licence or the prefix is not
        /// recognised.
        /// </summary>
        Unknown,
        Evaluation,
        Student,
        Educational,
        StandardStandAlone,
        ProfessionalStandAlone,
        LiteStandAlone,
        StandardTerminalServices,
        ProfessionalTerminalServices,
        LiteTerminalServices,
        StandardNetworkServer,
        ProfessionalNetworkServer,
        EducationalNetworkServer,
        LiteNetworkServer,
        NetworkClient
    }
}
