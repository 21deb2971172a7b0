/*
 * Loading states numbered from one; Loaded and NoData share the values of Idle and Empty.
 */
namespace MasterLink.Enums;

public enum DataState
{
    Idle = 1,
    Loading,
    Empty,
    Undefined,
    Loaded = Idle,
    NoData = Empty
}
