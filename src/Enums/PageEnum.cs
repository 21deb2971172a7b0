/*
 * Identifies the app's seven pages, with values one through seven.
 */
namespace MasterLink.Enums;

public enum PageEnum
{
    DevicesPage = 1, 
    CustomersPage, 
    UsersPage, 
    BuildPage,
    MeasurementsPage,
    LoggerDataPage,
    SettingsPage
}
