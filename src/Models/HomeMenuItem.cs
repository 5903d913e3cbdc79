/*
 * Plain data for one menu entry: a MenuItemType id, source and title.
 */
namespace Civic.Models
{
    public class HomeMenuItem
    {
        public MenuItemType Id { get; set; }

        public string Source { get; set; }

        public string Title { get; set; }
    }
}
