// Part of the stand-in for the Civic web API: the contractor's work list and the asset categories the contractor pages read.
using static Civic.Server.Store;

namespace Civic.Server;

/// <summary>
/// A work task is a rsa_whs_operationaltask record: rsa_whs_name, rsa_whs_description, building, property_feature,
/// related_asset, requesting_contact, contractor (the assigned contractor's contact), rsa_whs_taskcategory,
/// rsa_whs_tasksubcategory, urgency, timing_flexibility, work_task_status, requested_start_date,
/// requested_completion_by_date_and_time, rsa_whs_scheduled*/rsa_whs_actual* dates, personal_notes, ...
/// </summary>
public static class Contractor
{
    public static void Map(WebApplication app, Store s)
    {
        app.Get(s, "GetContractorWorkList", q =>
        {
            var user = ToGuid(q["userId"]);
            return Env(s.Of("rsa_whs_operationaltask").Where(t => user != null && (t.G("contractor") == user || t.G("createdby") == user))
                .OrderBy(t => t.I("work_task_status")).ThenBy(t => t.D("requested_start_date")).Select(t => Row(s, t)).ToList());
        });
        app.Get(s, "GetAssetbyEqupID", q => Categories(s));
        app.Get(s, "GetAssetEquipSubCat", q => Env(new[] { new { AssetEquip = Pairs(s.Children("asset_subcategory", "asset_category", ToGuid(q["categoryId"]))) } }));
        app.Get(s, "GetAssetCatByEqupSubCat", q => Env(new[] { new { AssetEquip = Pairs(s.Children("asset_subcategory_type", "asset_subcategory", ToGuid(q["subCategoryId"]))) } }));
        app.Get(s, "GetAutopopulatedDataID", q =>
        {
            var p = s.Get(ToGuid(q["propertyId"]));
            return Env(p == null ? new object[0] : new[] { new { MaintenanceResponsibility = s.Name(p.G("maintenanceresponsibility")), Sitemanager = s.Name(p.G("sitemanager")), PrimaryOnSiteContact = s.Name(p.G("sitemanager")) } });
        });
    }

    /// <summary>Top-level asset categories (asset_category1) as AssetRootObject.</summary>
    public static object Categories(Store s) => Env(new[] { new { AssetEquip = Pairs(s.Of("asset_category1")) } });

    /// <summary>ContreactorPayload of a work task; the site manager is the property's.</summary>
    static object Row(Store s, Rec t)
    {
        var prop = s.Get(t.G("building"));
        var manager = s.Get(prop?.G("sitemanager"));
        return new
        {
            ParentID = t.G("rsa_whs_parentoperationstask"), WorkID = Id(t.Id), WorkTaskID = t.Number("WT-"),
            worktitle = t.S("rsa_whs_name"), Description = t.S("rsa_whs_description"),
            Property = prop == null ? null : NameOf(prop), PropertyID = Id(prop?.Id), RoomFacility = s.Name(t.G("roomspace")),
            Assest = s.Name(t.G("related_asset")), PropertyFeature = s.Name(t.G("property_feature")),
            RequestedStartDate = Fmt(t.D("requested_start_date")), RequestedCompletionDate = Fmt(t.D("requested_completion_by_date_and_time")),
            // The times of the page's estimated scheduled start/end row: the scheduled ones once accepted, else the requested ones.
            ReqStartTime = Fmt(t.D("rsa_whs_scheduledstartdateandtime") ?? t.D("requested_start_date")),
            ReqEndTime = Fmt(t.D("rsa_whs_scheduledcompletiondateandtime") ?? t.D("requested_completion_by_date_and_time")),
            StartDate = Fmt(t.D("rsa_whs_scheduledstartdateandtime")), EndDate = Fmt(t.D("rsa_whs_scheduledcompletiondateandtime")),
            TimeFlexibility = t.I("timing_flexibility"), WorkTaskStatus = t.I("work_task_status"),
            MobileNumber = manager?.S("mobilephone"), SiteManagerName = manager == null ? null : NameOf(manager), SiteAccess = prop?.S("siteaccess"),
        };
    }
}
