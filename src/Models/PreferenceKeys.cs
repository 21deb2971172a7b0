/*
 * Holds the fixed key string under which the username preference is stored.
 */
namespace MasterLink.Models
{
    public static class PreferenceKeys
    {
        public static readonly string Username = "username";
    }
}
