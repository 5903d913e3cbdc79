// Part of the stand-in for the Civic web API: service requests, their comments, the tenant's property and room spaces.
using static Civic.Server.Store;

namespace Civic.Server;

/// <summary>
/// A service request is a building_service_request record: name, requestdetails, building, property_feature,
/// roomspace, requesting_contact, date_requested, timing_flexibility, request_urgency, request_status
/// (none = 810120000 Pending), date_completed, rating. Its comments are update_building_service_request
/// records pointing at it by building_service_request. A tenant contact lives at its "building".
/// </summary>
public static class Tenant
{
    public static void Map(WebApplication app, Store s)
    {
        app.Get(s, "ServiceRequestList", q => Env(Requests(s, s.Of("building_service_request").Where(r => r.G("requesting_contact") is Guid c && c == ToGuid(q["userId"])))));
        app.Get(s, "GetPropSerReq", q => Env(Requests(s, Staff.MyRecords(s, "building_service_request", q["userId"]))));
        app.Get(s, "GetPropSerReqList", q => Env(s.Children("update_building_service_request", "building_service_request", ToGuid(q["serviceRequestId"]))
            .OrderByDescending(c => c.D("datetimeofupdate") ?? c.D("createdon"))
            .Select(c => new { UpdateTitle = c.S("name"), Description = c.S("description"), UpdateDateTime = Fmt(c.D("datetimeofupdate") ?? c.D("createdon")), UpdateRequestID = Id(c.Id) })));
        app.Get(s, "GetPropertyAndRoomSpace", q =>
        {
            var prop = s.Get(s.Get(ToGuid(q["userId"]))?.G("building"));
            if (prop == null) return new { roomspace = new object[0] };
            return new { ID = Id(prop.Id), PropertyName = NameOf(prop), roomspace = RoomSpaces(s, prop.Id).Select(r => new { Value = NameOf(r) }) };
        });
        app.Get(s, "GetRoomSpacebyPropID", q => Env(new[] { new { AssetEquip = Pairs(RoomSpaces(s, ToGuid(q["propertyId"]))) } }));
        app.Get(s, "GenericGet", q => new { optionsetlist = OptionSet(Norm(q["attribute"].ToString())).Select(v => new { Value = v }) });
    }

    static IEnumerable<Rec> RoomSpaces(Store s, Guid? propertyId) => s.Children("roomspace", "building", propertyId).OrderBy(NameOf);

    /// <summary>ReqList rows, newest first.</summary>
    static List<object> Requests(Store s, IEnumerable<Rec> rs) => rs.OrderByDescending(r => r.D("date_requested") ?? r.D("createdon")).Select(r =>
    {
        int status = r["request_status"] == null ? 810120000 : r.I("request_status");
        return (object)new
        {
            propertyservicerequesttitle = r.S("name"), ID = Id(r.Id), PropertyID = Id(r.G("building")),
            ServiceStatus = status,
            urgency = r.I("request_urgency"), TimeFlexibility = r.I("timing_flexibility"),
            property = s.Name(r.G("building")), roomspace = s.Name(r.G("roomspace")), roomspaceid = Id(r.G("roomspace")),
            description = r.S("requestdetails"), RequestDetail = r.S("requestdetails"),
            DateRequested = Fmt(r.D("date_requested") ?? r.D("createdon")), DateCompleted = Fmt(r.D("date_completed")),
            rating = r.N("rating"), PropertyFeature = s.Name(r.G("property_feature")), RequestID = r.Number("SR-"),
        };
    }).ToList();

    /// <summary>GenericGet's option texts. request_urgency holds flexibility codes: Tenant_NewService fills its flexibility picker from it.</summary>
    static IEnumerable<string> OptionSet(string attribute) => attribute == "request_urgency" ? Options.Flexibility.Values : Enumerable.Empty<string>();
}
