/*
 * Plain data for one entry: string id, text and status.
 */
namespace Civic.Models
{
    public class Item
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public string Status { get; set; }
    }
}
