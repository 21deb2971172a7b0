/*
 * Distinguishes customers from users, with values numbered from one.
 */
namespace MasterLink.Enums;

public enum PersonEnum
{
    Customer = 1,
    User
}
