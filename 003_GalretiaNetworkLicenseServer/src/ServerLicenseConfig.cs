using System;

namespace Galretia.NetworkLicenseServer
{    
    [System.Serializable]
    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name = "ServerLicenseConfig", Namespace = "http://schemas.datacontract.org/2004/07/Galretia.NetworkLicenseServer")]
    public class ServerLicenseConfig : System.ComponentModel.INotifyPropertyChanged, System.Runtime.Serialization.IExtensibleDataObject
    {
        [System.NonSerialized]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        [System.Runtime.Serialization.OptionalField]
        private int LicenseTypeField;

        [System.Runtime.Serialization.OptionalField]
        private int SupportedLicenseCountField;

        public ServerLicenseConfig()
        {
        }

        [System.ComponentModel.Browsable(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData
        {
            get
            {
                return this.extensionDataField;
            }
            set
            {
                this.extensionDataField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute]
        public int LicenseType
        {
            get
            {
                return this.LicenseTypeField;
            }
            set
            {
                if ((this.LicenseTypeField.Equals(value) != true))
                {
                    this.LicenseTypeField = value;
                    this.RaisePropertyChanged("LicenseType");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute]
        public int SupportedLicenseCount
        {
            get
            {
                return this.SupportedLicenseCountField;
            }
            set
            {
                if ((this.SupportedLicenseCountField.Equals(value) != true))
                {
                    this.SupportedLicenseCountField = value;
                    this.RaisePropertyChanged("SupportedLicenseCount");
                }
            }
        }

        #region PropertyChanged handler

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private System.ComponentModel.PropertyChangedEventHandler propertyChangedHandler;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                System.ComponentModel.PropertyChangedEventHandler eventHandler;
                System.ComponentModel.PropertyChangedEventHandler previousEventHandler;
                eventHandler = this.propertyChangedHandler;
                do
                {
                    previousEventHandler = eventHandler;
                    System.ComponentModel.PropertyChangedEventHandler combinedEventHandler;
                    combinedEventHandler = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Combine(previousEventHandler, value)));
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedHandler, combinedEventHandler, previousEventHandler);
                }
                    while ((eventHandler != previousEventHandler));
            }
            remove
            {
                System.ComponentModel.PropertyChangedEventHandler eventHandler;
                System.ComponentModel.PropertyChangedEventHandler previousEventHandler;
                eventHandler = this.propertyChangedHandler;
                do
                {
                    previousEventHandler = eventHandler;
                    System.ComponentModel.PropertyChangedEventHandler removedEventHandler;
                    removedEventHandler = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Remove(previousEventHandler, value)));
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedHandler, removedEventHandler, previousEventHandler);
                }
                    while ((eventHandler != previousEventHandler));
            }
        }
        
        protected void RaisePropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged;
            propertyChanged = this.propertyChangedHandler;
            if ((propertyChanged != null))
            {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }

}
