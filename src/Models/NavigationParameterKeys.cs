/*
 * Holds the fixed string keys under which navigation parameters are stored and looked up.
 */
namespace MasterLink.Models
{
    public static class NavigationParameterKeys
    {
        public static readonly string Person = "person";
        public static readonly string PersonEnum = "personEnum";
        public static readonly string EditPerson = "editPerson";
    }
}
