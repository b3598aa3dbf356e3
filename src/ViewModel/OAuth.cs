/*
 * Keeps a cached copy of the Google and Microsoft OAuth client settings and syncs it between
 * SyviZaSettings_VM and the console model, keyed by the provider strings "Google" and "Microsoft".
 * The read methods copy the model's values into both the settings and the cache when ErrorCode is
 * 0. The save methods push the settings to the model only when they differ from the cache, and
 * when every text field is blank they clear the cache and delete the provider's ini file. Reading
 * first therefore makes an immediate save a no-op, and the shared instance comes from Get().
 */
using SyviZa.Model;
using MVVM;
using System;
using System.IO;

namespace SyviZa.ViewModel
{
    public sealed class OAuth : Base_VM
    {
        /// <summary>
        /// Lazy with a factory uses its default thread-safe mode, so the shared instance is created
        /// once, on the first call to Get().
        /// </summary>
        private static readonly Lazy<OAuth> lazy = new Lazy<OAuth>(() => new OAuth());

        /// <summary>
        /// Google values last pushed to or read from the console model; SaveAuthGoogleIniFile
        /// compares the settings against these to skip unchanged writes.
        /// </summary>
        private bool _googleApiEnabled;
        private string _googleApiClientID;
        private string _googleApiClientSecret;
        private string _googleApiRedirectUrl;
        private string _googleApiUserAgent;

        /// <summary>
        /// Microsoft counterpart of the Google cache, which also tracks the access type and tenant
        /// ID.
        /// </summary>
        private bool _microsoftApiEnabled;
        private AccessType _microsoftApiAccessType;
        private string _microsoftApiClientID;
        private string _microsoftApiClientSecret;
        private string _microsoftApiRedirectUrl;
        private string _microsoftApiTenantID;
        private string _microsoftApiUserAgent;

        public static OAuth Get()
        { 
            return lazy.Value; 
        }

        /// <summary>
        /// An instance made with new has its own empty cache, separate from the one Get() returns.
        /// </summary>
        public OAuth()
        {
            
        }

        /// <summary>
        /// The file is kept only if at least one of the four text fields is non-blank; the Enabled
        /// flag alone does not count. In that case all five values, Enabled included, are compared
        /// with the cache. For example, toggling Enabled while a client ID is set triggers a push,
        /// but with every text field blank the file is deleted and nothing is pushed.
        /// </summary>
        public void SaveAuthGoogleIniFile()
        {
            if (!String.IsNullOrWhiteSpace(SyviZaSettings_VM.Get().GoogleApiClientID) ||
                !String.IsNullOrWhiteSpace(SyviZaSettings_VM.Get().GoogleApiClientSecret) ||
                !String.IsNullOrWhiteSpace(SyviZaSettings_VM.Get().GoogleApiRedirectUrl) ||
                !String.IsNullOrWhiteSpace(SyviZaSettings_VM.Get().GoogleApiUserAgent))
            {
                SyviZaSettings_VM settings = SyviZaSettings_VM.Get();

                if (_googleApiEnabled != settings.GoogleApiEnabled ||
                    _googleApiClientID != settings.GoogleApiClientID ||
                    _googleApiClientSecret != settings.GoogleApiClientSecret ||
                    _googleApiRedirectUrl != settings.GoogleApiRedirectUrl ||
                    _googleApiUserAgent != settings.GoogleApiUserAgent)
                {
                    _googleApiEnabled = settings.GoogleApiEnabled;
                    _googleApiClientID = settings.GoogleApiClientID;
                    _googleApiClientSecret = settings.GoogleApiClientSecret;
                    _googleApiRedirectUrl = settings.GoogleApiRedirectUrl;
                    _googleApiUserAgent = settings.GoogleApiUserAgent;

                    // Google has no access type or tenant, so both are passed as null.
                    A4MQueryConsoleModel.Get(false).SetOAuthClientInfo(_googleApiEnabled, "Google", null, null, _googleApiClientID, _googleApiClientSecret, _googleApiRedirectUrl, _googleApiUserAgent);
                }
            }
            else
            {
                // _googleApiEnabled is not reset, but the cleared strings guarantee the next
                // non-blank save differs from the cache and pushes again.
                _googleApiClientID = null;
                _googleApiClientSecret = null;
                _googleApiRedirectUrl = null;
                _googleApiUserAgent = null;

                if (File.Exists(App.AuthGoogleIniPath))
                {
                    File.Delete(App.AuthGoogleIniPath);
                }
            }
        }

        /// <summary>
        /// Returns true only when new values were pushed to the model; unchanged settings and the
        /// all-blank path, which deletes the file, both return false.
        /// </summary>
        public bool SaveAuthMicrosoftIniFile()
        {
            bool saved = false;

            if (!String.IsNullOrWhiteSpace(SyviZaSettings_VM.Get().MicrosoftApiClientID) ||
                !String.IsNullOrWhiteSpace(SyviZaSettings_VM.Get().MicrosoftApiClientSecret) ||
                !String.IsNullOrWhiteSpace(SyviZaSettings_VM.Get().MicrosoftApiRedirectUrl) ||
                !String.IsNullOrWhiteSpace(SyviZaSettings_VM.Get().MicrosoftApiTenantID) ||
                !String.IsNullOrWhiteSpace(SyviZaSettings_VM.Get().MicrosoftApiUserAgent))
            {
                SyviZaSettings_VM settings = SyviZaSettings_VM.Get();

                if (_microsoftApiEnabled != settings.MicrosoftApiEnabled ||
                    _microsoftApiAccessType != settings.MicrosoftApiAccessType ||
                    _microsoftApiClientID != settings.MicrosoftApiClientID ||
                    _microsoftApiClientSecret != settings.MicrosoftApiClientSecret ||
                    _microsoftApiRedirectUrl != settings.MicrosoftApiRedirectUrl ||
                    _microsoftApiTenantID != settings.MicrosoftApiTenantID ||
                    _microsoftApiUserAgent != settings.MicrosoftApiUserAgent)
                {
                    saved = true;

                    _microsoftApiEnabled = settings.MicrosoftApiEnabled;
                    _microsoftApiAccessType = settings.MicrosoftApiAccessType;
                    _microsoftApiClientID = settings.MicrosoftApiClientID;
                    _microsoftApiClientSecret = settings.MicrosoftApiClientSecret;
                    _microsoftApiRedirectUrl = settings.MicrosoftApiRedirectUrl;
                    _microsoftApiTenantID = settings.MicrosoftApiTenantID;
                    _microsoftApiUserAgent = settings.MicrosoftApiUserAgent;

                    // The access type is converted with the settings view model's
                    // GetFSAccessTypeFromAccessType before it is handed to the model.
                    A4MQueryConsoleModel.Get(false).SetOAuthClientInfo(_microsoftApiEnabled, "Microsoft", settings.GetFSAccessTypeFromAccessType(_microsoftApiAccessType), _microsoftApiTenantID, _microsoftApiClientID, _microsoftApiClientSecret, _microsoftApiRedirectUrl, _microsoftApiUserAgent);
                }
            }
            else
            {
                // The Enabled flag and access type stay cached; clearing the strings is enough to
                // force the next non-blank save to push.
                _microsoftApiClientID = null;
                _microsoftApiClientSecret = null;
                _microsoftApiRedirectUrl = null;
                _microsoftApiTenantID = null;
                _microsoftApiUserAgent = null;

                if (File.Exists(App.AuthMicrosoftIniPath))
                {
                    File.Delete(App.AuthMicrosoftIniPath);
                }
            }

            return saved;
        }

        public void ReadAuthGoogleIniFile()
        {
            // Nothing changes when ErrorCode is non-zero, so the settings and cache keep their
            // previous values.
            GetOAuthClientInfoArgs googleArgs = A4MQueryConsoleModel.Get(false).GetOAuthClientInfo("Google");

            if (googleArgs.ErrorCode == 0)
            {
                // Each chained assignment fills the cache and the setting with the same value, so
                // a following SaveAuthGoogleIniFile finds no difference and pushes nothing.
                SyviZaSettings_VM.Get().GoogleApiEnabled = _googleApiEnabled = googleArgs.Enabled;
                SyviZaSettings_VM.Get().GoogleApiClientID = _googleApiClientID = googleArgs.ClientID;
                SyviZaSettings_VM.Get().GoogleApiClientSecret = _googleApiClientSecret = googleArgs.ClientSecret;
                SyviZaSettings_VM.Get().GoogleApiRedirectUrl = _googleApiRedirectUrl = googleArgs.RedirectUrl;
                SyviZaSettings_VM.Get().GoogleApiUserAgent = _googleApiUserAgent = googleArgs.UserAgent;
            }
        }

        public void ReadAuthMicrosoftIniFile()
        {
            A4MQueryConsoleModel model = A4MQueryConsoleModel.Get(false);
            SyviZaSettings_VM settingsVM = SyviZaSettings_VM.Get();

            GetOAuthClientInfoArgs microsoftArgs = model.GetOAuthClientInfo("Microsoft");

            if (microsoftArgs.ErrorCode == 0)
            {
                SyviZaSettings_VM.Get().MicrosoftApiEnabled = _microsoftApiEnabled = microsoftArgs.Enabled;
                // The model's access type goes through GetAccessTypeFromFSAccessType, the
                // conversion in the direction opposite to the one SaveAuthMicrosoftIniFile uses.
                SyviZaSettings_VM.Get().MicrosoftApiAccessType = _microsoftApiAccessType = settingsVM.GetAccessTypeFromFSAccessType(microsoftArgs.AccessType);
                SyviZaSettings_VM.Get().MicrosoftApiClientID = _microsoftApiClientID = microsoftArgs.ClientID;
                SyviZaSettings_VM.Get().MicrosoftApiClientSecret = _microsoftApiClientSecret = microsoftArgs.ClientSecret;
                SyviZaSettings_VM.Get().MicrosoftApiRedirectUrl = _microsoftApiRedirectUrl = microsoftArgs.RedirectUrl;
                SyviZaSettings_VM.Get().MicrosoftApiTenantID = _microsoftApiTenantID = microsoftArgs.TenantID;
                SyviZaSettings_VM.Get().MicrosoftApiUserAgent = _microsoftApiUserAgent = microsoftArgs.UserAgent;
            }
        }
    }
}
