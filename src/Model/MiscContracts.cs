/*
 * Data contract types that carry arguments and results across a serialized call, each member
 * marked [DataMember] so DataContractSerializer includes it. The [in] and [out] markers record
 * which side fills a member: the caller sets inputs, and outputs come back in the deserialized
 * reply. Most types derive from StandardArgs or its Int, Bool and String variants. List results
 * arrive wrapped in small holder classes such as FolderList, which a Get...Args type exposes
 * through its Result property.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SyviZa.Model;

/// <summary>
/// The eight members are plain public fields with no [in] or [out] markers, so callers fill them
/// directly. ClientSecret travels in the same serialized payload as the other settings.
/// </summary>
[DataContract]
public class SetOAuthClientInfoArgs : StandardIntArgs
{
    [DataMember]
    public bool Enabled;

    [DataMember]
    public string Provider;

    [DataMember]
    public string AccessType;

    [DataMember]
    public string TenantID;

    [DataMember]
    public string ClientID;

    [DataMember]
    public string ClientSecret;

    [DataMember]
    public string RedirectUrl;

    [DataMember]
    public string UserAgent;

    public SetOAuthClientInfoArgs()
    {
    }
}

/// <summary>
/// Only Version is an input. Bitness, PstMaxSize and Location come back as strings, so any numeric
/// use of PstMaxSize needs parsing by the reader. Available stays false unless the reply sets it.
/// </summary>
[DataContract]
public class GetOutlookInfoArgs : StandardBoolArgs
{
    // [in]
    [DataMember]
    public string Version;

    // [out]
    [DataMember]
    public string Bitness;

    [DataMember]
    public string PstMaxSize;

    [DataMember]
    public string Location;

    [DataMember]
    public bool Available;

    public GetOutlookInfoArgs()
    {
    }
}

[DataContract]
public class SetPasswordEmailArgs : StandardIntArgs
{
    // [in]
    [DataMember]
    public string PasswordEmail;

    public SetPasswordEmailArgs() { }
}

[DataContract]
public class GetFileEncodingArgs : StandardIntArgs
{
    // [out]
    [DataMember]
    public bool HasBOM;

    public GetFileEncodingArgs() { }
}

/// <summary>
/// All members are inputs. Port is int? so a request can leave it null, which serializes
/// differently from an explicit 0.
/// </summary>
[DataContract]
public class ProxyArgs : StandardIntArgs
{
    // [in]
    [DataMember]
    public string ProxyType;

    // [in]
    [DataMember]
    public bool Enabled;

    // [in]
    [DataMember]
    public bool UseRegistry;

    // [in]
    [DataMember]
    public string Server;

    // [in]
    [DataMember]
    public int? Port;

    // [in]
    [DataMember]
    public string Protocol;

    // [in]
    [DataMember]
    public string UserName;

    // [in]
    [DataMember]
    public string Password;

    public ProxyArgs() { }
}

/// <summary>
/// EmailAddress is a required input and UserName is optional. The four outputs keep their defaults
/// of null, 0 and false if the reply omits them, so ServerPort reads 0 in that case.
/// </summary>
[DataContract]
public class GetImapConfigArgs : StandardIntArgs
{
    // [in]
    [DataMember]
    public string EmailAddress;

    // [in] Optional
    [DataMember]
    public string UserName;

    // [out]
    [DataMember]
    public string ServerHost;

    // [out]
    [DataMember]
    public int ServerPort;

    // [out]
    [DataMember]
    public bool UseSSL;

    // [out]
    [DataMember]
    public bool UseOAuth2;

    public GetImapConfigArgs() { }
}

/// <summary>
/// Password and Value are marked both [in] and [out], so the same members hold the request values
/// before the call and the reply values after it.
/// </summary>
[DataContract]
public class StringEncryptDecryptArgs : StandardStringArgs
{
    // [in]
    // [out]
    [DataMember]
    public string Password;

    // [in]
    // [out]
    [DataMember]
    public string Value;

    public StringEncryptDecryptArgs() { }
}

/// <summary>
/// The outputs have private setters, so code outside the class cannot assign them, but
/// DataContractSerializer still sets them when deserializing a reply. ErrorOffset stays 0 unless
/// the reply carries it.
/// </summary>
[DataContract]
public class FilterScriptArgs : StandardStringArgs
{
    // [out]
    [DataMember]
    public string Type { get; private set; }

    // [out]
    [DataMember]
    public string Query { get; private set; }

    // [out]
    [DataMember]
    public int ErrorOffset { get; private set; }
}

/// <summary>
/// Twenty path outputs are read-only to callers. OnUsbKey is the single input and the only member
/// with a public setter.
/// </summary>
[DataContract]
public class GetConfigPathArgs : StandardIntArgs
{
    // [out]
    [DataMember]
    public string App { get; private set; }

    // [out]
    [DataMember]
    public string Documents { get; private set; }

    // [out]
    [DataMember]
    public string AppConfig { get; private set; }

    // [out]
    [DataMember]
    public string Cache { get; private set; }

    // [out]
    [DataMember]
    public string Temp { get; private set; }

    // [out]
    [DataMember]
    public string IMAP { get; private set; }

    // [out]
    [DataMember]
    public string OAuthTokens { get; private set; }

    // [out]
    [DataMember]
    public string AiPrompts { get; private set; }

    // [out]
    [DataMember]
    public string Projects { get; private set; }

    // [out]
    [DataMember]
    public string UserScripts { get; private set; }

    // [out]
    [DataMember]
    public string Scripts { get; private set; }

    // [out]
    [DataMember]
    public string UserDictionaries { get; private set; }

    // [out]
    [DataMember]
    public string Dictionaries { get; private set; }

    // [out]
    [DataMember]
    public string UserTemplates { get; private set; }

    // [out]
    [DataMember]
    public string Templates { get; private set; }

    // [out]
    [DataMember]
    public string UserSessionTemplates { get; private set; }

    // [out]
    [DataMember]
    public string SessionTemplates { get; private set; }

    // [out]
    [DataMember]
    public string Logs { get; private set; }

    // [out]
    [DataMember]
    public string SearchLists { get; private set; }

    // [out]
    [DataMember]
    public string Tokenization { get; private set; }

    // [in]
    [DataMember]
    public bool OnUsbKey { get; set; }
}

/// <summary>
/// DateFrom and DateTo are returned as strings rather than DateTime, alongside SourceFormat, and
/// nothing in this class parses them.
/// </summary>
[DataContract]
public class GetDateRangeScriptArgs : StandardStringArgs
{
    // [out]
    [DataMember]
    public string DateFrom { get; private set; }

    // [out]
    [DataMember]
    public string DateTo { get; private set; }

    // [out]
    [DataMember]
    public string SourceFormat { get; private set; }
}

/// <summary>
/// Both outputs are read-only to callers and filled only from the deserialized reply.
/// </summary>
[DataContract]
public class GetStorePathArgs : StandardStringArgs
{
    // [out]
    [DataMember]
    public string Format { get; private set; }

    // [out]
    [DataMember]
    public string Location { get; private set; }
}

/// <summary>
/// One entry of a FolderList. Size and Flags are plain ints with no meaning assigned in this class.
/// </summary>
[DataContract]
public class Folder
{
    // [out]
    [DataMember]
    public string Name { get; set; }

    // [out]
    [DataMember]
    public int Size { get; set; }

    // [out]
    [DataMember]
    public int Flags { get; set; }
}

/// <summary>
/// DataContractSerializer does not run constructors. Folders is therefore null, not empty, when the
/// reply has no list, so check for null before iterating.
/// </summary>
[DataContract]
public class FolderList
{
    // [out]
    [DataMember]
    public List<Folder> Folders { get; set; }

    public FolderList() { }
}

/// <summary>
/// Thirteen inputs select the source and its filtering, and the outcome arrives in Result. Like the
/// other Result holders below, Result has a public setter.
/// </summary>
[DataContract]
public class GetFolderTreeArgs : StandardArgs
{
    // [in]
    [DataMember]
    public string ProjectFolder { get; set; }

    // [in]
    [DataMember]
    public string SessionName { get; set; }

    // [in]
    [DataMember]
    public string Format { get; set; }

    // [in]
    [DataMember]
    public string Location { get; set; }

    // [in]
    [DataMember]
    public string Criteria { get; set; }

    // [in]
    [DataMember]
    public string Position { get; set; }

    // [in]
    [DataMember]
    public bool IncludeEmptyFolders { get; set; }

    // [in]
    [DataMember]
    public bool IncludeHiddenFolders { get; set; }

    // [in]
    [DataMember]
    public bool IncludeUnpurgedFolder { get; set; }

    // [in]
    [DataMember]
    public bool PreserveSourcePst { get; set; }

    // [in]
    [DataMember]
    public bool MapiOpenRemoteStore { get; set; }

    // [in]
    [DataMember]
    public bool ProcessOnlyEmails { get; set; }

    // [in]
    [DataMember]
    public bool IncludeItemCount { get; set; }

    // [out]
    [DataMember]
    public FolderList Result { get; set; }
}

/// <summary>
/// The same null rule as in FolderList applies: Namespaces is null when the reply has no list.
/// </summary>
[DataContract]
public class NamespaceList
{
    // [out]
    [DataMember]
    public List<string> Namespaces { get; set; }

    public NamespaceList() { }
}

/// <summary>
/// ImapConfig is passed as a single string, and the namespace names come back in Result.Namespaces.
/// </summary>
[DataContract]
public class GetNamespaceArgs : StandardArgs
{
    // [in]
    [DataMember]
    public string ImapConfig { get; set; }

    // [out]
    [DataMember]
    public NamespaceList Result { get; set; }
}

[DataContract]
public class EmailFieldList
{
    // [out]
    [DataMember]
    public List<string> Fields { get; set; }

    public EmailFieldList() { }
}

/// <summary>
/// Format selects which field list is requested, and the field names come back as plain strings in
/// Result.Fields.
/// </summary>
[DataContract]
public class GetEmailFieldListArgs : StandardArgs
{
    // [in]
    [DataMember]
    public string Format { get; set; }

    // [out]
    [DataMember]
    public EmailFieldList Result { get; set; }
}

[DataContract]
public class MapiProfileList
{
    // [out]
    [DataMember]
    public List<string> Profiles { get; set; }

    public MapiProfileList() { }
}

/// <summary>
/// Takes no inputs of its own; profile names come back in Result.Profiles, which may be null if the
/// reply omits them.
/// </summary>
[DataContract]
public class GetMapiProfilesArgs : StandardArgs
{
    // [out]
    [DataMember]
    public MapiProfileList Result { get; set; }
}

[DataContract]
public class MapiStoreList
{
    // [out]
    [DataMember]
    public List<string> Stores { get; set; }

    public MapiStoreList() { }
}

/// <summary>
/// Profile is the single input, and store names come back in Result.Stores.
/// </summary>
[DataContract]
public class GetMapiStoresArgs : StandardArgs
{
    // [in]
    [DataMember]
    public string Profile { get; set; }

    // [out]
    [DataMember]
    public MapiStoreList Result { get; set; }
}

/// <summary>
/// VersionUser and VersionLatest are ints, so they compare numerically. VersionLatestName carries
/// the latest version as text, and both links are plain strings.
/// </summary>
[DataContract]
public class AppUpdateInfo
{
    // [out]
    [DataMember]
    public int VersionUser;

    // [out]
    [DataMember]
    public int VersionLatest;

    // [out]
    [DataMember]
    public string VersionLatestName;

    // [out]
    [DataMember]
    public string DownloadType;

    // [out]
    [DataMember]
    public string DownloadLink;

    // [out]
    [DataMember]
    public string WhatsNewLink;
}


/// <summary>
/// The only payload is Result, which is set from the reply.
/// </summary>
[DataContract]
public class CheckAppUpdateArgs : StandardArgs
{
    // [out]
    [DataMember]
    public AppUpdateInfo Result { get; set; }
}

/// <summary>
/// Every member is a string or bool. Date and Validity are kept as text, so any ordering or expiry
/// check needs the reader to parse them.
/// </summary>
[DataContract]
public class NewsItem
{
    [DataMember] public string Date { get; set; }
    [DataMember] public bool Pinned { get; set; }
    [DataMember] public string Type { get; set; }
    [DataMember] public string Validity { get; set; }
    [DataMember] public string License { get; set; }
    [DataMember] public string Title { get; set; }
    [DataMember] public string Info { get; set; }
    [DataMember] public string LinkText { get; set; }
    [DataMember] public string Link { get; set; }
}

/// <summary>
/// Items is null when the reply has no list, as with the other list holders.
/// </summary>
[DataContract]
public class NewsList
{
    [DataMember] public List<NewsItem> Items { get; set; }
}

/// <summary>
/// Version, DateRelease and DateModified are strings, and Data nests the NewsList that holds the
/// items.
/// </summary>
[DataContract]
public class AppNewsList
{
    [DataMember] public string App { get; set; }
    [DataMember] public string Version { get; set; }
    [DataMember] public string DateRelease { get; set; }
    [DataMember] public string DateModified { get; set; }
    [DataMember] public NewsList Data { get; set; }
}

/// <summary>
/// Result carries the whole AppNewsList: app, version, dates and news items.
/// </summary>
[DataContract]
public class GetAppNewsArgs : StandardArgs
{
    [DataMember] public AppNewsList Result { get; set; }
}
