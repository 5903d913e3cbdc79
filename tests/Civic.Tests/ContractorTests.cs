// Tests of the contractor jobs (home, work task, suggested task, equipment, quote) through the pages against the server stand-in, and of the status rules they rest on.
using System;
using System.IO;
using System.Linq;
using System.Text;
using Civic.CivicAPIs;
using Civic.CivicUI;
using Civic.Contractor;
using Civic.Server;
using DLToolkit.Forms.Controls;
using Xamarin.Forms;
using Xunit;

namespace Civic.Tests
{
    /// <summary>
    /// Each test starts its own session signed in as the contractor and drives the phone with text
    /// commands through Do. It then checks what the pages show and what the store records hold,
    /// reading the store through Read or under lock. The seeded store starts Wt1 as Contractor
    /// Notified and Wt2 as Contractor Assigned, and the tests rely on those starting states.
    /// </summary>
    public class ContractorTests
    {
        /// <summary>
        /// Me is the signed-in contractor, seen as createdby on a task it suggests. Wt1 and Wt2 are
        /// the "Replace kitchen tap washer" and "Fix bathroom light" tasks. Quote is a service
        /// request quote record, reached by pushing its page directly.
        /// </summary>
        static readonly Guid Me = Guid.Parse("10000000-0000-0000-0000-000000000002"), Wt1 = Guid.Parse("70000000-0000-0000-0000-000000000001"),
            Wt2 = Guid.Parse("70000000-0000-0000-0000-000000000002"),
            Quote = Guid.Parse("62000000-0000-0000-0000-000000000001");

        /// <summary>
        /// Each test disposes the session at its end through its using declaration.
        /// </summary>
        static Session Start() => Session.Start("contractor@civic.test", "contractor123");

        /// <summary>
        /// Reads the record as the store holds it at that moment, so a call made after a page
        /// action sees what the page wrote.
        /// </summary>
        static Rec Task(Session s, Guid id) => s.Read(st => st.Get(id));
        /// <summary>
        /// Includes file attachments (files: true). It is turned into an array so the enumeration
        /// finishes inside Read.
        /// </summary>
        static Rec[] NotesOn(Session s, Guid id) => s.Read(st => st.Notes(id, files: true).ToArray());

        /// <summary>
        /// Only works while the current page has the home list named worktasklist.
        /// </summary>
        static ContreactorPayload[] Rows(Session s) => ((System.Collections.Generic.IEnumerable<ContreactorPayload>)s.Phone.Find<ListView>("worktasklist").ItemsSource).ToArray();

        /// <summary>From the home list, opens the task with this title.</summary>
        static void Open(Session s, string title) => s.Do("row " + Array.FindIndex(Rows(s), r => r.worktitle == title));

        /// <summary>
        /// Reads the element's own IsVisible flag; a hidden parent does not change the result.
        /// </summary>
        static bool Shown(Session s, string name) => s.Phone.Find<VisualElement>(name).IsVisible;

        /// <summary>
        /// The push runs inside Phone.Do, like the other phone actions. The page gets only this
        /// detail, whose ServiceID is the seeded Quote record.
        /// </summary>
        static void OpenQuote(Session s) => s.Phone.Do(() => s.Phone.CurrentPage.Navigation.PushAsync(new Contractor_SerReqQuote(new ServiceRequestQuoteDetail
            { ServiceID = Quote, DescriptionWork = "Leaking kitchen tap", Property = "Harbour House", TimeFlexibility = 810120001 })));



        [Fact]
        public void Home_ListsOwnTasksByStatus_TapOpensTask()
        {
            // The seeded rows come in this order, so "row 1" opens "Fix bathroom light", whose
            // page title is its number WT-1002.
            using var s = Start();
            Assert.IsType<Contractor_Home>(s.Phone.CurrentPage);
            Assert.Equal(new[] { "Replace kitchen tap washer: Contractor Notified", "Fix bathroom light: Contractor Assigned" },
                Rows(s).Select(r => r.worktitle + ": " + r.ServiceStatusName));
            s.Do("row 1");
            Assert.Equal("WT-1002", Assert.IsType<Contractor_WorkTask>(s.Phone.CurrentPage).Title);
        }

        [Fact]
        public void Home_FailedListLoad_HidesTheLoader()
        {
            // The server is stopped while a task is open, so the home list's reload on "back" is
            // what fails. The test answers the error alert and expects the loader hidden.
            using var s = Start();
            s.Do("row 0");
            s.StopServer();
            s.Do("back", "alert OK");
            Assert.IsType<Contractor_Home>(s.Phone.CurrentPage);
            Assert.False(s.Loading());
        }

        [Fact]
        public void Accept_StartJob_JobCompleted_AreStoredAndShownOnReopen()
        {
            using var s = Start();
            Open(s, "Replace kitchen tap washer");
            // Each picker is opened by tapping its icon before the date or time command sets it.
            s.Do("tap ib_dp1", "date dp_EstimatedStart 2026-12-17", "tap ib_dt1", "time tp_EstimatedStart 08:30",
                 "tap ib_dp2", "date dp_EstimatedEnd 2026-12-18", "tap ib_tp2", "time tp_EstimatedEnd 12:15", "tap btn_Accept");
            var t = Task(s, Wt1);
            Assert.Equal(810120009, t.I("work_task_status"));
            Assert.Equal(810120000, t.I("processed_by"));
            // The picks are local times, but the store holds them in UTC. The expected values are
            // therefore converted with ToUniversalTime, so 08:30 local is compared with whatever
            // UTC that is on the test machine.
            Assert.Equal(new DateTime(2026, 12, 17, 8, 30, 0).ToUniversalTime(), t.D("rsa_whs_scheduledstartdateandtime"));
            Assert.Equal(new DateTime(2026, 12, 18, 12, 15, 0).ToUniversalTime(), t.D("rsa_whs_scheduledcompletiondateandtime"));

            s.Do("back");
            // The stored status 810120009 is listed as "Contractor Assigned".
            Assert.Equal("Contractor Assigned", Rows(s).Single(r => r.WorkID == Wt1.ToString()).ServiceStatusName);
            Open(s, "Replace kitchen tap washer");
            Assert.False(Shown(s, "stk_TaskAcceptance"));
            // The date entry shows "17 Dec, 2026" and the time entry "08:30 AM"; the assert joins
            // them with a space.
            Assert.Equal("17 Dec, 2026 08:30 AM", s.Phone.Find<Entry>("txt_EstimatedStart").Text + " " + s.Phone.Find<Entry>("txt_EstimatedStartTime").Text);
            Assert.Equal("Start Job", s.Phone.Find<Button>("btn_WorkStatus").Text);

            // Each tap moves one step. Start Job stores 810120011 with an actual start time, and
            // Job Completed stores 810120004 with an actual completion time. The task is reopened
            // in between to read the button text the page builds for the new status.
            s.Do("tap btn_WorkStatus", "back");
            Assert.Equal(810120011, Task(s, Wt1).I("work_task_status"));
            Assert.NotNull(Task(s, Wt1).D("rsa_whs_actualstartdateandtime"));
            Open(s, "Replace kitchen tap washer");
            Assert.Equal("Job Completed", s.Phone.Find<Button>("btn_WorkStatus").Text);

            s.Do("tap btn_WorkStatus", "back");
            Assert.Equal(810120004, Task(s, Wt1).I("work_task_status"));
            Assert.NotNull(Task(s, Wt1).D("rsa_whs_actualcompletiondateandtime"));
            Assert.Contains(Rows(s), r => r.WorkID == Wt1.ToString() && r.ServiceStatusName == "Completed - Pending Review");
            Open(s, "Replace kitchen tap washer");
            Assert.False(Shown(s, "btn_WorkStatus"));
            // Toasts collect across the whole session in the order shown, so all three steps are
            // checked at once.
            Assert.Equal(new[] { "Work Task Accepted", "Job Started", "Job Completed" }, s.Phone.Toasts);
        }

        [Fact]
        public void Decline_AfterConfirmation_IsStored()
        {
            using var s = Start();
            Open(s, "Replace kitchen tap washer");
            // Answering No leaves the stored status at its seeded 810120003.
            s.Do("tap btn_Decline", "alert No");
            Assert.Equal(810120003, Task(s, Wt1).I("work_task_status"));
            s.Do("tap btn_Decline");
            // Only the second confirmation is in Alerts, so an alert that has already been
            // answered is not kept there.
            Assert.Equal("Are you sure to decline this work task?", s.Phone.Alerts.Single().Message);
            s.Do("alert Yes");
            Assert.Equal(810120010, Task(s, Wt1).I("work_task_status"));
            Assert.False(Shown(s, "stk_TaskAcceptance"));
            Assert.Equal("Work Task Declined", s.Phone.Toasts.Single());
        }

        [Fact]
        public void CompletionNotes_AndAfterImageUpload_AreStoredAndListed()
        {
            using var s = Start();
            Open(s, "Fix bathroom light");
            // A successful save hides btn_Save. The failing case below expects it to stay visible.
            s.Do("type txt_completionNotes Fitting replaced", "tap btn_Save");
            Assert.Equal("Fitting replaced", Task(s, Wt2).S("rsa_whs_notesoncompletingtask"));
            Assert.False(Shown(s, "btn_Save"));

            // Uploads Session.Png as an after-task note. The note keeps the image as base64 and
            // appears as one entry in imglistAfter, and tapping it opens an ImageViewer popup.
            s.Upload("btn_PickImg");
            Assert.IsType<Contractor_WorkTask>(s.Phone.CurrentPage);
            var note = NotesOn(s, Wt2).Single();
            Assert.Equal("*AfterTaskImage*", note.S("notetext"));
            Assert.Equal(Convert.ToBase64String(Session.Png), note.S("documentbody"));
            Assert.Equal(1, s.ImageCount("imglistAfter"));
            s.Do("row imglistAfter 0");
            Assert.IsType<ImageViewer>(s.Phone.Popup);
        }

        [Fact]
        public void CompletionNotes_WhenTheCallFails_DoNotCrash_AndHideTheLoader()
        {
            using var s = Start();
            Open(s, "Fix bathroom light");
            s.StopServer();
            s.Do("type txt_completionNotes Fitting replaced", "tap btn_Save", "alert OK");
            Assert.Empty(s.Phone.Errors);
            Assert.False(s.Loading());
            Assert.True(Shown(s, "btn_Save"));
        }

        [Fact]
        public void SuggestedTask_FromATask_IsCreatedWithImage_AndListed()
        {
            using var s = Start();
            Open(s, "Replace kitchen tap washer");
            s.Do("tap img_Add.png");
            // The feature picker starts with "<Blank>", so index 2 in the pick below is "Kitchen
            // sink and tap". The seeded id of that feature (22…01) then lands in property_feature.
            Assert.Equal(new[] { "<Blank>", "Bathroom light", "Kitchen sink and tap", "Oven" }, s.Items("pkr_propfeature"));
            Assert.Equal(new[] { "Kitchen oven" }, s.Items("pkr_Asset"));
            s.Do("type txt_Title New mixer tap", "type txt_desc The tap body is cracked", "pick pkr_timingflex 1", "pick pkr_propfeature 2",
                 "pick pkr_Asset 0", "type txt_estCost 120", "tap btn_Submit");
            var t = s.Read(st => st.Of("rsa_whs_operationaltask").Single(r => r.S("rsa_whs_name") == "New mixer tap"));
            // A suggested task is stored with status 810120006 and, from timing pick 1,
            // flexibility 810120001. Its cost is kept as the text "120".
            Assert.Equal((810120006, 810120001, "120"), (t.I("work_task_status"), t.I("timing_flexibility"), t.S("estimated_cost")));
            // The new task points back to Wt1 as its parent and to the contractor as creator. It
            // also holds the picked feature and the picked asset (index 0, "Kitchen oven").
            Assert.Equal(new Guid?[] { Wt1, Me, Guid.Parse("22000000-0000-0000-0000-000000000001"), Guid.Parse("80000000-0000-0000-0000-000000000001") },
                new[] { "rsa_whs_parentoperationstask", "createdby", "property_feature", "related_asset" }.Select(t.G));

            s.Upload("btn_Img");
            // An image added on this form is stored as a before-task note on the new task, not on
            // Wt1.
            Assert.Equal("*BeforeTaskImage*", NotesOn(s, t.Id).Single().S("notetext"));
            Assert.Equal(1, s.ImageCount("imglist"));
            s.Do("tap btn_Done");
            // Done returns to the home list, where the new task shows as "Suggested by
            // Contractor".
            Assert.Contains(Rows(s), r => r.worktitle == "New mixer tap" && r.ServiceStatusName == "Suggested by Contractor");
        }

        [Fact]
        public void SuggestedTask_WhenTheCallFails_HidesTheLoader()
        {
            using var s = Start();
            Open(s, "Replace kitchen tap washer");
            s.Do("tap img_Add.png", "type txt_Title New mixer tap", "type txt_desc Cracked", "pick pkr_timingflex 1");
            // The server is stopped only after the form is filled, so it is the submit call itself
            // that fails.
            s.StopServer();
            s.Do("tap btn_Submit", "alert OK");
            Assert.False(s.Loading());
            Assert.True(Shown(s, "btn_Submit"));
        }

        [Fact]
        public void EquipProvided_PickersLoadInTurn_AssetCreated_ImageListed()
        {
            using var s = Start();
            Open(s, "Fix bathroom light");
            // The pickers load in turn: picking a category fills the subcategories, and picking a
            // subcategory fills the subtypes.
            s.Do("tap btn_AddEquip", "pick pkr_AssetCat 0", "pick pkr_AssetSub 0");
            Assert.Equal(new[] { "Cooking", "Cooling" }, s.Items("pkr_AssetSub"));
            Assert.Equal(new[] { "Electric oven", "Gas cooktop" }, s.Items("pkr_AssetSubType"));
            // Picking another category must empty the subtype picker as well as refill the
            // subcategories. Otherwise types of the old subcategory would still be offered.
            s.Do("pick pkr_AssetCat 1");   // another category: its subcategories only, no stale types
            Assert.Equal(new[] { "Hot water" }, s.Items("pkr_AssetSub"));
            Assert.Empty(s.Items("pkr_AssetSubType"));
            s.Do("pick pkr_AssetSub 0", "pick pkr_AssetSubType 0", "type txt_title Hot water unit", "type txt_desc Gas storage unit",
                 "type txt_model R1", "type txt_SerialNo S-9", "type txt_Cost 990", "tap img_DatePicker", "date dp_Expire 2028-01-31", "tap btn_Submit");
            var a = s.Read(st => st.Of("rsa_asset").Single(r => r.S("rsa_name") == "Hot water unit"));
            // Category 1's only subcategory is "Hot water" and its first type is "Hot water unit".
            // Those choices are stored as ids 40…02, 41…03 and 42…04, next to the building 20…01.
            Assert.Equal(new Guid?[] { Guid.Parse("40000000-0000-0000-0000-000000000002"), Guid.Parse("41000000-0000-0000-0000-000000000003"),
                Guid.Parse("42000000-0000-0000-0000-000000000004"), Guid.Parse("20000000-0000-0000-0000-000000000001") },
                new[] { "asset_category", "asset_subcategory", "asset_subcategory_type", "building" }.Select(a.G));
            // The expiry is stored as the plain date 2028-01-31, with no UTC conversion, unlike
            // the scheduled times in the accept test.
            Assert.Equal(("R1", "S-9", new DateTime(2028, 1, 31)), (a.S("rsandis_model"), a.S("rsandis_asset_serial_number"), a.D("warrantyexpires")));

            s.Upload("btn_PickImg");
            Assert.Single(NotesOn(s, a.Id));
            Assert.Equal(1, s.ImageCount("imglist"));
            s.Do("tap btn_done");
            Assert.IsType<Contractor_WorkTask>(s.Phone.CurrentPage);
        }

        [Fact]
        public void EquipProvided_FailedLoad_HidesTheLoader()
        {
            using var s = Start();
            Open(s, "Fix bathroom light");
            s.StopServer();
            // With the server down, opening the page raises two error alerts, and both are
            // answered before the checks.
            s.Do("tap btn_AddEquip", "alert OK", "alert OK");
            Assert.IsType<Contractor_EquipProvided>(s.Phone.CurrentPage);
            Assert.False(s.Loading());
        }

        [Fact]
        public void EquipSubmit_WithATypedNonDate_OrAFailedCall_DoesNotCrash()
        {
            using var s = Start();
            int before = s.Read(st => st.Records.Count);
            Open(s, "Fix bathroom light");
            // Text typed straight into lbl_DateExpire is what gets validated. "soon" is refused
            // with a toast, and the record count shows nothing was stored.
            s.Do("tap btn_AddEquip", "pick pkr_AssetCat 0", "type txt_title Hot water unit", "type txt_desc Gas storage unit",
                 "type lbl_DateExpire soon", "tap btn_Submit");
            Assert.Equal("Please enter a valid expiry date", s.Phone.Toasts.Single());
            Assert.Equal(before, s.Read(st => st.Records.Count));

            s.StopServer();
            // "31-01-2028" is typed day first. This time the submit gets past the date check and
            // fails only on the stopped server.
            s.Do("type lbl_DateExpire 31-01-2028", "tap btn_Submit", "alert OK");
            Assert.Empty(s.Phone.Errors);
            Assert.False(s.Loading());
            Assert.True(Shown(s, "btn_Submit"));
        }

        [Fact]
        public void Quote_SaveStoresValues_AndAttachesThePickedFile()
        {
            using var s = Start();
            OpenQuote(s);
            var pdf = Encoding.ASCII.GetBytes("%PDF-1.4 quote");
            // Hands the picker the file quote.pdf with these bytes; the page shows its name in
            // lbl_filename.
            s.WithFile("quote.pdf", pdf, "tap btn_doc");
            Assert.Equal("quote.pdf", s.Phone.Find<Label>("lbl_filename").Text);
            s.Do("type txt_Quantity 3", "type txt_Rate 50", "type txt_totalEx 150", "type txt_Totalinc 165", "date dp_Completion 2026-12-20",
                 "type txt_Comments Can start Monday", "tap btn_Submit");
            var q = Task(s, Quote);
            Assert.Equal(new[] { "Can start Monday", "3", "50", "150", "165" },
                new[] { "comments_from_contractor", "quantity_units_daily_hourly", "rate_daily_hourly", "ex_gst_cost", "inc_gst_cost" }.Select(q.S));
            Assert.Equal(new DateTime(2026, 12, 20), q.D("contractor_can_complete_by_date_and_time"));
            var note = NotesOn(s, Quote).Single();
            // The attached note keeps the file name and a PDF mime type, with the bytes as base64.
            Assert.Equal(("quote.pdf", "application/pdf", Convert.ToBase64String(pdf)), (note.S("filename"), note.S("mimetype"), note.S("documentbody")));
            // The values are saved first, then the file is uploaded, each with its own toast.
            Assert.Equal(new[] { "Service request quotes updated", "Quotes Uploaded" }, s.Phone.Toasts);
        }

        [Fact]
        public void Quote_ShowsTheUploadedImages()
        {
            using var s = Start();
            // Adds an image note to the quote straight into the store, under its lock, before the
            // page opens and loads it.
            lock (s.Store) s.Store.AddNote(Quote, "ixnonex_service_request_quote", "PropertyServiceReqImage", null, "tap.png", "image/png", Session.Png);
            OpenQuote(s);
            Assert.Equal(1, s.ImageCount("imglist"));
            // With an image listed, the page gives stack_image a positive height.
            Assert.True(s.Phone.Find<VisualElement>("stack_image").HeightRequest > 0);
        }

        [Fact]
        public void Quote_FailedCalls_DoNotCrash_AndHideTheLoader()
        {
            using var s = Start();
            s.StopServer();
            OpenQuote(s);
            // The first alert is the failed load when the page opens. The second is the failed
            // save.
            s.Do("alert OK", "type txt_Quantity 3", "tap btn_Submit", "alert OK");
            Assert.Empty(s.Phone.Errors);
            Assert.False(s.Loading());
        }

        [Fact]
        public void Status_DecidesTheButtonsShown()
        {
            using var s = Start();
            // Each pair is a status and the parts it should show. For example, 810120009 shows
            // "Start Job" plus the notes area, and 810120003 shows only Accept and Decline.
            foreach (var (status, shows) in new[] { (810120003, "Accept/Decline"), (810120009, "Start Job+notes"), (810120011, "Job Completed+notes"),
                                                    (810120004, "+notes"), (810120010, "+notes") })
            {
                // The payload carries only WorkID and a status. Wt1 is stored as 810120003, yet
                // other statuses here show other buttons, so the page takes its status from the
                // payload.
                s.Phone.Do(() => s.Phone.CurrentPage.Navigation.PushAsync(new Contractor_WorkTask(new ContreactorPayload { WorkID = Wt1.ToString(), WorkTaskStatus = status })));
                Assert.Equal(shows, (Shown(s, "stk_TaskAcceptance") ? "Accept/Decline" : "") + (Shown(s, "btn_WorkStatus") ? s.Phone.Find<Button>("btn_WorkStatus").Text : "")
                    + (Shown(s, "stk_NotesAndEquip") ? "+notes" : ""));
                // Goes back before the next push, so each status is checked on a fresh page.
                s.Do("back");
            }
        }

        [Fact]
        public void Submit_WithARequiredFieldEmpty_SendsNothing()
        {
            using var s = Start();
            int before = s.Read(st => st.Records.Count);
            Open(s, "Fix bathroom light");
            // The suggested task is sent with no description and the equipment with no category.
            // "back" returns from the first form to the task before the second opens.
            s.Do("tap img_Add.png", "type txt_Title X", "pick pkr_timingflex 0", "tap btn_Submit", "back",
                 "tap btn_AddEquip", "type txt_title Y", "type txt_desc Z", "tap btn_Submit");
            Assert.Equal(before, s.Read(st => st.Records.Count));
            // Each form refuses with its own wording ("data" and "fields"), and the record count
            // shows nothing was stored.
            Assert.Equal(new[] { "Please fill all mandatory data", "Please fill all mandatory fields" }, s.Phone.Toasts);
        }
    }
}
