// Tests of the tenant jobs (home, new request, upload, request page, comments) through the pages against the server stand-in, and the rules they rest on.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Civic.CivicAPIs;
using Civic.CivicUI;
using Civic.Control;
using Civic.Server;
using Civic.TenantUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Xamarin.Forms;
using Xunit;

namespace Civic.Tests
{
    /// <summary>
    /// Signs in as the seed tenant and drives the tenant pages, checking the screen text and the
    /// records in the store.
    /// </summary>
    public class TenantTests
    {
        /// <summary>
        /// The Id of the seed tenant and of the "Leaking kitchen tap" request, which the checks
        /// below read from the store directly.
        /// </summary>
        static readonly Guid TenantId = Guid.Parse("10000000-0000-0000-0000-000000000001"), TapRequest = Guid.Parse("60000000-0000-0000-0000-000000000001");

        static Session Tenant() => Session.Start("tenant@civic.test", "tenant123");

        /// <summary>A request of the seed tenant that the server gains after the page loaded.</summary>
        static void AddRequest(Session s, string name, int status)
        {
            lock (s.Store)
            {
                // Status is written as a long, as the store holds it. The UTC date is later than
                // every seed request, so the new row sorts to the top.
                var r = s.Store.Add("building_service_request");
                r.F["name"] = name; r.F["request_status"] = (long)status; r.F["requesting_contact"] = TenantId;
                r.F["date_requested"] = new DateTime(2026, 12, 10, 8, 0, 0, DateTimeKind.Utc);
            }
        }

        /// <summary>
        /// Titles come back in the list's order, so the checks below sort them before comparing.
        /// </summary>
        static string[] Titles(Session s, string list) =>
            ((IEnumerable)s.Phone.Find<ListView>(list).ItemsSource).Cast<ReqList>().Select(r => r.propertyservicerequesttitle).ToArray();

        [Fact]
        public void Home_ListsPendingAndCompletedNewestFirst_RefreshesAndOpensRequest()
        {
            using var s = Tenant();
            string screen = s.Do("show");
            // Pending rows show their date as "dd MMM, yyyy", while completed rows below use "MMM
            // dd, yyyy".
            Assert.Contains("[0] Bathroom light flickers | 05 Dec, 2026 | Started\n      [1] Leaking kitchen tap | 01 Dec, 2026 | Pending", screen);
            Assert.Contains("[0] Oven not heating | Oct 20, 2026 | Completed\n      [1] Garden tap replaced | Sep 02, 2026 | Completed", s.Do("tap Completed"));
            AddRequest(s, "Door sticks", 810120001);
            // The request added after the load shows only after the refresh, with status 810120001
            // shown as "Quotes Requested".
            Assert.Contains("[0] Door sticks | 10 Dec, 2026 | Quotes Requested", s.Do("tap Pending", "refresh PendingList"));
            // The added request now holds index 0, so the kitchen tap request has moved down to
            // row 2.
            Assert.Contains("== Leaking kitchen tap (Tenant_EditServiceRequest) > Service Detail", s.Do("row PendingList 2"));
        }

        [Fact]
        public void NewService_LoadsProperty_ChecksFields_CreatesListedRequest_UploadAndDone()
        {
            using var s = Tenant();
            // The add image opens the new request page with the tenant's property filled in.
            string screen = s.Do("tap img_Add.png");
            Assert.Contains("lbl_prop: Label \"Harbour House\"", screen);
            Assert.Contains("(4 items 0:<Blank> 1:Bathroom light 2:Kitchen sink and tap 3:Oven)", screen);
            int before = s.Read(st => st.Of("building_service_request").Count());
            // Each submit stops at the first missing field: title, then flexibility, then
            // description. That gives three toasts in this order and no new record.
            s.Do("tap btn_Submit", "type txt_ReqTitle Broken window", "tap btn_Submit", "pick pkr_flex 2", "tap btn_Submit");
            Assert.Equal(new[] { "Please enter title", "Please select Service Flexibility", "Please fill service description" }, s.Phone.Toasts);
            Assert.Equal(before, s.Read(st => st.Of("building_service_request").Count()));

            // Feature 3 is Oven. Flexibility index 2 is expected to be stored as 810120002.
            s.Do("pick pkr_propfeature 3", "type txt_desc The lounge window is cracked.", "tap btn_Submit");
            Assert.Equal("New service request created", s.Phone.Toasts.Last());
            var (r, saved) = s.Read(st =>
            {
                var x = st.Of("building_service_request").Single(q => q.S("name") == "Broken window");
                // Returns the record together with the saved values, so the upload below can find
                // its notes by Id.
                return (x, new object[] { x.I("timing_flexibility"), x.S("requestdetails"), x.G("requesting_contact"), st.Name(x.G("building")), st.Name(x.G("property_feature")) });
            });
            Assert.Equal(new object[] { 810120002, "The lounge window is cracked.", TenantId, "Harbour House", "Oven" }, saved);

            s.Do("tap btn_Upload");
            Assert.IsType<Tenant_UploadImage>(s.Phone.CurrentPage);
            s.WithPicture("tap btn_PickImg", "sheet Photo Library", "tap btn_Submit", "alert OK");
            // The stored base64 body decodes back to the exact bytes that were picked.
            Assert.Equal(Session.Png, Convert.FromBase64String(s.Read(st => st.Notes(r.Id, files: true).Single().S("documentbody"))));
            Assert.Contains("imglist: FlowListView 1 items", s.Do("tap btn_back"));
            // The new request tops the pending list with today's date and Pending status.
            Assert.Contains($"[0] Broken window | {DateTime.Now:dd MMM, yyyy} | Pending", s.Do("tap btn_Done"));
        }

        [Fact]
        public void UploadImage_PickedAndTakenPhotosShowInGrid_ViewerOpensAndCloses()
        {
            using var s = Tenant();
            // Row 1 is the kitchen tap request, whose Id is TapRequest.
            s.Do("row PendingList 1", "tap btn_img");
            s.WithPicture("tap btn_PickImg", "sheet Photo Library");
            Assert.Equal(Session.Png, s.Preview());
            s.Do("tap btn_Submit");
            Assert.Equal("Image Uploaded Successfully", s.Phone.Alerts.Single().Message);
            s.WithPicture("alert OK", "tap btn_back", "tap btn_img", "tap btn_PickImg", "sheet Take Photo");
            Assert.Equal(Session.Png, s.Preview());
            s.Do("tap btn_Submit", "alert OK");
            // Only notes whose body is this picture are counted, so any other notes on the request
            // don't change the count.
            Assert.Equal(2, s.Read(st => st.Notes(TapRequest, files: true).Count(n => n.S("documentbody") == Convert.ToBase64String(Session.Png))));
            Assert.Contains("imglist: FlowListView 2 items", s.Do("tap btn_back"));
            s.Do("row imglist 0");
            // Tapping a grid image opens the viewer as a popup. Tapping the picture inside it
            // closes the popup.
            Assert.IsType<ImageViewer>(s.Phone.Popup);
            s.Do("tap (picture)");
            Assert.Null(s.Phone.Popup);
        }

        [Fact]
        public void EditRequest_ShowsDetails_SavedFlexibilityShowsOnReopen_Comments_CompletedShowsRating()
        {
            using var s = Tenant();
            string screen = s.Do("row PendingList 1");
            // The request date is seeded at 09:30 UTC, and the page must show it in local time.
            var requested = TimeZoneInfo.ConvertTimeFromUtc(new DateTime(2026, 12, 1, 9, 30, 0, DateTimeKind.Utc), TimeZoneInfo.Local);
            foreach (var shown in new[] { "Label \"Pending\"", "= \"ASAP, next few days\"", "Label \"Harbour House\"", "Label \"Kitchen sink and tap\"",
                "Label \"The kitchen tap drips all the time.\"", $"Label \"{requested:dd MMM yyyy HH:mm}\"", "btn_img: Button \"Add More\"" })
                Assert.Contains(shown, screen);
            // The rating section belongs to completed requests only.
            Assert.DoesNotContain("Rating", screen);

            // Flexibility index 0 is expected as 810120000, and on reopening it shows as
            // "Emergency".
            s.Do("pick pkr_flex 0", "tap btn_Save");
            Assert.Equal("Timing flexibility updated", s.Phone.Toasts.Last());
            Assert.Equal(810120000, s.Read(st => st.Get(TapRequest).I("timing_flexibility")));
            screen = s.Do("back", "row PendingList 1");
            Assert.Contains("pkr_flex: Picker \"Select Flexibility\" = \"Emergency\"", screen);
            // Reopened with no change made, the page lists no Save button.
            Assert.DoesNotContain("btn_Save", screen);
            Assert.Contains("[0] Plumber booked | 02 Dec 2026 | A plumber will come on Tuesday morning.", s.Do("tap Comments"));

            screen = s.Do("back", "tap Completed", "row CompletedList 0");
            Assert.Contains("Tenant Contractor Rating", screen);
            // The completed request shows its stored rating of 4, and its flexibility can no
            // longer be changed.
            Assert.Equal(4f, s.Phone.Find<CustomRatingBar>("customRatingBar").Rating);
            Assert.False(s.Phone.Find<Picker>("pkr_flex").IsEnabled);
        }

        [Fact]
        public void UpdateRequest_CommentsWithAndWithoutImageListed_TapShowsDetailsWithImages()
        {
            using var s = Tenant();
            s.Do("row PendingList 1", "tap ic_comments", "type txt_title Still dripping", "type txt_desc Worse today.");
            s.WithPicture("tap btn_img", "sheet Photo Library");
            Assert.Equal(Session.Png, s.Preview());
            s.Do("tap btn_Submit");
            // A comment with a picture gives two toasts: one for the update and one for the image.
            Assert.Equal(new[] { "Service request updated", "Image Uploaded Successfully" }, s.Phone.Toasts.TakeLast(2));
            s.Do("tap btn_Submit", "tap ic_comments", "type txt_title No image", "type txt_desc Plain comment.", "tap btn_Submit");
            string screen = s.Do("tap btn_Submit", "tap Comments");
            // The comments list shows the newest comment first, with today's date.
            Assert.Contains("[0] No image | " + DateTime.Now.ToString("dd MMM yyyy") + " | Plain comment.\n      [1] Still dripping", screen);
            var images = s.Read(st => st.Children("update_building_service_request", "building_service_request", TapRequest)
                .ToDictionary(c => c.S("name"), c => st.Notes(c.Id, files: true).Count()));
            // Each update's image count: the seeded update and the plain comment have none, and
            // only the comment sent with a picture has one.
            Assert.Equal(new[] { 0, 1, 0 }, new[] { "Plumber booked", "Still dripping", "No image" }.Select(n => images[n]));

            screen = s.Do("row UpdatedListView 1");
            Assert.Contains("== Update Detail (Tenant_UpdateDetails) ==", screen);
            Assert.Contains("Label \"Worse today.\"", screen);
            Assert.Contains("imglist: FlowListView 1 items", screen);
        }

        /// <summary>
        /// A control counts as usable only when it is both visible and enabled.
        /// </summary>
        static bool Usable(Session s, string name) { var v = s.Phone.Find<VisualElement>(name); return v.IsVisible && v.IsEnabled; }

        [Fact]
        public void ServerDown_FailedCallsHideLoader_SubmitsCanBeRetried()
        {
            // The form is filled while the server still answers. Each block below then starts a
            // fresh session, so every failure is checked from a working start.
            string[] fill = { "tap img_Add.png", "type txt_ReqTitle Broken window", "pick pkr_flex 2", "type txt_desc Cracked." };
            using (var s = Tenant())
            {
                s.Do(fill);
                s.StopServer();
                s.Do("tap btn_Submit", "alert OK");
                Assert.False(s.Loading());
                Assert.True(Usable(s, "btn_Submit"));
                // Going back and opening the add page again raises one alert per failed call, and
                // the loader must still end hidden.
                s.Do("back", "alert OK", "tap img_Add.png", "alert OK");   // the page's property fails to load
                Assert.False(s.Loading());
                Assert.Empty(s.Phone.Errors);
            }
            using (var s = Tenant())
            {
                s.Do(fill);
                // Create and upload-page open both succeed before the stop, so only the picture
                // load on the way back fails.
                s.Do("tap btn_Submit", "tap btn_Upload");
                s.StopServer();
                s.Do("back", "alert OK");                                  // the request's pictures fail to load
                Assert.Empty(s.Phone.Errors);
            }
            using (var s = Tenant())
            {
                s.Do("row PendingList 1", "tap ic_comments", "type txt_title Still dripping", "type txt_desc Worse today.");
                s.StopServer();
                s.Do("tap btn_Submit", "alert OK");
                Assert.False(s.Loading());
                // After the failed submit, the button text and the form fields are back in their
                // ready state, so the tenant can submit again.
                Assert.Equal("Submit", s.Phone.Find<Button>("btn_Submit").Text);
                Assert.True(Usable(s, "btn_Submit") && Usable(s, "txt_title") && Usable(s, "txt_desc"));
            }
            using (var s = Tenant())
            {
                s.Do("row PendingList 1", "tap btn_img");
                s.WithPicture("tap btn_PickImg", "sheet Photo Library");
                s.StopServer();
                s.Do("tap btn_Submit", "alert OK");
                Assert.False(s.Loading());
                Assert.True(Usable(s, "btn_Submit"));
                // The list of pending requests, a page that nothing opens today.
                s.Phone.Do(() => s.Phone.App.MainPage = new NavigationPage(new Tenant_UpdateServiceRequestList()));
                // The list page's own load fails against the stopped server with one alert, and
                // its loader must end hidden too.
                s.Do("alert OK");
                Assert.False(s.Loading());
            }
        }

        [Fact]
        public void Home_StatusCodesMapToTabs()
        {
            using var s = Tenant();
            // One request for each status code from 810120000 to 810120007.
            for (int code = 810120000; code <= 810120007; code++) AddRequest(s, "S" + code, code);
            s.Do("refresh PendingList");
            // The "S8" prefix leaves out the seed requests. Codes 810120000 to 810120003 land in
            // Pending and 810120004 to 810120007 in Completed.
            Assert.Equal(new[] { "S810120000", "S810120001", "S810120002", "S810120003" }, Titles(s, "PendingList").Where(t => t.StartsWith("S8")).OrderBy(t => t));
            Assert.Equal(new[] { "S810120004", "S810120005", "S810120006", "S810120007" }, Titles(s, "CompletedList").Where(t => t.StartsWith("S8")).OrderBy(t => t));
        }

        [Fact]
        public void FlexibilityTexts_PairWithTheirOptionCodes()
        {
            var options = new PkrUrgencyandReqList();
            // flxKey and flxValue pair by position: each code turned into a ReqList must show the
            // text at the same index. A request with no code shows "N/A".
            Assert.Equal(options.flxValue, options.flxKey.Select(code => new ReqList { TimeFlexibility = code }.flexValue));
            Assert.Equal("N/A", new ReqList().flexValue);
        }

        [Theory]
        [InlineData(null)]                 // this machine's own zone
        [InlineData("Australia/Sydney")]   // a zone off UTC (+11 in December)
        public void ReplyDates_AreReadAsUtcIntoLocalTime(string zone)
        {
            string old = Environment.GetEnvironmentVariable("TZ");
            // Setting TZ and clearing the cached zone data makes TimeZoneInfo.Local take the new
            // zone. The finally block undoes both, so later tests see the machine's own zone.
            if (zone != null) { Environment.SetEnvironmentVariable("TZ", zone); TimeZoneInfo.ClearCachedData(); }
            try
            {
                var utc = new DateTime(2026, 12, 1, 9, 30, 0, DateTimeKind.Utc);
                // Sydney keeps daylight saving in December, so 09:30 UTC should read as 20:30
                // local.
                if (zone != null) Assert.Equal(TimeSpan.FromHours(11), TimeZoneInfo.Local.GetUtcOffset(utc));
                // A new resolver builds new converters, which take the zone as it is now.
                var row = JsonConvert.DeserializeObject<ServiceReqList>("{\"payload\":[{\"DateRequested\":\"2026-12-01T09:30:00\"}]}",
                    new JsonSerializerSettings { ContractResolver = new DefaultContractResolver() }).payload.Single();
                // The payload date carries no zone, and it must come out as UTC converted to local
                // time, not as local time as written.
                Assert.Equal(TimeZoneInfo.ConvertTimeFromUtc(utc, TimeZoneInfo.Local), row.DateRequested);
            }
            finally
            {
                if (zone != null) { Environment.SetEnvironmentVariable("TZ", old); TimeZoneInfo.ClearCachedData(); }
            }
        }
    }
}
