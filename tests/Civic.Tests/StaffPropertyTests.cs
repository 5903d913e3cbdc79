// Tests of the staff jobs on properties, property service requests, assets and inspections, and the rules they rest on.
using System;
using System.IO;
using System.Linq;
using Civic.CivicAPIs;
using Civic.Server;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xunit;

namespace Civic.Tests
{
    /// <summary>
    /// Every test signs in as the seeded staff user on its own Session, drives the pages by
    /// commands, then reads the server Store directly to check what was saved.
    /// </summary>
    public class StaffPropertyTests
    {
        static Session Staff() => Session.Start("staff@civic.test", "staff123");
        /// <summary>
        /// Returns Guid? so that tuples built with it have the same types as those built from
        /// Rec.G, which is null for a cleared lookup.
        /// </summary>
        static Guid? G(string id) => Guid.Parse(id);

        /// <summary>The one stored record of entity with this name.</summary>
        static Rec Only(Session s, string entity, string name) { lock (s.Store) return s.Store.Of(entity).Single(r => Store.NameOf(r) == name); }
        /// <summary>
        /// Counts the notes with files linked to this record, which is where each uploaded picture
        /// ends up. Reading under Read's lock keeps the count in step with server writes.
        /// </summary>
        static int Images(Session s, Guid? id) => s.Read(_ => s.Store.Notes(id, files: true).Count());


        [Fact]
        public void PropertyList_DetailsCall_WorkTasks_AssetOpensForEditing()
        {
            using var s = Staff();
            s.Do("tap Property List");
            // Opening the first property shows its details page under the property's name.
            Assert.Contains("== Harbour House (Staff_PropertyInformation) > Details (Staff_PropertyDetails) ==", s.Do("row 0"));
            s.Do("tap st_Call");
            // The call goes to the property's number, which the phone records in Calls.
            Assert.Equal(new[] { "0400 000 003" }, s.Phone.Calls);
            // Work tasks list as index, title, date and type. The inspection row also carries its
            // status.
            var tasks = s.Do("tap Work Task");
            Assert.Contains("[0] Fix bathroom light | 06 Dec, 2026 | Maintenance", tasks);
            Assert.Contains("[2] Quarterly inspection - Harbour House | 30 Nov, 2026 | Inspection | Pending", tasks);
            Assert.Contains("[0] Kitchen oven | 01 Mar, 2026 | HBF113BR0A", s.Do("tap Asset"));
            // An asset opened from the property goes to the edit page titled with the asset's
            // code, and its fields are filled from the stored record.
            Assert.Contains("== AS-1001 (Staff_EditAssetEquip) ==", s.Do("row 0"));
            Assert.Equal("Kitchen oven", s.Phone.Find<Entry>("txt_title").Text);
            Assert.Equal("Oven", s.Picked("dp_propFeature"));
            s.Do("back", "tap New");
            // A new item started from the property's page has that property already selected.
            Assert.Equal("Harbour House", s.Picked("pkr_prop"));
        }

        [Fact]
        public void PropertyServiceRequest_Created_Listed_Edited_WithImages()
        {
            using var s = Staff();
            // Picker commands choose by index: pkr_prop 0 is the first property, and
            // pkr_propfeature 2 is the third feature.
            s.Do("tap New", "sheet New Property Service Request", "type txt_ReqTitle Broken window", "pick pkr_flex 1", "pick pkr_prop 0",
                "pick pkr_propfeature 2", "type txt_desc Lounge window cracked", "tap btn_Submit");
            Assert.Contains("New Property Service Request created", s.Phone.Toasts);
            var r = Only(s, "building_service_request", "Broken window");
            // Option pickers are stored as numbers and lookups as record ids. Here pkr_flex 1
            // stored 810120001, and pkr_flex 3 below stores 810120003.
            Assert.Equal((810120001, G("20000000-0000-0000-0000-000000000001"), G("22000000-0000-0000-0000-000000000001"), "Lounge window cracked"),
                s.Read(_ => (r.I("timing_flexibility"), r.G("building"), r.G("property_feature"), r.S("requestdetails"))));
            // Upload picks the tiny PNG, submits and goes back, so each upload adds one file note
            // to the record.
            s.Upload("btn_Upload");
            Assert.Equal(1, Images(s, r.Id));
            // Done returns to the list, whose first row is the new request.
            Assert.Contains("[0] Broken window | ", s.Do("tap btn_Done"));

            // Reopens the request just made and changes its title, flexibility and feature.
            s.Do("row 0", "type txt_ReqTitle Broken lounge window", "pick pkr_flex 3", "pick pkr_propfeature 1");
            s.Upload("btn_Upload");
            s.Do("tap btn_Submit");
            Assert.Contains("Property Service Request Updated", s.Phone.Toasts);
            Assert.Equal(("Broken lounge window", 810120003, G("22000000-0000-0000-0000-000000000002")),
                s.Read(_ => (r.S("name"), r.I("timing_flexibility"), r.G("property_feature"))));
            // The second upload adds to the first rather than replacing it, so there are two
            // images.
            Assert.Equal(2, Images(s, r.Id));
            // Reopening loads both pictures into the image list, and the pickers show the saved
            // choices by their text.
            Assert.Contains("imglist: FlowListView 2 items", s.Do("row 0"));
            Assert.Equal("Broken lounge window", s.Phone.Find<Entry>("txt_ReqTitle").Text);
            Assert.Equal(("Flexible", "Bathroom light"), (s.Picked("pkr_flex"), s.Picked("pkr_propfeature")));
        }

        [Fact]
        public void NewAsset_Listed_ThenEditShowsStoredValues_AndSavesChanges()
        {
            using var s = Staff();
            // sw_Owned is switched on before the owner is picked, and 866760000 is then stored in
            // owned_by_a_tenant, as checked below. The expiry date is set after tapping
            // img_DatePicker.
            s.Do("tap Asset List", "tap img_Add.png", "type txt_title Hallway heater", "pick pkr_AssetSub 2", "pick pkr_AssetType 1",
                "switch sw_Owned on", "pick pkr_AssetOwner 2", "pick pkr_prop 2", "pick dp_propFeature 1", "pick pkr_Supplier 1", "pick pkr_Manufacture 3",
                "tap img_DatePicker", "date dp_Expire 2028-03-15", "type txt_Notes Bought in 2026", "tap btn_Submit");
            Assert.Contains("New Asset Added", s.Phone.Toasts);
            var a = Only(s, "rsa_asset", "Hallway heater");
            Assert.Equal((G("42000000-0000-0000-0000-000000000003"), G("10000000-0000-0000-0000-000000000006"), 866760000, G("22000000-0000-0000-0000-000000000004")),
                s.Read(_ => (a.G("asset_subcategory_type"), a.G("owner_contact"), a.I("owned_by_a_tenant"), a.G("property_feature"))));
            // Each lookup choice is stored as a record id. maintenance_responsibility is stored
            // even though this form never picks pkr_MainResponse.
            Assert.Equal((G("30000000-0000-0000-0000-000000000005"), G("30000000-0000-0000-0000-000000000002"), G("30000000-0000-0000-0000-000000000003"), new DateTime(2028, 3, 15)),
                s.Read(_ => (a.G("assetequipsupplier"), a.G("rsandis_manufacturer"), a.G("maintenance_responsibility"), a.D("warrantyexpires"))));
            // The note text is not a field of the asset. It is stored as a separate note with no
            // file, linked to the asset's id.
            Assert.Equal("Bought in 2026", s.Read(_ => s.Store.Notes(a.Id, files: false).Single().S("notetext")));
            s.Upload("btn_PickImg");
            Assert.Equal(1, Images(s, a.Id));
            // Done returns to the asset list with the new asset first.
            Assert.Contains("[0] Hallway heater | ", s.Do("tap btn_done"));

            // The edit page reloads each stored lookup and shows it by name, and shows the expiry
            // date as day-month-year.
            Assert.Contains("imglist: FlowListView 1 items", s.Do("row 0"));
            Assert.Equal(("Cooling", "Split system", "Metro Electrical Wholesale", "Rinnai", "Civic Disability Services", "Air conditioner"),
                (s.Picked("pkr_AssetSub"), s.Picked("pkr_AssetType"), s.Picked("pkr_Supplier"), s.Picked("pkr_Manufacture"), s.Picked("pkr_MainResponse"), s.Picked("dp_propFeature")));
            Assert.Equal(("15-03-2028", "Bought in 2026"), (s.Phone.Find<Entry>("lbl_DateExpire").Text, s.Phone.Find<Editor>("txt_Notes").Text));
            s.Do("pick pkr_Supplier 2", "pick pkr_MainResponse 1", "type txt_Model X2", "tap btn_Submit");
            Assert.Contains("Asset Record Updated", s.Phone.Toasts);
            // Fields left alone keep their values: the warranty date comes through the update
            // unchanged.
            Assert.Equal((G("30000000-0000-0000-0000-000000000004"), G("30000000-0000-0000-0000-000000000001"), "X2", new DateTime(2028, 3, 15)),
                s.Read(_ => (a.G("assetequipsupplier"), a.G("maintenance_responsibility"), a.S("rsandis_model"), a.D("warrantyexpires"))));
            // Going back and reopening reads the record from the server again, so the pickers show
            // what was saved.
            s.Do("back", "row 0");
            Assert.Equal(("Sydney Plumbing Supplies", "Bosch Australia", "X2"), (s.Picked("pkr_Supplier"), s.Picked("pkr_MainResponse"), s.Phone.Find<Entry>("txt_Model").Text));
        }

        [Fact]
        public void Inspection_NotesSaved_ItemsWithDates_ItemDetailsSavedAndShownAgain()
        {
            using var s = Staff();
            // The seeded inspection work task that the first row of the Inspection list opens.
            var task = G("70000000-0000-0000-0000-000000000003");
            // Personal notes are saved onto the work task record itself.
            s.Do("tap Inspection", "row 0", "type txt_personalNotes Bring a ladder", "tap btn_Save");
            Assert.Contains("Work task Updated", s.Phone.Toasts);
            Assert.Equal("Bring a ladder", s.Read(_ => s.Store.Get(task).S("personal_notes")));
            // Reopening the task and its Inspection tab lists the items with their target dates
            // and areas.
            var items = s.Do("row 0", "tap Inspection");
            Assert.Contains("[0] Front garden | 17 Dec, 2026 | Front Gardens", items);
            Assert.Contains("[1] Kitchen | 17 Dec, 2026 | Kitchen", items);

            // Next from the first item, Front garden, moves to the second item, Kitchen.
            s.Do("row 0", "tap btn_Next");
            Assert.Equal(("Kitchen", new DateTime(2026, 12, 17)), (s.Phone.Find<Entry>("txt_title").Text, s.Phone.Find<DatePicker>("dp_TargetDate").Date));
            s.Do("pick pkr_Area 5", "pick pkr_Clean 1", "type txt_Notes Tiles cracked", "date dp_TargetDate 2027-01-15", "tap btn_Save");
            Assert.Contains("Inspection Updated", s.Phone.Toasts);
            var item = G("71000000-0000-0000-0000-000000000002");
            // pkr_Area 5 stored 810120005 and pkr_Clean 1 stored 810120001. The undamaged rating,
            // which this form never picked, reads 810120000.
            Assert.Equal((810120005, 810120001, 810120000, "Tiles cracked", new DateTime(2027, 1, 15)), s.Read(_ =>
            {
                var r = s.Store.Get(item);
                return (r.I("area_for_property_condition_report"), r.I("clean"), r.I("undamaged"), r.S("inspection_comment"), r.D("target_date"));
            }));
            s.Upload("btn_UploadImg");
            Assert.Equal(1, Images(s, item));
            // Prev returns to the first item. Back then shows Kitchen in the list with its new
            // date and area.
            s.Do("tap btn_Prev");
            Assert.Equal("Front garden", s.Phone.Find<Entry>("txt_title").Text);
            Assert.Contains("[1] Kitchen | 15 Jan, 2027 | Dining", s.Do("back"));

            Assert.Contains("imglist: FlowListView 1 items", s.Do("row 1"));
            // Reopening the second item restores every saved value. The stored clean value
            // 810120001 shows as No.
            Assert.Equal(("Dining", "No", "Tiles cracked", new DateTime(2027, 1, 15)),
                (s.Picked("pkr_Area"), s.Picked("pkr_Clean"), s.Phone.Find<Editor>("txt_Notes").Text, s.Phone.Find<DatePicker>("dp_TargetDate").Date));
        }

        // ---- rules ----

        [Theory]
        [InlineData("2027-01-15T00:00:00", true)]   // a date picked at midnight is that date
        [InlineData("0001-01-01T00:00:00", false)]  // "no date"
        [InlineData("", false)]
        public void DateConverter_OnlyMinValueIsNoDate(string json, bool isDate)
        {
            // Only TargetDate is given, so its converter decides. A real date is read as UTC and
            // turned into local time; in a UTC+10 zone, 2027-01-15T00:00:00 reads as 2027-01-15
            // 10:00. Both 0001-01-01 and an empty string give default.
            var read = JsonConvert.DeserializeObject<InspectionInfo>("{\"TargetDate\":\"" + json + "\"}").TargetDate;
            Assert.Equal(isDate ? TimeZoneInfo.ConvertTimeFromUtc(DateTime.Parse(json), TimeZoneInfo.Local) : default, read);
        }

        [Fact]
        public void PropertyServiceRequest_MissingRequiredField_ToastsAndSendsNothing()
        {
            using var s = Staff();
            int Count() => s.Read(_ => s.Store.Of("building_service_request").Count());
            // Three submits, with one field filled before each of the later two. Each submit stops
            // at the first missing field, in the order title, flexibility, description.
            s.Do("tap New", "sheet New Property Service Request", "tap btn_Submit", "type txt_ReqTitle Window", "tap btn_Submit", "pick pkr_flex 0", "tap btn_Submit");
            Assert.Equal(new[] { "Please enter title", "Please select Service Flexibility", "Please fill service description" }, s.Phone.Toasts);
            // The count is still 5, so none of the refused submits created a request.
            Assert.Equal(5, Count());
            // A title of only white space counts as missing on the edit page too, and the page
            // stays open.
            s.Do("back", "row 0", "type txt_ReqTitle  ", "tap btn_Submit");
            Assert.Equal("Please enter title", s.Phone.Toasts.Last());
            Assert.IsType<Civic.StaffUI.Staff_PropertyWorkTaskDetails>(s.Phone.CurrentPage);
            // The stored name of the opened request is unchanged.
            Assert.Equal("Air conditioner noisy", s.Read(_ => s.Store.Get(G("60000000-0000-0000-0000-000000000005")).S("name")));
        }

        [Fact]
        public void EditAsset_BlankPickerClearsLookup_SwitchOffSendsNo()
        {
            using var s = Staff();
            // Item 0 of pkr_Supplier is blank and clears the supplier lookup to null. Switching
            // sw_IsClean off stores 866760001, while working and the warranty date keep their
            // values.
            s.Do("tap Asset List", "row 0", "pick pkr_Supplier 0", "switch sw_IsClean off", "tap btn_Submit");
            var a = G("80000000-0000-0000-0000-000000000001");
            Assert.Equal(((Guid?)null, 866760001, 866760000, new DateTime(2027, 6, 30)),
                s.Read(_ => (s.Store.Get(a).G("assetequipsupplier"), s.Store.Get(a).I("clean"), s.Store.Get(a).I("working"), s.Store.Get(a).D("warrantyexpires"))));
        }

        static readonly string LongNote = new string('n', 9000);   // too long for the notes query string: the notes call fails

        [Fact]
        public void EditAsset_OwnerFromTenantList_KeptUnlessPicked_NewCategoryClearsType()
        {
            using var s = Staff();
            var a = G("80000000-0000-0000-0000-000000000001");
            // Sets an owner directly in the Store before the page opens, so the page loads an
            // owner that was not chosen on it.
            lock (s.Store) s.Store.Get(a).F["owner_contact"] = "10000000-0000-0000-0000-000000000005";
            s.Do("tap Asset List", "row 0", "type txt_Model X3", "tap btn_Submit");
            // Saving without touching the owner picker keeps the stored owner.
            Assert.Equal(("X3", G("10000000-0000-0000-0000-000000000005")), s.Read(_ => (s.Store.Get(a).S("rsandis_model"), s.Store.Get(a).G("owner_contact"))));

            // Picking an owner stores that contact. Picking a new category clears the stored
            // subcategory type to null.
            s.Do("back", "row 0", "switch sw_Owned on", "pick pkr_AssetOwner 2", "pick pkr_AssetCat 2", "tap btn_Submit");
            Assert.Equal((G("10000000-0000-0000-0000-000000000006"), G("40000000-0000-0000-0000-000000000002"), (Guid?)null),
                s.Read(_ => (s.Store.Get(a).G("owner_contact"), s.Store.Get(a).G("asset_category"), s.Store.Get(a).G("asset_subcategory_type"))));
        }

        /// <summary>With the server stopped, Submit shows the API client's error, then is enabled again with the loader hidden.</summary>
        static void SubmitFailsWithServerDown_AndCanBeRetried(Session s)
        {
            // The page is already loaded, so only the submit's call meets the stopped server.
            s.StopServer();
            s.Do("tap btn_Submit");
            Assert.Equal("Error", s.Phone.Alerts.Single().Title);
            s.Do("alert OK");
            // With the button enabled again and the loader hidden, the form can be submitted once
            // more.
            Assert.Equal((true, false), (s.Phone.Find<Button>("btn_Submit").IsEnabled, s.Loading()));
        }

        [Fact]
        public void EditAsset_FailedNotesOrUpdate_AlertAndUpdateCanBeRetried()
        {
            using var s = Staff();
            s.Do("tap Asset List", "row 0");
            // The long note is set directly on the editor through Phone.Do rather than typed.
            s.Phone.Do(() => s.Phone.Find<Editor>("txt_Notes").Text = LongNote);
            s.Do("tap btn_Submit");
            // Only the notes call fails here. The page shows an alert and enables Submit again.
            Assert.Equal("Please try again", s.Phone.Alerts.Single().Message);
            s.Do("alert OK");
            Assert.True(s.Phone.Find<Button>("btn_Submit").IsEnabled);

            // The update itself then fails with the server down.
            SubmitFailsWithServerDown_AndCanBeRetried(s);
        }

        [Fact]
        public void NewAsset_NewCategoryClearsType_FailedNotesStillShowsAdded_FailedCreateCanBeRetried()
        {
            using var s = Staff();
            // The category is picked last, after subcategory and type. The saved asset keeps the
            // category but has no subcategory type.
            s.Do("tap Asset List", "tap img_Add.png", "type txt_title Boiler", "pick pkr_AssetSub 2", "pick pkr_AssetType 1", "pick pkr_AssetCat 2");
            s.Phone.Do(() => s.Phone.Find<Editor>("txt_Notes").Text = LongNote);
            s.Do("tap btn_Submit");
            // The asset is created even though its note fails, and the page still moves on to its
            // done section.
            Assert.Equal("New Asset Added, but the notes were not saved", s.Phone.Alerts.Single().Message);
            s.Do("alert OK");
            Assert.True(s.Phone.Find<StackLayout>("stack_done").IsVisible);
            var b = Only(s, "rsa_asset", "Boiler");
            Assert.Equal((G("40000000-0000-0000-0000-000000000002"), (Guid?)null), s.Read(_ => (b.G("asset_category"), b.G("asset_subcategory_type"))));

            // A fresh new-asset form for the failed create that follows.
            s.Do("tap btn_done", "tap img_Add.png");
            SubmitFailsWithServerDown_AndCanBeRetried(s);
        }

        [Fact]
        public void AssetLists_FailedLoad_HideTheLoader()
        {
            // The property list loads while the server is up. The details and asset pages are then
            // opened with it stopped, every alert is answered, and each loader must end up hidden.
            using var s = Staff();
            s.Do("tap Property List");
            s.StopServer();
            s.Do("row 0");
            s.AnswerAlerts();
            s.Do("tap Asset");
            Assert.False(s.Loading());
            s.Do("tap Asset List");
            s.AnswerAlerts();
            // The asset list page still opens when its load fails.
            Assert.IsType<Civic.StaffUI.Staff_AssetEquipList>(s.Phone.CurrentPage);
            Assert.False(s.Loading());
        }

        [Fact]
        public void InspectionDetails_PrevAndNext_StopAtTheEnds_UnsetRatingsShowYes()
        {
            using var s = Staff();
            // Prev on the first item stays on that item.
            s.Do("tap Inspection", "row 0", "tap Inspection", "row 0", "tap btn_Prev");
            Assert.Equal("Front garden", s.Phone.Find<Entry>("txt_title").Text);
            // Three Next taps from the first item end on Main bathroom. Its unset Clean rating
            // shows Yes.
            s.Do("tap btn_Next", "tap btn_Next", "tap btn_Next");
            Assert.Equal(("Main bathroom", "Main Bathroom", "Yes"), (s.Phone.Find<Entry>("txt_title").Text, s.Picked("pkr_Area"), s.Picked("pkr_Clean")));
        }

        [Fact]
        public void PropertyList_ServerDown_ErrorShown_LoaderHidden()
        {
            using var s = Staff();
            // The server is stopped before the list opens, so its first load fails.
            s.StopServer();
            s.Do("tap Property List");
            Assert.Equal(new[] { "Error" }, s.AnswerAlerts());
            Assert.False(s.Loading());
        }

        [Fact]
        public void PropertyServiceRequest_ServerDown_ErrorShown_LoaderHidden_NoCrash()
        {
            using var s = Staff();
            // The form is filled while the server is still up.
            s.Do("tap New", "sheet New Property Service Request", "type txt_ReqTitle Broken window", "pick pkr_flex 1", "type txt_desc Lounge window cracked");
            s.StopServer();
            // Picking a property makes a call that fails. The alert is answered, the loader
            // hidden, and no error recorded by the phone.
            s.Do("pick pkr_prop 0");
            Assert.Equal(new[] { "Error" }, s.AnswerAlerts());
            Assert.Equal((false, 0), (s.Loading(), s.Phone.Errors.Count));
            s.Do("tap btn_Submit");
            Assert.Equal(new[] { "Error" }, s.AnswerAlerts());
            Assert.Equal((false, true), (s.Loading(), s.Phone.Find<Button>("btn_Submit").IsEnabled));

            // Going back, then opening New again: the new form's own load fails with Error first.
            s.Do("back");
            s.AnswerAlerts();
            s.Do("tap New", "sheet New Property Service Request");
            Assert.Equal("Error", s.AnswerAlerts().First());
            Assert.False(s.Loading());
        }

        [Fact]
        public void PropertyServiceRequestEdit_ServerDown_ErrorShown_LoaderHidden()
        {
            using var s = Staff();
            // A row command that names PropSerListView opens the first request in that list on the
            // staff home page.
            s.Do("row PropSerListView 0");
            s.StopServer();
            s.Do("tap btn_Submit");
            Assert.Equal(new[] { "Error" }, s.AnswerAlerts());
            Assert.Equal((false, true), (s.Loading(), s.Phone.Find<Button>("btn_Submit").IsEnabled));
        }

        [Fact]
        public void PropertyServiceRequestWithNoProperty_ContactLookupFailedOnOpen_SubmitAndSaveStillSave()
        {
            using var s = Staff();
            // BaseURL is the API client's static base address. Offline swaps in a dead port only
            // for its own commands and restores the old value in finally, so later commands reach
            // the server again.
            string api = BaseAPIs.BaseURL;
            void Offline(params string[] commands)
            {
                BaseAPIs.BaseURL = "http://127.0.0.1:9/api/";   // nothing listens: each call of these commands fails
                try { s.Do(commands); s.AnswerAlerts(); } finally { BaseAPIs.BaseURL = api; }
            }
            // The new form opens while each of its calls fails, so nothing it looks up on opening
            // is loaded.
            Offline("tap New", "sheet New Property Service Request");
            s.Do("type txt_ReqTitle Broken window", "pick pkr_flex 1", "type txt_desc Lounge window cracked", "tap btn_Submit");
            Assert.Contains("New Property Service Request created", s.Phone.Toasts);
            var r = Only(s, "building_service_request", "Broken window");
            // A requesting contact is stored anyway.
            Assert.NotNull(s.Read(_ => r.G("requesting_contact")));

            s.Do("tap btn_Done");
            // The saved request is reopened while its calls fail, then edited and saved with the
            // server reachable.
            Offline("row PropSerListView 0");
            s.Do("type txt_ReqTitle Broken lounge window", "tap btn_Submit");
            Assert.Contains("Property Service Request Updated", s.Phone.Toasts);
            Assert.Equal("Broken lounge window", s.Read(_ => r.S("name")));
        }

        [Fact]
        public void InspectionDetails_ServerDown_SaveShowsError_HidesLoader()
        {
            using var s = Staff();
            // Opens the first inspection item before the server stops, so only Save meets the
            // stopped server.
            s.Do("tap Inspection", "row 0", "tap Inspection", "row 0");
            s.StopServer();
            s.Do("tap btn_Save");
            Assert.Equal(new[] { "Error" }, s.AnswerAlerts());
            Assert.Equal((false, true), (s.Loading(), s.Phone.Find<Button>("btn_Save").IsEnabled));
        }

    }
}
