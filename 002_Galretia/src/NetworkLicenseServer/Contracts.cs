/*
 * Data contracts exchanged with license clients. Only [DataMember] properties are serialized, and
 * LicenseRequest inherits Name from ClientId.
 */
using System;
using System.ServiceModel;
using System.Runtime.Serialization;

namespace Galretia.NetworkLicenseServer
{
    [DataContract]
    public class ClientId
    {
        [DataMember]
        public string Name { get; set; }
    }

    [DataContract]
    public class LicenseRequest : ClientId
    {
        [DataMember]
        public Guid ApplicationId { get; set; }
        [DataMember]
        public Version AppVersion { get; set; }
    }

    [DataContract]
    public class LicenseInfo
    {
        [DataMember]
        public bool IsAllocated { get; set; }
        [DataMember]
        public int LicenseType { get; set; }
    }
}
