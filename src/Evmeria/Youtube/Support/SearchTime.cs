/*
 * Lists time windows for search filtering, from Today through AllTime.
 */
namespace Evmeria.Youtube.Support
{
    public enum SearchTime
    {
        Today = 0,
        ThisWeek = 1,
        ThisMonth = 2,
        ThisYear = 3,
        AllTime = 4
    }
}
