/*
 * Menu entry data holding a title, an icon and a target Type.
 */
using System;
using Xamarin.Forms;

namespace Civic.CivicUI
{
    public class MasterPageItem
    {
        public string Title { get; set; }

        public string Icon { get; set; }
        public Type TargetType { get; set; }
    }
}
