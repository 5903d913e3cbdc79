// Tests of the staff home and work task jobs (home tabs, new and open work task, image upload) through the pages against the server stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Civic.CivicAPIs;
using Civic.Server;
using Civic.StaffUI;
using DLToolkit.Forms.Controls;
using Xamarin.Forms;
using Xunit;

namespace Civic.Tests
{
    /// <summary>
    /// Each test signs in afresh, drives the pages with text commands through Session.Do, and then
    /// checks both the phone's screen and the records in s.Store, so a page change and the data it
    /// sends are checked together.
    /// </summary>
    public class StaffWorkTests
    {

        /// <summary>
        /// The using blocks in the tests dispose the session at the end of each test, so no test
        /// sees another's edits to the store.
        /// </summary>
        static Session Staff() => Session.Start("staff@civic.test", "staff123");
        /// <summary>
        /// The rows come back in the list's own order, which is what lets the tests check
        /// newest-first sorting. The cast throws if the ListView holds items of another type than
        /// T.
        /// </summary>
        static List<string> Rows<T>(Session s, string list, Func<T, string> text) => s.Phone.Find<ListView>(list).ItemsSource.Cast<T>().Select(text).ToList();
        /// <summary>
        /// Single throws when no task, or more than one, has this title, so a test that renames a
        /// task must look it up by its new name. The store is read under a lock on itself, as every
        /// store access in these tests is.
        /// </summary>
        static Rec Task(Session s, string title) { lock (s.Store) return s.Store.Of("rsa_whs_operationaltask").Single(t => t.S("rsa_whs_name") == title); }
        /// <summary>
        /// Turns a lookup field's Guid into the referenced record's name. A cleared lookup gives
        /// null, which the Inspection test expects for its subcategory.
        /// </summary>
        static string Ref(Session s, Rec r, string field) { lock (s.Store) return s.Store.Name(r.G(field)); }
        /// <summary>
        /// With files: true only the notes that carry a file are returned, in store order, which
        /// the before/after image test relies on.
        /// </summary>
        static List<Rec> Images(Session s, Rec r) { lock (s.Store) return s.Store.Notes(r.Id, files: true).ToList(); }

        /// <summary>
        /// Finds the row by its title instead of a fixed index, so the tests keep working when the
        /// list gains or reorders tasks. If the title is missing, IndexOf gives -1 and that index
        /// goes to the row command.
        /// </summary>
        static void OpenTask(Session s, string title)
        {
            s.Do("tap \"Work Task\"");
            // The titles are read after the tab tap, so the index belongs to the list now on
            // screen.
            s.Do("row WorkTaskListView " + Rows<StaffUserTask>(s, "WorkTaskListView", t => t.worktitle).IndexOf(title));
        }


        [Fact]
        public void HomeTabsListNewestFirst_TapOpens_NewOffersBothPages()
        {
            using var s = Staff();
            Assert.IsType<Staff_HomePropServiceReq>(s.Phone.CurrentPage);
            // Newest first: a change in the sort order of the home query shows up here as a
            // reordered list.
            Assert.Equal(new[] { "Air conditioner noisy", "Bathroom light flickers", "Leaking kitchen tap", "Oven not heating", "Garden tap replaced" },
                Rows<ReqList>(s, "PropSerListView", r => r.propertyservicerequesttitle));
            // Row 1 is "Bathroom light flickers", whose details page has the title SR-1002.
            s.Do("row PropSerListView 1");
            Assert.IsType<Staff_PropertyWorkTaskDetails>(s.Phone.CurrentPage);
            Assert.Equal("SR-1002", s.Phone.CurrentPage.Title);

            // Do runs its commands in order: "back" returns to the home page before the tab is
            // tapped.
            s.Do("back", "tap \"Work Task\"");
            Assert.Equal(new[] { "Move-in inspection - Parkside Units", "Quarterly inspection - Harbour House", "Replace kitchen tap washer", "Fix bathroom light" },
                Rows<StaffUserTask>(s, "WorkTaskListView", t => t.worktitle));
            // Row 3 is "Fix bathroom light", whose page has the title WT-1002.
            s.Do("row WorkTaskListView 3");
            Assert.Equal("WT-1002", Assert.IsType<Staff_OpenWorkTask>(s.Phone.CurrentPage).Title);

            s.Do("back", "tap New");
            // Single also checks that the New tap raised exactly one alert, the action sheet.
            Assert.Equal(new[] { "New Work Task", "New Property Service Request", "Cancel" }, s.Phone.Alerts.Single().Buttons);
            s.Do("sheet New Work Task");
            Assert.IsType<Staff_NewWorkTask>(s.Phone.CurrentPage);
            // The sheet has closed once a choice was made, so it is opened again before the second
            // choice.
            s.Do("back", "tap New", "sheet New Property Service Request");
            Assert.IsType<Staff_PropertyServiceReq>(s.Phone.CurrentPage);
        }

        [Fact]
        public void NewWorkTask_CascadesCreatesListsNotesAndImages()
        {
            using var s = Staff();
            // Category index 1 is Maintenance, as the first expected list shows. Picking it loads
            // the subcategories, and the contact list loads along with them.
            s.Do("tap New", "sheet New Work Task", "pick pkr_category 1");
            Assert.Equal(new[] { "Inspection", "Maintenance" }, s.Items("pkr_category"));
            Assert.Equal(new[] { "Electrical repair", "Plumbing repair" }, s.Items("pkr_Subcategory"));
            Assert.Equal(new[] { "Nina New", "Tara Tenant", "Tina Tenant", "Tom Tenant" }, s.Items("pkr_reqContact"));
            // Property index 0 is Harbour House (see the record check below). Picking it fills the
            // feature list, which starts with a "<Blank>" entry, and the asset list.
            s.Do("pick pkr_Prop 0");
            Assert.Equal(new[] { "<Blank>", "Bathroom light", "Kitchen sink and tap", "Oven" }, s.Items("pkr_RFS"));
            Assert.Equal(new[] { "Kitchen oven" }, s.Items("pkr_RelAsset"));
            // Traced through the lists above: subcategory 1 is Plumbing repair, feature 3 is Oven,
            // contact 2 is Tina Tenant and asset 0 is Kitchen oven. Priority index 2 is expected
            // to be stored as 810120002.
            s.Do("pick pkr_Subcategory 1", "type txt_Title Gutter clean", "type txt_desc Clear the gutters", "pick pkr_priority 2",
                "pick pkr_RFS 3", "pick pkr_reqContact 2", "pick pkr_RelAsset 0", "type txt_Notes Bring a ladder", "tap btn_CreateNew");
            Assert.Contains("Work task created", s.Phone.Toasts);
            // After the create, the page stays open and shows the upload button, so images are
            // added to the task that was just made.
            Assert.True(s.Phone.Find<Button>("btn_Upload").IsVisible);

            var t = Task(s, "Gutter clean");
            // The last two fields were set by no pick in this test. Person responsible comes out
            // as the signed-in staff member, and maintenance responsibility as a fixed value.
            Assert.Equal(new[] { "Maintenance", "Plumbing repair", "Harbour House", "Oven", "Tina Tenant", "Kitchen oven", "Sam Staff", "Civic Disability Services" },
                new[] { "rsa_whs_taskcategory", "rsa_whs_tasksubcategory", "building", "property_feature", "requesting_contact", "related_asset", "rsa_person_responsible", "maintenanceresponsibility" }.Select(f => Ref(s, t, f)));
            // The one priority pick fills two fields: index 2 gives 810120002 for both urgency and
            // timing flexibility.
            Assert.Equal(("Clear the gutters", 810120002, 810120002, "Bring a ladder"), (t.S("rsa_whs_description"), t.I("urgency"), t.I("timing_flexibility"), t.S("personal_notes")));

            s.Upload("btn_Upload");
            // The upload returns to the new task page rather than leaving it.
            Assert.IsType<Staff_NewWorkTask>(s.Phone.CurrentPage);
            Assert.Equal(1, s.ImageCount("imglist"));
            var note = Images(s, t).Single();
            // The note text marks the image as a before-task image. The body is the picture in
            // base64, the same bytes the session supplied.
            Assert.Equal(("*BeforeTaskImage*", Convert.ToBase64String(Session.Png)), (note.S("notetext"), note.S("documentbody")));

            s.Do("tap btn_Done", "tap \"Work Task\"");
            // The new task appears in the work task list, so the create sent a record that the
            // list query finds.
            Assert.Contains("Gutter clean", Rows<StaffUserTask>(s, "WorkTaskListView", x => x.worktitle));
        }

        [Fact]
        public void OpenWorkTask_ShowsStoredValues_SavedChangesShowOnReopen_BeforeAfterImages()
        {
            using var s = Staff();
            OpenTask(s, "Replace kitchen tap washer");
            // The values pair up by position with the picker names. The null means the
            // related-asset picker has nothing selected for this seed task.
            Assert.Equal(new[] { "Contractor Assigned", "Maintenance", "Plumbing repair", "Urgent Repair-Non-critical(High Risk)", "Harbour House", "Kitchen sink and tap", "Tina Tenant", null },
                new[] { "pkr_Status", "pkr_taskCat", "pkr_taskSubCat", "pkr_priority", "pkr_property", "pkr_propfeature", "pkr_reqContact", "pkr_relAsset" }.Select(p => s.Picked(p)));
            Assert.Equal("Tenant works from home.", s.Phone.Find<Editor>("txt_personalNotes").Text);
            Assert.Equal(1, s.ImageCount("imgBefore"));

            // Status index 6 is expected to be stored as 810120007 and priority index 0 as
            // 810120000. Feature 3, contact 3 and asset 0 resolve to Oven, Tom Tenant and Kitchen
            // oven.
            s.Do("pick pkr_Status 6", "pick pkr_priority 0", "pick pkr_propfeature 3", "pick pkr_reqContact 3", "pick pkr_relAsset 0",
                "type txt_title Replace tap washer", "type txt_personalNotes Ring first", "tap btn_Save");
            Assert.Contains("Work task Updated", s.Phone.Toasts);
            // The title was changed by the save, so the record is looked up under its new name.
            var t = Task(s, "Replace tap washer");
            Assert.Equal((810120007, 810120000, "Oven", "Tom Tenant", "Kitchen oven", "Ring first"),
                (t.I("work_task_status"), t.I("urgency"), Ref(s, t, "property_feature"), Ref(s, t, "requesting_contact"), Ref(s, t, "related_asset"), t.S("personal_notes")));

            // Reopening loads the page again from the store, so the pickers show what was saved
            // and not what was left on screen.
            OpenTask(s, "Replace tap washer");
            Assert.Equal(new[] { "Completed - Work Acceptable", "Emergency-Critical(Extreme Risk)", "Oven", "Tom Tenant", "Kitchen oven" },
                new[] { "pkr_Status", "pkr_priority", "pkr_propfeature", "pkr_reqContact", "pkr_relAsset" }.Select(p => s.Picked(p)));
            Assert.Equal("Ring first", s.Phone.Find<Editor>("txt_personalNotes").Text);

            s.Upload("btn_BeforeImages");
            s.Upload("btn_AfterTaskImages");
            // The before count goes from the seeded one to two. The after grid gains its first
            // image.
            Assert.Equal((2, 1), (s.ImageCount("imgBefore"), s.ImageCount("imgAfter")));
            // The seeded before-image note comes first in store order, then the two new notes in
            // upload order.
            Assert.Equal(new[] { "*BeforeTaskImage*", "*BeforeTaskImage*", "*AfterTaskImage*" }, Images(s, t).Select(n => n.S("notetext")));
        }

        [Fact]
        public void UploadImage_CancelLeavesPage_CameraUploadListsOnTask()
        {
            using var s = Staff();
            OpenTask(s, "Fix bathroom light");
            // No picture is supplied here, unlike WithPicture, so choosing the library returns
            // nothing.
            s.Do("tap btn_AfterTaskImages", "tap btn_PickImg", "sheet Photo Library");
            Assert.IsType<Staff_UploadImage>(s.Phone.CurrentPage);
            Assert.False(s.Phone.Find<Image>("img_Pick").IsVisible);
            Assert.False(s.Phone.Find<StackLayout>("stackImage").IsVisible);
            // An empty pick leaves the preview hidden and raises no alert.
            Assert.Empty(s.Phone.Alerts);

            s.Do("back");
            // The second argument picks the camera entry of the source sheet instead of the
            // library.
            s.Upload("btn_AfterTaskImages", "Take Photo");
            Assert.IsType<Staff_OpenWorkTask>(s.Phone.CurrentPage);
            // An after-image upload adds to the after grid only.
            Assert.Equal((0, 1), (s.ImageCount("imgBefore"), s.ImageCount("imgAfter")));
            var note = Images(s, Task(s, "Fix bathroom light")).Single();
            // Besides its marker text, the note names the task's entity as its object type and
            // carries the PNG mime type.
            Assert.Equal(("*AfterTaskImage*", "rsa_whs_operationaltask", "image/png", Convert.ToBase64String(Session.Png)),
                (note.S("notetext"), note.S("objecttypecode"), note.S("mimetype"), note.S("documentbody")));
        }

        [Fact]
        public void UploadImage_RetryAfterFailedUpload_SendsTheImage()
        {
            using var s = Staff();
            OpenTask(s, "Fix bathroom light");
            var t = Task(s, "Fix bathroom light");
            // The local t still holds the removed record, so the same object can be put back under
            // its Id.
            lock (s.Store) s.Store.Records.Remove(t.Id);            // the server refuses the first upload
            // WithPicture supplies a picture to the pick made by these commands.
            s.WithPicture("tap btn_BeforeImages", "tap btn_PickImg", "sheet Photo Library", "tap btn_Submit");
            Assert.Equal("Try again", s.Phone.Alerts.Single().Message);

            // The retry needs no new pick: the submit sends the picture still held by the page.
            lock (s.Store) s.Store.Records[t.Id] = t;
            s.Do("alert OK", "tap btn_Submit");
            Assert.Equal("Image Uploaded Successfully", s.Phone.Alerts.Single().Message);
            // Single also shows that the refused upload stored no note.
            Assert.Equal(Convert.ToBase64String(Session.Png), Images(s, t).Single().S("documentbody"));
        }

        [Fact]
        public void UploadImage_PreviewShowsThePickedPicture_FromLibraryAndCamera()
        {
            using var s = Staff();
            OpenTask(s, "Fix bathroom light");
            foreach (var source in new[] { "Photo Library", "Take Photo" })
            {
                // The back tap at the end of each pass returns to the task page, so both sources
                // start from the same state.
                s.WithPicture("tap btn_BeforeImages", "tap btn_PickImg", "sheet " + source);
                Assert.Equal(Session.Png, s.Preview());
                s.Do("tap btn_back");
            }
        }

        [Fact]
        public void NewWorkTask_MissingRequiredSendsNothing_InspectionHasNoSubcategory_PriorityCodes()
        {
            using var s = Staff();
            // Counts under the store lock so the before and after numbers can be compared.
            int Tasks() { lock (s.Store) return s.Store.Of("rsa_whs_operationaltask").Count(); }
            int before = Tasks();
            // Category 1 (Maintenance) shows the subcategory picker, which is left unpicked, so
            // the create stops at the check.
            s.Do("tap New", "sheet New Work Task", "pick pkr_category 1", "type txt_Title Roof check", "type txt_desc Look at the roof", "pick pkr_priority 3", "pick pkr_Prop 1", "tap btn_CreateNew");
            Assert.Equal("Please fill all mandatory fields", s.Phone.Toasts.Last());   // the shown subcategory is required
            Assert.Equal(before, Tasks());

            // Category 0 (Inspection) hides the subcategory picker, and the same filled form then
            // passes the check.
            s.Do("pick pkr_category 0");
            Assert.False(s.Phone.Find<Picker>("pkr_Subcategory").IsVisible);
            s.Do("tap btn_CreateNew");
            var t = Task(s, "Roof check");
            // Property index 1 is Parkside Units. Priority index 3 is expected as 810120003 in
            // both urgency and timing flexibility.
            Assert.Equal(("Inspection", null, "Parkside Units", 810120003, 810120003),
                (Ref(s, t, "rsa_whs_taskcategory"), Ref(s, t, "rsa_whs_tasksubcategory"), Ref(s, t, "building"), t.I("urgency"), t.I("timing_flexibility")));
        }

        [Fact]
        public void OpenWorkTask_EmptyTitleSendsNothing_BlankFeatureClearsIt()
        {
            using var s = Staff();
            OpenTask(s, "Fix bathroom light");
            // The command ends after the field name, so the title is typed as empty.
            s.Do("type txt_title ", "tap btn_Save");
            Assert.Equal("Fill all required informations", s.Phone.Toasts.Last());
            var t = Task(s, "Fix bathroom light");
            // The feature is checked on the stored record: the refused save left it as it was.
            Assert.Equal("Bathroom light", Ref(s, t, "property_feature"));

            // Feature index 0 is the "<Blank>" entry, and choosing it must clear the stored
            // lookup.
            s.Do("type txt_title Fix bathroom light", "pick pkr_propfeature 0", "tap btn_Save");
            Assert.Equal("Work task Updated", s.Phone.Toasts.Last());
            // t is the record object the store holds, so the saved change shows here without a new
            // lookup.
            Assert.Null(t["property_feature"]);
        }

        [Fact]
        public void NewWorkTask_ServerDown_ErrorShown_LoaderHidden_NoCrash()
        {
            using var s = Staff();
            // The form is filled while the server still answers, so only the calls after the stop
            // fail.
            s.Do("tap New", "sheet New Work Task", "pick pkr_category 0", "type txt_Title Roof check", "type txt_desc Look at the roof", "pick pkr_priority 3", "pick pkr_Prop 1");
            s.StopServer();
            // Changing the category asks the server for subcategories. That call fails, and the
            // failure shows one "Error" alert.
            s.Do("pick pkr_category 1");
            // AnswerAlerts is used here to collect and close the alerts that are open.
            Assert.Equal(new[] { "Error" }, s.AnswerAlerts());
            Assert.False(s.Loading());
            // Two more calls, for categories and property lists, each fail with a single alert.
            s.Do("pick pkr_category 0", "pick pkr_Prop 0");
            Assert.Equal(new[] { "Error" }, s.AnswerAlerts());
            // Phone.Errors stays empty, so none of these failures escaped the page's handling.
            Assert.Equal((false, 0), (s.Loading(), s.Phone.Errors.Count));
            s.Do("tap btn_CreateNew");
            Assert.Equal(new[] { "Error" }, s.AnswerAlerts());
            Assert.False(s.Loading());
        }

        [Fact]
        public void OpenWorkTask_NoCategory_ListsLoad_SecondPropertyMatchReplacesAssets()
        {
            using var s = Staff();
            // The seed task loses its category before the page loads, so the page opens a task
            // that has none.
            lock (s.Store) Task(s, "Fix bathroom light").F.Remove("rsa_whs_taskcategory");
            OpenTask(s, "Fix bathroom light");
            // A missing category leaves that picker unset, but the property and contact pickers
            // still load.
            Assert.Equal((null, "Harbour House", "Tina Tenant"), (s.Picked("pkr_taskCat"), s.Picked("pkr_property"), s.Picked("pkr_reqContact")));

            lock (s.Store)
            {
                // Renaming Parkside to the task's property name makes two buildings match. The new
                // asset belongs to the second one.
                var parkside = s.Store.Of("building").Single(b => Store.NameOf(b) == "Parkside Units");
                parkside.F["name"] = "Harbour House";   // both properties match the task's, so two selections load assets
                var heater = s.Store.Add("rsa_asset");
                heater.F["rsa_name"] = "Lobby heater";
                heater.F["building"] = parkside.Id;
            }
            s.Do("back");
            OpenTask(s, "Replace kitchen tap washer");
            // Harbour House already has an asset of its own, so a single item means the second
            // match's load replaced the list rather than adding to it.
            Assert.Single(s.Items("pkr_relAsset"));
        }

        [Fact]
        public void OpenWorkTask_ServerDown_ErrorShown_LoaderHidden()
        {
            using var s = Staff();
            OpenTask(s, "Fix bathroom light");
            s.StopServer();
            // The save is the only server call after the stop, and it must end with one alert and
            // the loader hidden.
            s.Do("tap btn_Save");
            Assert.Equal(new[] { "Error" }, s.AnswerAlerts());
            Assert.False(s.Loading());
        }

    }
}
