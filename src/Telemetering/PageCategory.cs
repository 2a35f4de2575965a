/*
 * Explicit values 0 to 3 keep each category's number stable if members are reordered.
 */
namespace CA.Core.Telemetering;

public enum PageCategory
{
    TabNavigation = 0,
    MenuItemSelection = 1,
    CommandExecuted = 2,
    WindowClosed = 3
}
