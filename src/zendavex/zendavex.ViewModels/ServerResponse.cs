/*
 * Defines four result codes that a server response can carry.
 */
namespace zendavex.ViewModels
{
    public enum ServerResponse
    {
        /// <summary>
        /// Being first, this member is zero and is the enum's default value.
        /// </summary>
        InvalidCredentials,
        Success,
        UnknownError,
        DBError
    }
}
