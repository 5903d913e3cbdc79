/*
 * Holds four static colours built from hex strings, readable without creating an instance.
 */
using Xamarin.Forms;

namespace Civic.Heloper
{
    public class Colors
    {
        public Colors()
        {
        }

        public static readonly Color StarRed = Color.FromHex("#E41E26");
        public static readonly Color StarOrange = Color.FromHex("#FF6817");
        public static readonly Color StarYellow = Color.FromHex("#FFDE17");
        public static readonly Color StarGreen = Color.FromHex("#3AB54A");
    }
}
