/*
 * Shows five hard-coded work requests in a tabbed page's list view and opens a detail page for a
 * tapped row, passing that row's ContractorWorkList object to ContractorDetailView.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Civic.CivicUI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Home : TabbedPage
    {
        public Home()
        {
            // Must run first, since it creates ItemsListView1 from the XAML, which the assignment
            // below needs.
            InitializeComponent();
            // Dates are relative to construction time, so request 3 shows four days before now.
            List<ContractorWorkList> contractorWorkLists = new List<ContractorWorkList>
            { new ContractorWorkList{Title="Service Request 1", Datetime=DateTime.Now, Urgency="High", ImgSource="ic_build.png"},
                new ContractorWorkList{Title="Service Request 2", Datetime=DateTime.Now.AddDays(-2), Urgency="High", ImgSource="ic_fix.png"},
                new ContractorWorkList{Title="Service Request 3", Datetime=DateTime.Now.AddDays(-4), Urgency="Low", ImgSource="ic_fix.png"},
                new ContractorWorkList{Title="Service Request 4", Datetime=DateTime.Now.AddDays(-2), Urgency="Low", ImgSource="ic_roller.png"},
                new ContractorWorkList{Title="Service Request 5", Datetime=DateTime.Now.AddDays(-2), Urgency="Low", ImgSource="ic_build.png"}
            };
            
            ItemsListView1.ItemsSource = contractorWorkLists;

        }

        void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The cast holds because ItemsSource contains only ContractorWorkList items.
            ContractorWorkList item = (ContractorWorkList)e.Item;
            // The returned task is not awaited, so the handler returns before navigation finishes.
            Navigation.PushAsync(new ContractorDetailView(item));
        }
    }

    public class ContractorWorkList
    {
        public string Title { get; set; }
        public DateTime Datetime { get; set; }
        public string Urgency { get; set; }
        public string ImgSource { get; set; }
    }
 }
