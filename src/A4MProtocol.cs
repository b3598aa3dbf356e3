/*
 * Defines the message classes exchanged as data contracts. Each command derives from A4MCommand,
 * which carries the Command string, and adds its own [DataMember] fields for its arguments. Only
 * members marked [DataMember] are serialized, so the static readonly strings and the
 * PropertyChanged event stay out of the contract. A4MCommandStart.Filename is the only member that
 * raises change notification.
 */
using System.Runtime.Serialization;
using System.ComponentModel;

namespace SyviZa
{
    /// <summary>
    /// Empty abstract root shared by every message type, so they can all be handled through one
    /// base type.
    /// </summary>
    [DataContract]
    public abstract class A4MProtocol {}

    [DataContract]
    public class A4MCommand: A4MProtocol, INotifyPropertyChanged
    {
        /// <summary>
        /// Inherited by every command subclass, and none of the classes here assigns it, so it
        /// holds whatever the creator of the message sets.
        /// </summary>
        [DataMember]
        public string Command;

        /// <summary>
        /// Lets subclasses raise PropertyChanged; the null-conditional invoke does nothing when no
        /// handler is attached.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    [DataContract]
    public class A4MCommandStart : A4MCommand
    {
        /// <summary>
        /// Backing field for Filename, and a data member itself, so writing it directly changes the
        /// serialized value without raising PropertyChanged.
        /// </summary>
        [DataMember]
        public string filename;

        /// <summary>
        /// The data member names filename and Filename differ only in case, so they are separate
        /// members that both carry the same value.
        /// </summary>
        [DataMember(Name = "Filename")]
        public string Filename
        {
            get { return this.filename; }
            // Assigning through the setter raises PropertyChanged with "Filename", which is what
            // lets a bound view see the new value.
            set { this.filename = value;
                this.NotifyPropertyChanged("Filename");}
        }

        [DataMember]
        public int ProcessId;
    }

    [DataContract]
    public class A4MCommandSetLicense : A4MCommand
    {
        /// <summary>
        /// Static readonly, so these five strings are not part of the serialized contract.
        /// </summary>
        public static readonly string ActivationCode_Investigator = "Investigator";
        public static readonly string ActivationCode_InvestigatorLight = "InvestigatorLight";
        public static readonly string ActivationCode_Converter = "Converter";
        public static readonly string ActivationCode_ConverterLight = "ConverterLight";
        public static readonly string ActivationCode_Enterprise = "Enterprise";

        [DataMember]
        public string ActivationCode;

        [DataMember]
        public string ActivationPassword;

        [DataMember]
        public string PasswordEmail;
    }

    [DataContract]
    public class A4MCommandGetConfigInfo : A4MCommand
    {
        [DataMember]
        public string License;
    }

    [DataContract]
    public class A4MCommandGetConfigList : A4MCommand
    {}

    [DataContract]
    public class A4MCommandCheckAppUpdate : A4MCommand
    {
        [DataMember]
        public string GuiVersion;
    }

    [DataContract]
    public class A4MCommandGetAppNews : A4MCommand
    {
        [DataMember]
        public string GuiVersion;
    }

    [DataContract]
    public class A4MCommandClearCache : A4MCommand
    {
        [DataMember]
        public string Cache;

        [DataMember]
        public string Location;

        /// <summary>
        /// Static like the activation code names, so these three strings are not serialized with
        /// the message.
        /// </summary>
        public static readonly string Index = "indexes";
        public static readonly string Incremental = "snapshots";
        public static readonly string All = "all";
    }

    [DataContract]
    public class A4MCommandGetProxy : A4MCommand
    {
        [DataMember]
        public string ProxyType;
    }

    [DataContract]
    public class A4MCommandImportStemmingFile : A4MCommand
    {
        [DataMember]
        public string Source;
    }

    [DataContract]
    public class A4MCommandSetPassword : A4MCommand
    {
        [DataMember]
        public string ActivationCode;

        [DataMember]
        public string ActivationPassword;

        [DataMember]
        public string NewActivationPassword;
    }

    [DataContract]
    public class A4MCommandSetPasswordEmail : A4MCommand
    {
        [DataMember]
        public string PasswordEmail;
    }

    [DataContract]
    public class A4MCommandProxy : A4MCommand
    {
        [DataMember]
        public string ProxyType;

        [DataMember]
        public bool Enabled;

        [DataMember]
        public bool UseRegistry;

        [DataMember]
        public string Server;

        /// <summary>
        /// Nullable, so a message can leave the port unset instead of sending 0.
        /// </summary>
        [DataMember]
        public int? Port;

        [DataMember]
        public string Protocol;

        [DataMember]
        public string UserName;

        [DataMember]
        public string Password;

    }

    [DataContract]
    public class A4MCommandImportKey : A4MCommand
    {
        [DataMember]
        public string Source;
    }

    [DataContract]
    public class A4MCommandStringEncryptDecrypt : A4MCommand
    {
        [DataMember]
        public bool SharedPassword;

        [DataMember]
        public string Value;
    }

    [DataContract]
    public class A4MCommandGetImapConfig : A4MCommand
    {
        [DataMember]
        public string EmailAddress;
    }

    [DataContract]
    public class A4MCommandAbort : A4MCommand
    {
        /// <summary>
        /// Serialized under the lowercase name method, exactly as the field is spelled.
        /// </summary>
        [DataMember]
        public string method;

        [DataMember]
        public string Dummy;
    }

    [DataContract]
    public class A4MCommandPause : A4MCommand
    {
        [DataMember]
        public string Dummy;
    }

    [DataContract]
    public class A4MCommandCheckFilterScript : A4MCommand
    {
        [DataMember]
        public string Type;

        [DataMember]
        public string Query;
    }

    [DataContract]
    public class A4MCommandGetSessionUID : A4MCommand
    {
        [DataMember]
        public string Type;
    }

    /// <summary>
    /// Derives from A4MCommand like the other commands, although its name has no Command part.
    /// </summary>
    [DataContract]
    public class A4MGetFolderTree : A4MCommand
    {
        [DataMember]
        public string ProjectFolder;

        [DataMember]
        public string SessionName;

        [DataMember]
        public string Format;

        [DataMember]
        public string Location;

        [DataMember]
        public string Criteria;

        [DataMember]
        public string Position;

        /// <summary>
        /// These flags are plain bools, so any flag missing from incoming data deserializes as
        /// false.
        /// </summary>
        [DataMember]
        public bool IncludeEmptyFolders;

        [DataMember]
        public bool IncludeHiddenFolders;

        [DataMember]
        public bool IncludeUnpurgedFolder;

        [DataMember]
        public bool PreserveSourcePst;

        [DataMember]
        public bool MapiOpenRemoteStore;

        [DataMember]
        public bool ProcessOnlyEmails;

        [DataMember]
        public bool IncludeItemCount;
    }
}
