/*
 * WCF data contract that carries the server's license type and supported license count as plain
 * integers; the properties carry DataMember, so their names appear on the wire rather than the
 * fields' names.
 */
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Galretia.NetworkLicenseServer
{
    [DataContractAttribute]
    public class ServerLicenseConfig
    {
        /// <summary>
        /// Hidden from the debugger so that only the properties show.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int LicenseTypeField;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int SupportedLicenseCountField;
        public ServerLicenseConfig()
        {
        }

        [DataMemberAttribute]
        public int LicenseType
        {
            get => this.LicenseTypeField;
            set => this.LicenseTypeField = value;
        }

        [DataMemberAttribute]
        public int SupportedLicenseCount
        {
            get => this.SupportedLicenseCountField;
            set => this.SupportedLicenseCountField = value;
        }
    }
}
