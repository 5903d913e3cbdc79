/*
 * Shows a staff page that lists three fixed quote entries, each with a contractor label, a status
 * text and today's date. The constructor builds the rows and binds them to the ListView. Tapping
 * any row opens a contractor details page.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Civic.StaffUI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Staff_RequestedQuotes : ContentPage
    {
        public Staff_RequestedQuotes()
        {
            // Must run before ItemsSource is set, because listviewQuotes is created from the XAML
            // here.
            InitializeComponent();

            // The list handed to the ListView is built from temp by copying each item, so the two
            // lists hold the same QuotesInfo objects while the ListView keeps its own reference to
            // quotes.
            List<QuotesInfo> quotes = new List<QuotesInfo>();
            List<QuotesInfo> temp = new List<QuotesInfo>();
            // Each StartOn uses the current culture to format today as a two-digit day, an
            // abbreviated month name and a four-digit year.
            temp.Add(new QuotesInfo
            {
                ContractorName = "Quote from Contractor 1",
                Status = "$xx.xx (incl GST)",
                StartOn = DateTime.Today.ToString("dd-MMM-yyyy")
            });
            temp.Add(new QuotesInfo
            {
                ContractorName = "Quote from Contractor 2",
                Status = "Pending",
                StartOn = DateTime.Today.ToString("dd-MMM-yyyy")
            });
            temp.Add(new QuotesInfo
            {
                ContractorName = "Quote from Contractor 3",
                Status = "Rejected by Contractor",
                StartOn = DateTime.Today.ToString("dd-MMM-yyyy")
            });

            foreach (var obj in temp)
            {
                quotes.Add(obj);
            }

            // A plain List does not notify the ListView of changes, so items added later only show
            // if ItemsSource is assigned again.
            listviewQuotes.ItemsSource = quotes;
        }


        /// <summary>
        /// e.Item is ignored, so every row opens the same kind of fresh details page.
        /// </summary>
        async void Handle_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            await Navigation.PushAsync(new Staff_ContractorDetails());
        }
    }

    /// <summary>
    /// Status is free text: a price for the first row, a state word or phrase for the others.
    /// </summary>
    public class QuotesInfo
    {
        public string ContractorName { get; set; }
        public string Status { get; set; }
        public string StartOn { get; set; }

    }
}
