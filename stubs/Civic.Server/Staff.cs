// Part of the stand-in for the Civic web API: staff lists (properties, features, assets, work tasks, categories, tenants, suppliers, manufacturers, inspections).
using static Civic.Server.Store;

namespace Civic.Server;

/// <summary>
/// A staff user's properties are the building records whose sitemanager is that user; the staff lists hold
/// the records of those properties and the records the user created.
/// </summary>
public static class Staff
{
    static HashSet<Guid> Properties(Store s, Guid? user) => s.Of("building").Where(b => user != null && b.G("sitemanager") == user).Select(b => b.Id).ToHashSet();

    /// <summary>The records of entity on the user's properties, and those the user created.</summary>
    public static IEnumerable<Rec> MyRecords(Store s, string entity, string? userId)
    {
        var user = ToGuid(userId);
        var props = Properties(s, user);
        return s.Of(entity).Where(r => (r.G("building") is Guid b && props.Contains(b)) || (user != null && r.G("createdby") == user));
    }

    static IEnumerable<Rec> Tenants(Store s) => s.Of("contact").Where(c => c.S("usertype") == "Tenant");
    static IEnumerable<Rec> Accounts(Store s, params string[] types) => s.Of("account").Where(a => types.Contains(a.S("accounttype")));
    static bool IsInspection(Store s, Rec t) => string.Equals(s.Name(t.G("rsa_whs_taskcategory")), "Inspection", StringComparison.OrdinalIgnoreCase);
    static DateTime? Start(Rec t) => t.D("rsa_whs_scheduledstartdateandtime") ?? t.D("requested_start_date") ?? t.D("createdon");

    public static void Map(WebApplication app, Store s)
    {
        app.Get(s, "GetPropertyListbyStaff", q => Env(Properties(s, ToGuid(q["userId"])).Select(id => s.Get(id)!).OrderBy(NameOf).Select(p => Property(s, p)).ToList()));
        app.Get(s, "GetPropfeaturebyPropID", q => Env(s.Children("profile_property_characteristic", "building", ToGuid(q["propertyId"])).OrderBy(NameOf)
            .Select(f => new { propfeature = f.S("feature"), Availability = f.S("availability"), PropCharacteristic = NameOf(f), CreatedOn = Fmt(f.D("createdon")), PropfeatureID = Id(f.Id) }).ToList()));
        app.Get(s, "GetSiteMgrandMaintenance", q =>
        {
            var p = s.Get(ToGuid(q["propertyId"]));
            return Env(new[] { new { MaintenanceId = Id(p?.G("maintenanceresponsibility")), Maintenance = s.Name(p?.G("maintenanceresponsibility")), SiteManagerID = Id(p?.G("sitemanager")), SiteManager = s.Name(p?.G("sitemanager")) } });
        });
        app.Get(s, "GetConatcIDbyUserID", q => Env(new[] { new { ContactID = Id(s.Get(ToGuid(q["userId"]))?.G("contactid") ?? ToGuid(q["userId"])) } }));

        app.Get(s, "GetAssetCatStaff", q => Contractor.Categories(s));
        app.Get(s, "GetAssetList", q => Env(MyRecords(s, "rsa_asset", q["userId"]).Select(Asset).ToList()));
        app.Get(s, "GetAssetDetailListbyPropertyID", q => Env(s.Children("rsa_asset", "building", ToGuid(q["propertyId"])).Select(Asset).ToList()));
        app.Get(s, "GetAssetListbyPropID", q => Env(s.Children("rsa_asset", "building", ToGuid(q["propertyId"])).OrderBy(NameOf).Select(a => new
        {
            AssetID = Id(a.Id), Title = NameOf(a), createdon = Fmt(a.D("createdon")), AssetTopLevelID = Id(a.G("asset_category")), AssetTopLevel = s.Name(a.G("asset_category")),
        }).ToList()));

        app.Get(s, "GetWorkTaskStaff", q => Env(MyRecords(s, "rsa_whs_operationaltask", q["userId"]).OrderByDescending(Start).Select(t => WorkTask(s, t)).ToList()));
        app.Get(s, "GetWorkTaskbyPropID", q => Env(s.Children("rsa_whs_operationaltask", "building", ToGuid(q["propertyId"])).OrderByDescending(t => t.D("createdon")).Select(t => new
        {
            CreatedOn = Fmt(t.D("createdon")), WorkStatus = t.I("work_task_status"), TaskCategoryID = Id(t.G("rsa_whs_taskcategory")), TaskCategory = s.Name(t.G("rsa_whs_taskcategory")),
            Title = t.S("rsa_whs_name"), Description = t.S("rsa_whs_description"), Priority = t.I("urgency"), PropertyID = Id(t.G("building")), Property = s.Name(t.G("building")),
            PropertyFeatureID = Id(t.G("property_feature")), PropertyFeature = s.Name(t.G("property_feature")), RequestingContact = s.Name(t.G("requesting_contact")), RelatedAsset = s.Name(t.G("related_asset")),
        }).ToList()));
        app.Get(s, "GetInspectionWorkTask", q => Env(MyRecords(s, "rsa_whs_operationaltask", q["userId"]).Where(t => IsInspection(s, t)).OrderBy(Start).Select(t => new
        {
            WorkTaskId = Id(t.Id), Title = t.S("rsa_whs_name"), CreadtedOn = Fmt(t.D("createdon")), operationtask = t.Number("WT-"), TaskStatus = t.I("work_task_status"), TaskId = t.Number("WT-"),
            TaskCategory = s.Name(t.G("rsa_whs_taskcategory")), TaskSubCategory = s.Name(t.G("rsa_whs_tasksubcategory")), ReqContact = s.Name(t.G("requesting_contact")),
            RelatedAsset = s.Name(t.G("related_asset")), PropFeature = s.Name(t.G("property_feature")), Property = s.Name(t.G("building")), Urgency = t.I("urgency"),
            Description = t.S("rsa_whs_description"), PersonalNotes = t.S("personal_notes"), ScheduleStartDate = Fmt(Start(t)),
        }).ToList()));
        app.Get(s, "GetInspectionList", q => Env(s.Children("inspection_item", "work_task", ToGuid(q["workTaskId"])).OrderBy(i => i.I("order_item")).Select(i => new
        {
            InspectionID = Id(i.Id), InspectionTitle = NameOf(i), Area = i.I("area_for_property_condition_report"), AreaName = Options.Text(Options.Area, i.I("area_for_property_condition_report")),
            Clean = i.I("clean"), Undamaged = i.I("undamaged"), Working = i.I("working"), Maintance = i.I("maintenance"), Comment = i.S("inspection_comment"),
            TargetDate = Fmt(i.D("target_date")), OrderItem = i.I("order_item"),
        }).ToList()));

        app.Get(s, "GetTaskCategory", q => Env(new[] { new { Task = Pairs(s.Of("rsa_whs_taskcategory")) } }));
        app.Get(s, "GetTaskSubCategory", q => Env(new[] { new { Task = Pairs(s.Children("rsa_whs_tasksubcategory", "rsa_whs_taskcategory", ToGuid(q["categoryId"]))) } }));
        app.Get(s, "GetTenantList", q => Env(new[] { new { Tenantlist = Pairs(Tenants(s)) } }));
        app.Get(s, "GetTenantbyOwnerID", q =>
        {
            var props = Properties(s, ToGuid(q["userId"]));
            return Env(new[] { new { Tenantlist = Pairs(Tenants(s).Where(c => c.G("building") is Guid b && props.Contains(b))) } });
        });
        app.Get(s, "GetSupplierList", q => Env(new[] { new { SuppList = Pairs(Accounts(s, "Supplier")) } }));
        app.Get(s, "GetManufactureList", q => Env(Accounts(s, "Manufacturer", "Maintenance").OrderBy(NameOf)
            .Select(a => new { Name = NameOf(a), PrimaryContactID = a.G("primarycontactid"), TelephoneNo1 = a.S("telephone1"), AccountID = a.Id }).ToList()));
    }

    /// <summary>PropertyListPayload of a building record.</summary>
    static object Property(Store s, Rec p)
    {
        var manager = s.Name(p.G("sitemanager"));
        return new
        {
            propID = Id(p.Id), PropName = NameOf(p), MobileNumber = s.Get(p.G("sitemanager"))?.S("mobilephone"), SiteManagerName = manager, BuildingMgr = manager,
            createdOn = Fmt(p.D("createdon")), StreetCity = string.Join(", ", new[] { p.S("street"), p.S("city") }.Where(x => x != null)),
            BuildingType = p.S("buildingtype"), BuildingStatus = p.S("buildingstatus"), Street = p.S("street"), StatusOfProperty = p.I("statusofproperty"),
            OwnerContact = s.Name(p.G("ownercontact")), ProperyTopLevel = p.S("toplevel"), ProperySecondLevel = p.S("secondlevel"), ProperyThirdLevel = p.S("thirdlevel"),
            PostalStreet = p.S("postalstreet"), MainatanceContact = s.Name(p.G("maintenanceresponsibility")), AccommodationType = p.I("accommodationtype"),
        };
    }

    /// <summary>AssetListInfo of a rsa_asset record.</summary>
    static object Asset(Rec a) => new
    {
        AssetRegNo = a.Number("AS-"), AssetID = a.Id, AssetName = NameOf(a), createdOn = Fmt(a.D("createdon")), IsWorking = a.I("working"), IsDamaged = a.I("undamaged"), Clean = a.I("clean"),
        WarrantyExpires = Fmt(a.D("warrantyexpires")), PropertyFeature = a.G("property_feature"), Property = a.G("building"), Assetmodel = a.S("rsandis_model"),
        Manufacturer = a.G("rsandis_manufacturer"), MainResponsibility = a.G("maintenance_responsibility"), Description = a.S("assetequipmentdescription"),
        CostCenter = a.S("rsandis_cost_centre"), AssetSerialNumber = a.S("rsandis_asset_serial_number"), AssetCategory = a.G("asset_category"),
        AssetSubCategory = a.G("asset_subcategory"), AssetSubCategoryType = a.G("asset_subcategory_type"), SupplierID = a.G("assetequipsupplier"),
    };

    /// <summary>StaffUserTask of a work task: category, subcategory and requesting contact as ids, the rest as names.</summary>
    static object WorkTask(Store s, Rec t) => new
    {
        WorkTaskID = t.Number("WT-"), WorkID = Id(t.Id), worktitle = t.S("rsa_whs_name"), Description = t.S("rsa_whs_description"),
        Property = s.Name(t.G("building")), PropertyID = Id(t.G("building")), RoomFacility = s.Name(t.G("roomspace")), Assest = s.Name(t.G("related_asset")),
        StartDate = Fmt(Start(t)), EndDate = Fmt(t.D("rsa_whs_scheduledcompletiondateandtime") ?? t.D("requested_completion_by_date_and_time")),
        TimeFlexibility = t.I("timing_flexibility"), WorkTaskStatus = t.I("work_task_status"), PropertyFeature = s.Name(t.G("property_feature")),
        TaskCategory = Id(t.G("rsa_whs_taskcategory")), SubTaskCategory = Id(t.G("rsa_whs_tasksubcategory")), Priority = t.I("urgency"),
        RequestingContact = Id(t.G("requesting_contact")), QualityWork = t.I("quality_of_work"), Reason = t.S("reason"),
        ActualCompletionDate = Fmt(t.D("rsa_whs_actualcompletiondateandtime")), CreatedOn = Fmt(t.D("createdon")), PersonalNotes = t.S("personal_notes"),
    };
}
