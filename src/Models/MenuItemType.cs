/*
 * Names the four menu entries that a menu selection can denote.
 */
namespace Civic.Models
{
    public enum MenuItemType
    {
        Home,
        About,
        Help,
        Logout
    }
}
