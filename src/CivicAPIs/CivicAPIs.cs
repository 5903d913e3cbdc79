/*
 * Defines the JSON shapes of service responses and a Newtonsoft converter that moves their UTC
 * timestamps into the device's local time. Most responses share one envelope: a payload list plus
 * EntityId, Message and StatusCode. ImageListbyUserID instead carries before and after image lists
 * at top level, and ResetPwdObj has a single bool payload. Date properties marked with
 * UTCDateTimeConverter go through ReadJson when deserialized. It turns DateTime.MinValue into
 * default and converts every other date from UTC to the local zone.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;


namespace Civic.CivicAPIs
{
    //Get Tenant model class
    public class GetTenantInfo
    {
        public List<TenantList> Tenantlist { get; set; }
    }
    public class GetTenantobj
    {
        /// <summary>
        /// The payload is a list of GetTenantInfo, and each of those holds its own Tenantlist, so
        /// readers go two lists deep.
        /// </summary>
        public List<GetTenantInfo> payload { get; set; }
        public string EntityId { get; set; }
        public string Message { get; set; }
        public int StatusCode { get; set; }
    }

    public class NotesText
    {
        public Guid NoteID { get; set; }
        public string FileName { get; set; }
    }
    public class GetNotestextobj
    {
        public List<NotesText> payload { get; set; }
        public string EntityId { get; set; }
        public string Message { get; set; }
        public int StatusCode { get; set; }
    }

    public class TaskInspection
    {
        public string WorkTaskId { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Read through UTCDateTimeConverter, so a creation time sent in UTC arrives in
        /// device-local time, and an unset date stays DateTime.MinValue.
        /// </summary>
        [JsonConverter(typeof(UTCDateTimeConverter))]
        public DateTime CreadtedOn { get; set; }
        public string operationtask { get; set; }
        public int TaskStatus { get; set; }
        /// <summary>
        /// Derived label for TaskStatus. Each known code maps to one fixed text, so 810120004 gives
        /// "Completed - Pending Review", and any other value, including the unset 0, gives "N/A".
        /// The checks are exact equality tests, so their order does not change the result. Having
        /// only a getter, it is skipped when JSON is read into this class.
        /// </summary>
        public string TaskStatusName
        {
            get
            {
                if (TaskStatus == 810120000)
                    return "Pending";
                else if (TaskStatus == 810120001)
                    return "Quotes Requested";
                else if (TaskStatus == 810120002)
                    return "Third Party Notified";
                else if (TaskStatus == 810120003)
                    return "Contractor Assigned";
                else if (TaskStatus == 810120004)
                    return "Completed - Pending Review";
                else if (TaskStatus == 810120005)
                    return "Under Review by Property Team";
                else if (TaskStatus == 810120007)
                    return "Completed - Work Acceptable";
                else if (TaskStatus == 810120008)
                    return "Completed - Work Unsatisfactory";
                else if (TaskStatus == 810120006)
                    return "Suggested by Contractor";
                else
                    return "N/A";
            }
        }
        public string TaskId { get; set; }
        public string TaskCategory { get; set; }
        public string TaskSubCategory { get; set; }
        public string ReqContact { get; set; }
        public string RelatedAsset { get; set; }
        public string PropFeature { get; set; }
        public string Property { get; set; }
        public int Urgency { get; set; }
        public string Description { get; set; }
        public string PersonalNotes { get; set; }
        /// <summary>
        /// Converted the same way as CreadtedOn, so the schedule start shows in local time.
        /// </summary>
        [JsonConverter(typeof(UTCDateTimeConverter))]
        public DateTime ScheduleStartDate { get; set; }
    }
    public class WorktaskInspectionObj
    {
        public List<TaskInspection> payload { get; set; }
        public string EntityId { get; set; }
        public string Message { get; set; }
        public int StatusCode { get; set; }
    }

    //Inspection model class
    public class InspectionInfo
    {
        public int IndexofList { get; set; }
        public string InspectionID { get; set; }
        public string InspectionTitle { get; set; }
        public int Area { get; set; }
        public string AreaName { get; set; }
        public int Clean { get; set; }
        public int Undamaged { get; set; }
        public int Working { get; set; }
        public int Maintance { get; set; }
        public string Comment { get; set; }
        /// <summary>
        /// Target date also passes through the UTC-to-local converter.
        /// </summary>
        [JsonConverter(typeof(UTCDateTimeConverter))]
        public DateTime TargetDate { get; set; }
        public int OrderItem { get; set; }
    }
    public class InspectionObj
    {
        public List<InspectionInfo> payload { get; set; }
        public string EntityId { get; set; }
        public string Message { get; set; }
        public int StatusCode { get; set; }
    }

    // Task Subcategory class
    public class TaskSubCatInfo
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
    public class TaskCatPayload
    {
        /// <summary>
        /// Each payload element carries its own list of key/value pairs, and the envelope's payload
        /// is a list of such elements.
        /// </summary>
        public List<TaskSubCatInfo> Task { get; set; }
    }
    public class TaskSubCatObj
    {
        public List<TaskCatPayload> payload { get; set; }
        public string EntityId { get; set; }
        public string Message { get; set; }
        public int StatusCode { get; set; }
    }

    // Supplier Info
    public class SupplierList
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
    public class SupplierPayload
    {
        /// <summary>
        /// Same two-level layout as TaskCatPayload: the envelope's payload list holds elements, and
        /// each element holds its own key/value list.
        /// </summary>
        public List<SupplierList> SuppList { get; set; }
    }
    public class SupplierInfo
    {
        public List<SupplierPayload> payload { get; set; }
        public string EntityId { get; set; }
        public string Message { get; set; }
        public int StatusCode { get; set; }
    }

    // Auto populate data
    public class AutopopulatePayload
    {
        public string MaintenanceId { get; set; }
        public string Maintenance { get; set; }
        public string SiteManagerID { get; set; }
        public string SiteManager { get; set; }
    }
    public class AutoPopulateMainResSitemgrInfo
    {
        /// <summary>
        /// Each entry pairs a maintenance id and name with a site manager id and name.
        /// </summary>
        public List<AutopopulatePayload> payload { get; set; }
        public string EntityId { get; set; }
        public string Message { get; set; }
        public int StatusCode { get; set; }
    }

    //ContactbyUserID
    public class ContactIDList
    {
        public string ContactID { get; set; }
    }
    public class ContactbyUserIDInfo
    {
        public List<ContactIDList> payload { get; set; }
        public string EntityId { get; set; }
        public string Message { get; set; }
        public int StatusCode { get; set; }
    }

    //List of Image by User
    public class AfterImage
    {
        /// <summary>
        /// Held as a string here, while NotesText holds NoteID as a Guid.
        /// </summary>
        public String NoteID { get; set; }
        public string FileName { get; set; }
    }
    public class BeforeImage
    {
        public String NoteID { get; set; }
        public string FileName { get; set; }
    }
    /// <summary>
    /// Unlike the other responses it has no payload or EntityId. The before and after lists sit at
    /// top level beside Message and StatusCode.
    /// </summary>
    public class ImageListbyUserID
    {
        public List<BeforeImage> BeforeImage { get; set; }
        public List<AfterImage> AfterImage { get; set; }
        public string Message { get; set; }
        public int StatusCode { get; set; }
    }

    // Reset password
    public class ResetPwdObj
    {
        /// <summary>
        /// The payload is a single bool rather than a list.
        /// </summary>
        public bool payload { get; set; }
        public string EntityId { get; set; }
        public string Message { get; set; }
        public int StatusCode { get; set; }
    }

    // Classes for time conversion
    public class UTCDateTimeConverter : JsonConverter
    {
        /// <summary>
        /// Matches only DateTime, so nullable DateTime values are not claimed when the converter is
        /// registered in a serializer's converter list.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(DateTime));
        }

        /// <summary>
        /// A timestamp for 10:00 with no offset parses with Unspecified kind, and
        /// ConvertTimeFromUtc treats that as UTC. On a device at UTC+2, for example, the result is
        /// 12:00.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            DateTime parsed;
            // A string that fails to parse leaves parsed at DateTime.MinValue, so it takes the
            // default(DateTime) branch below and DateTime.Parse is never reached with it.
            DateTime.TryParse(reader.Value.ToString(), out parsed);
            // Only DateTime.MinValue ("0001-01-01T00:00:00" or unparsable) is "no date"; a date at
            // midnight, such as one picked with a date picker, stays that date.
            if (parsed == DateTime.MinValue)
                return default(DateTime);
            // The same string is parsed again, giving the value already held in parsed.
            var utc = DateTime.Parse(reader.Value.ToString());
            return TimeZoneInfo.ConvertTimeFromUtc(utc, localZone);
        }

        /// <summary>
        /// Writing applies the same UTC-to-local shift as reading. At UTC+2 a value of 10:00 is
        /// written as 12:00.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(TimeZoneInfo.ConvertTimeFromUtc((DateTime)value, localZone));
        }

        /// <summary>
        /// The device's own zone, taken once per converter instance when it is created.
        /// </summary>
        TimeZoneInfo localZone = TimeZoneInfo.Local;
    }

}

namespace Civic
{
    /// <summary>
    /// The name JsonData.cs gives the converter above.
    /// </summary>
    public class UTCDateTimeConverter : CivicAPIs.UTCDateTimeConverter { }
}
