/*
 * Declares two enums: an access scope that is either app-only or organization-wide, and result
 * codes for authentication. The codes cover authorization, token exchange, local socket listening,
 * URL opening, saving and application parameters.
 */
namespace SyviZa.ViewModel
{
    public enum AccessType
    {
        AppOnly,
        Organization
    }

    public enum AuthenticationErrorCodes 
    {
        /// <summary>
        /// As the first member, FS_AUTH_NOTHING has the value zero, which is the default for any
        /// unassigned field of this type.
        /// </summary>
        FS_AUTH_NOTHING,
        FS_AUTH_SUCCESS,
        FS_AUTH_REFUSED,
        FS_AUTH_TIMEOUT,
        FS_AUTH_ERROR,
        FS_SAVE_ERROR,
        FS_PROVIDER_UNKNOWN,
        FS_PROVIDER_UNSUPPORTED,
        FS_URL_OPEN_ERROR,
        FS_URL_ASSOC_ERROR,
        FS_URL_DENIED_ERROR,
        FS_AUTH_EXCEPTION,
        FS_NO_TOKEN_FOUND,
        FS_AUTH_ABORTED,
        FS_AUTH_CLIENTID_SECRET_ERROR,
        FS_AUTH_ERROR_CODE_MISSING,
        FS_AUTH_ERROR_CSRF,
        FS_AUTH_ERROR_TOKEN_EXCHANGE,
        FS_AUTH_ERROR_WSASTARTUP,
        FS_AUTH_ERROR_SOCKET,
        FS_AUTH_ERROR_BIND,
        FS_AUTH_ERROR_LISTEN,
        FS_AUTH_ERROR_HTTP_GET,
        FS_AUTH_ERROR_RECV,
        FS_APP_PARAM_ERROR,
        FS_APP_EXCEPTION,
        FS_AUTH_ERROR_SERVER,
    }
}
