/*
 * Holds the data shapes exchanged with the console executables. The event classes are data
 * contracts that the session model fills from each JSON output line before raising its events;
 * their setters are private, so their values come only from deserialization. The command classes
 * describe replies: QueryArgs gives the Command that the query thread dispatches on, and
 * StandardArgs adds an error code and message. The Standard*Args classes add a typed Result, which
 * specific replies extend. Argument, ArgumentList and ArgumentExample are plain property bags with
 * no contract attributes.
 */
using SyviZa;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SyviZa.Model
{
    public class Argument
    {
        public string Name { get; set; }
        public string DefaultValue { get; set; }
        public string Description { get; set; }
    }

    public class ArgumentList : List<Argument>
    {
    }

    public class ArgumentExample
    {
        public string Description { get; set; }
        public string Example { get; set; }
    }

    #region Event Classes
    /// <summary>
    /// Base of all console progress events. ProgressType is the key whose value the session model
    /// cuts out at offset 17 to choose the event.
    /// </summary>
    [DataContractAttribute]
    public class EventArgsBase : System.EventArgs
    {

        [DataMember]
        public string ProgressType { get; private set; }

        [DataMember]
        public string Command { get; private set; }
        
    }

    /// <summary>
    /// Carries one standard error line to ErrorOccured handlers. Its setter is public because
    /// ProcessConsoleError fills it directly rather than from JSON.
    /// </summary>
    [DataContractAttribute]
    public class EventErrorBase : System.EventArgs
    {
        [DataMember]
        public string Message { get; set; }


    }

    /// <summary>
    /// Carries the process exit code with the ProcessExitCode event. The model sets it from
    /// Process.ExitCode, not from a JSON line.
    /// </summary>
    [DataContractAttribute]
    public class EventThreadBase : System.EventArgs
    {
        private int _exitCode; 

        [DataMember]
        public int ExitCode
        {
            get
            {
                return _exitCode;

            }
            set
            {
                if (_exitCode != value)
                {
                    _exitCode = value;
                 }
            }
        }
    }


    /// <summary>
    /// Common base for the progress events the session model raises; it adds no members.
    /// </summary>
    [DataContractAttribute]
    public class EventArgsConsole : EventArgsBase
    {
    }


    /// <summary>
    /// Filled from the Starting line, the line after which the output thread starts the progress
    /// poller.
    /// </summary>
    [DataContractAttribute]
    public class StartedRunningEventArgs : EventArgsConsole
    {

        [DataMember]
        public string SessionName { get; private set; }

        /// <summary>
        /// Nullable totals start as null, unlike the int counters, which start at 0.
        /// </summary>
        [DataMember]
        public int? TotalItems { get; private set; }

        [DataMember]
        public long? TotalSize { get; private set; }

    }

    [DataContractAttribute]
    public class EventOccuredEventArgs : EventArgsConsole
    {

        [DataMember]
        public string EventName { get; private set; }
    }


    [DataContractAttribute]
    public class UpdateTotalEventArgs : EventArgsConsole
    {

        [DataMember]
        public int? TotalItems { get; private set; }

        [DataMember]
        public long? TotalSize { get; private set; }

    }

    /// <summary>
    /// Filled from lines of type Store, which raise MailStoreProcessed.
    /// </summary>
    [DataContractAttribute]
    public class MailStoreProcessedEventArgs : EventArgsConsole
    {

        [DataMember]
        public string StoreName { get; private set; }

        [DataMember]
        public int StoreProcessed { get; private set; }

        [DataMember]
        public int StoreFiltered { get; private set; }

        [DataMember]
        public int StoreFailed { get; private set; }

    }


    /// <summary>
    /// Filled from lines of type Folder, which raise FolderProcessed.
    /// </summary>
    [DataContractAttribute]
    public class FolderProcessedEventArgs : EventArgsConsole
    {

        [DataMember]
        public string FolderName { get; private set; }

        [DataMember]
        public int FoldersProcessed { get; private set; }

        [DataMember]
        public int FoldersCompleted { get; private set; }

        [DataMember]
        public int FoldersFailed { get; private set; }


        [DataMember]
        public int FoldersSkipped { get; private set; }

        [DataMember]
        public int FoldersSkippedFilter { get; private set; }

        [DataMember]
        public int FoldersSkippedIncremental { get; private set; }

        [DataMember]
        public int FoldersSkippedInvalid { get; private set; }

        [DataMember]
        public int FoldersSkippedUnprocessed { get; private set; }

        [DataMember]
        public int FolderItems { get; private set; }

        [DataMember]
        public long? FolderSize { get; private set; }

        [DataMember]
        public int? FolderPercent { get; private set; }

    }

    /// <summary>
    /// Counters shared by Item and Finished lines. ItemReadEventArgs and FinishedEventArgs add
    /// their own fields on top of these.
    /// </summary>
    [DataContractAttribute]
    public class EventArgsWithTotals : EventArgsConsole
    {
        [DataMember]
        public int? ItemsPercent { get; private set; }

        [DataMember]
        public int? TotalItems { get; private set; }

        [DataMember]
        public long? TotalSize { get; private set; }

        [DataMember]
        public int ItemsProcessed { get; private set; }

        [DataMember]
        public int ItemsCompleted { get; private set; }

       
        [DataMember]
        public int ItemsSkipped { get; private set; }

        [DataMember]
        public int ItemsSkippedFilter { get; private set; }

        [DataMember]
        public int ItemsSkippedIncremental { get; private set; }

        [DataMember]
        public int ItemsSkippedInvalid { get; private set; }

        [DataMember]
        public int ItemsSkippedUnprocessed { get; private set; }

        [DataMember]
        public int ItemsFailed { get; private set; }

        [DataMember]
        public int FoldersProcessed { get; private set; }

        [DataMember]
        public int FoldersSkipped { get; private set; }

        [DataMember]
        public int FoldersSkippedInvalid { get; private set; }

        [DataMember]
        public int TotalTokensUsed { get; private set; }

        [DataMember]
        public int ErrorSource { get; private set; }

        [DataMember]
        public int ErrorTarget { get; private set; }

        [DataMember]
        public int ErrorOther { get; private set; }

        [DataMember]
        public int? TotalErrors { get; private set; }

        [DataMember]
        public int ElapsedTime { get; private set; }

        [DataMember]
        public double? ThroughputItems { get; private set; }

        [DataMember]
        public double? ThroughputBytes { get; private set; }

    }

    /// <summary>
    /// Filled from each Item line and raised as ItemRead, which the GetProgress polling keeps
    /// requesting.
    /// </summary>
    [DataContractAttribute]
    public class ItemReadEventArgs : EventArgsWithTotals
    {

        [DataMember]
        public string ItemName { get; private set; }

        [DataMember]
        public int? FolderPercent { get; private set; }

        [DataMember]
        public int FolderProcessed { get; private set; }

        [DataMember]
        public int? EstimatedTimeLeft { get; private set; }


    }

    /// <summary>
    /// Status here is the text from the Finished line and is separate from the model's
    /// ConsoleStatus.
    /// </summary>
    [DataContractAttribute]
    public class FinishedEventArgs : EventArgsWithTotals
    {

        [DataMember]
        public string Status { get; private set; }

        [DataMember]
        public int FoldersFailed { get; private set; }

        [DataMember]
        public int FoldersSkippedFilter { get; private set; }

        [DataMember]
        public int FoldersSkippedIncremental { get; private set; }

        [DataMember]
        public int FoldersSkippedUnprocessed { get; private set; }

        [DataMember]
        public int BatesNumber { get; private set; }
    }

    #endregion

    #region Command Classes

    [DataContractAttribute]
    public class NoArgs
    {
    }

    [DataContractAttribute]
    public class QueryArgs
    {
        /// <summary>
        /// The query thread uses this value as the event type for each reply line. The license
        /// phase reads it through LicenseArgs, which derives from this class.
        /// </summary>
        [DataMember]
        public string Command { get; private set; }
    }

    /// <summary>
    /// Fields rather than properties, but still data members. ErrorCode is initialized to 0.
    /// </summary>
    [DataContractAttribute]
    public class StandardArgs : QueryArgs
    {
        [DataMember]
        public int ErrorCode = 0;
        [DataMember]
        public string ErrorMsg;
    }

    /// <summary>
    /// Adds an int Result. LicenseArgs, CheckPythonDLLArgs, GetWindowsInfoArgs and
    /// GetOAuthClientInfoArgs build on it.
    /// </summary>
    [DataContractAttribute]
    public class StandardIntArgs : StandardArgs
    {
        [DataMember]
        public int Result { get; set; }
     }
    /// <summary>
    /// Adds a string Result. GetCheckAiPromptArgs, SessionUIDArgs, GetOutlookSetupArgs,
    /// SetCacheTempRootArgs and HardwareSigArgs build on it.
    /// </summary>
    [DataContractAttribute]
    public class StandardStringArgs : StandardArgs
    {
        [DataMember]
        public string Result { get; set; }
    }

    [DataContractAttribute]
    public class StandardBoolArgs : StandardArgs
    {
        [DataMember]
        public bool Result { get; set; }
    }

    /// <summary>
    /// Carries the request values next to the inherited string Result and error fields, all with
    /// public setters.
    /// </summary>
    [DataContractAttribute]
    public class GetCheckAiPromptArgs : StandardStringArgs
    {
        [DataMember]
        public string PromptType { get; set; }

        [DataMember]
        public string ApiKey { get; set; }

        [DataMember]
        public string Model { get; set; }

        [DataMember]
        public string Prompt { get; set; }

        [DataMember]
        public string Values { get; set; }

        [DataMember]
        public int MaxTokens { get; set; }
    }

    /// <summary>
    /// Adds nothing to StandardStringArgs; it only gives this reply its own type.
    /// </summary>
    [DataContractAttribute]
    public class SessionUIDArgs : StandardStringArgs
    {
    }

    [DataContractAttribute]
    public class GetOutlookSetupArgs : StandardStringArgs
    {
    }

    [DataContractAttribute]
    public class SetCacheTempRootArgs : StandardStringArgs
    {
    }

    [DataContractAttribute]
    public class HardwareSigArgs : StandardStringArgs
    {
        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public string Drive { get; set; }
    }

    /// <summary>
    /// Parsed from every line after Finalizing in the query thread; its Command names the event
    /// passed to the model.
    /// </summary>
    [DataContractAttribute]
    public class LicenseArgs : StandardIntArgs
    {
        [DataMember]
        public string LicenseName;

        // Activation Code for the license
        [DataMember]
        public string ActivationCode;

        // Activation Password for the license
        [DataMember]
        public string ActivationPassword;

        [DataMember]
        public string Licensee;

        [DataMember]
        public string ContactEmail;

        // Date from which you are authorized to use the license.
        [DataMember]
        public string DateStart;

        // Date to which you are authorized to use the license
        [DataMember]
        public string DateEnd;

        // Run Maximum
        [DataMember]
        public int RunsMaximum;

        // Runs completed
        [DataMember]
        public int RunsCount;

        // Source from which license was determined Saved/Admin//Embedded/Registry
        [DataMember]
        public string Source;
    }

    [DataContractAttribute]
    public class CheckPythonDLLArgs : StandardIntArgs
    {
    }


    [DataContractAttribute]
    public class GetWindowsInfoArgs : StandardIntArgs
    {
        // Host OS Info

        // Host OS Software in 64 bit mode
        [DataMember]
        public bool Win64;

        // Server OS (non desktop) or Desktop OS
        [DataMember]
        public bool WinServer;

        [DataMember]
        public bool OnNetwork;

        // Returns windows version {0 - Unknown Win version, 1 - Windows XP, 2 - Windows Vista, 3 - Windows7, 4 - Windows8, 5- Windows 10, 6- WindowsServer, 7-Windows 8.1, 8- WindowsServer 2012 R2, 9- Windows 11, 10 - WindowsServer 2016}
        [DataMember]
        public string WinVersion;
    }
    /// <summary>
    /// OAuth client settings returned as public fields, with an Enabled flag next to the provider
    /// and client identifiers.
    /// </summary>
    [DataContractAttribute]
    public class GetOAuthClientInfoArgs : StandardIntArgs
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
    }

    #endregion

}
