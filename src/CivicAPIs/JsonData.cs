/*
 * Defines the data shapes the app exchanges as JSON with its web API, plus fixed lookup tables for
 * pickers. Most records come in pairs: an item class with the fields of one record, and a wrapper
 * that holds a payload list of those items beside EntityId, Message and StatusCode. Date fields
 * are routed through Civic.UTCDateTimeConverter by Newtonsoft attributes. Read-only properties
 * turn integer option codes into display text and Xamarin.Forms colours. They compute their value
 * from the stored code on every read, so nothing has to be kept in sync when a code changes.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Civic.CivicAPIs
{
    //-----------  Get Property Name from ID ------------
    public class GetPropertyName
    {
        /// <summary>
        /// Pairs a property's Guid with its name; if the JSON omits ID, it stays Guid.Empty, the
        /// default for a Guid.
        /// </summary>
        public Guid ID { get; set; }
        public string PropertyName { get; set; }
    }
    //-----------pickerlist-------------
    public class PkrUrgencyandReqList
    {
        /// <summary>
        /// Every list in this class is rebuilt on each read, so callers may sort or edit what they
        /// get without affecting later reads. Each Key list lines up index for index with its Value
        /// list: Urkey[i] is the code for UrValue[i], and both hold four entries, so index 2 pairs
        /// 810120002 with the medium-risk label.
        /// </summary>
        public List<int> Urkey
        {
            get
            {
                return new List<int>(){
                            810120000, //Emergency,
                            810120001, //Urgent,
                            810120002, //general
                            810120003 //routine
                };
            }
        }
        /// <summary>
        /// Display labels for the urgency picker. Their order must match Urkey, so inserting a
        /// label here without a code there shifts every later pairing by one.
        /// </summary>
        public List<string> UrValue
        {
            get
            {
                return new List<string>(){
                            "Emergency-Critical(Extreme Risk)",
                            "Urgent Repair-Non-critical(High Risk)",
                            "General Maintenance(Medium Risk)",
                            "Routine Maintenance(Low Risk)"
                };
            }
        }
        /// <summary>
        /// Request-type keys are GUID strings rather than integer codes. There are six, matching
        /// the six labels in ReqValue by position, so the first label goes with the first GUID.
        /// </summary>
        public List<string> ReqKey
        {
            get
            {
                return new List<string>(){
                            "C1EF4A83-BEC0-E811-A963-000D3AD24A0D",
                            "E04FDF96-BEC0-E811-A963-000D3AD24A0D",
                            "C4F296A3-BEC0-E811-A963-000D3AD24A0D",
                            "A63290A9-BEC0-E811-A963-000D3AD24A0D",
                            "A46188AF-BEC0-E811-A963-000D3AD24A0D",
                            "E78FB3B6-BEC0-E811-A963-000D3AD24A0D"
                };
            }
        }
        /// <summary>
        /// Any lookup from a chosen label to its key uses the same index into ReqKey, so both lists
        /// must keep the same order and length.
        /// </summary>
        public List<string> ReqValue
        {
            get
            {
                return new List<string>(){
                            "Electrical",
                            "Plumbing",
                            "Hazard or Risk",
                            "Building Damage",
                            "Maintenance Request",
                            "Billing or Finances"
                };
            }
        }
        /// <summary>
        /// Time-flexibility codes reuse the same numbers as the urgency codes, 810120000 to
        /// 810120003, so a value alone does not tell which list it came from; only the field that
        /// stores it does.
        /// </summary>
        public List<int> flxKey
        {
            get
            {
                return new List<int>(){
                    810120000, //Emergency
                    810120001, //ASAP, next few days
                    810120002, //Next few weeks
                    810120003  //Flexible
                };
            }
        }
        /// <summary>
        /// The same four labels appear in the flexValue properties of ReqList, ContreactorPayload,
        /// ServiceRequestQuoteDetail and StaffUserTask. Those properties switch on the codes
        /// directly and do not read this list, so a label changed here has to be changed there too.
        /// </summary>
        public List<string> flxValue
        {
            get
            {
                return new List<string>(){
                    "Emergency",
                    "ASAP, next few days",
                    "Next few weeks",
                    "Flexible"
                };
            }
        }
        /// <summary>
        /// Frequency codes start at 100000000 rather than the 810120000 base used elsewhere and
        /// rise by one over nine entries. FreqKey[0] is the non-repeating code and FreqKey[8] the
        /// three-year one.
        /// </summary>
        public List<int> FreqKey
        {
            get
            {
                return new List<int>(){
                    100000000,   //Not repeating
                    100000001,   //Daily
                    100000002,  //Weekly
                    100000003, //Monthly
                    100000004, //Quarterly
                    100000005, //Six months
                    100000006,  //Annual
                    100000007,  //2 years
                    100000008   //3 years

                };

            }
        }
        /// <summary>
        /// Nine labels, one per FreqKey entry; the trailing comma after the last item adds no
        /// element.
        /// </summary>
        public List<string> FreqValue
        {
            get
            {
                return new List<string>(){
                    "Non repeating",
                    "Daily",
                    "Weekly",
                    "Monthly",
                    "Quarterly",
                    "Six months",
                    "Annual",
                    "2 years",
                    "3 years",
                };
            }
        }
        /// <summary>
        /// The codes are not in numeric order: 810120006 sits last, after 810120007 and 810120008.
        /// A code's position therefore cannot be worked out from its number and has to be found by
        /// searching, for example with IndexOf, before it is used as an index into
        /// ServiceStatusValue.
        /// </summary>
        public List<int> ServiceStatusKey
        {
            get
            {
                return new List<int>()
                {
                    810120000,      //Pending
                    810120001,      //Quotes Requested
                    810120002,      //ThirdParty Notified
                    810120003,      //Assigned
                    810120004,      //Completed
                    810120005,       //Under Review by Property Team
                    810120007,      //Completed - Work Acceptable
                    810120008,      // Completed - Work Unsatisfactory
                    810120006       // Suggested by Contractor
                };

            }
        }
        /// <summary>
        /// Labels paired with ServiceStatusKey by position: index 4 pairs 810120004 with 'Completed
        /// - Pending Review' and index 8 pairs 810120006 with 'Suggested by Contractor'.
        /// </summary>
        public List<string> ServiceStatusValue
        {
            get
            {
                return new List<string>()
                {
                    "Pending",
                    "Quotes Requested",
                    "Third Party Notified",
                    "Contractor Assigned",
                    "Completed - Pending Review",
                    "Under Review by Property Team",
                    "Completed - Work Acceptable",
                    "Completed - Work Unsatisfactory",
                    "Suggested by Contractor"
                };
            }
        }
        /// <summary>
        /// The first entry, 0, pairs with the '&lt;blank&gt;' label and gives the quality picker an
        /// unset choice. The other two codes use the 810120000 base.
        /// </summary>
        public List<int> QtyKey
        {
            get
            {
                return new List<int>(){
                    0,   //----
                    810120000,   //Acceptable
                    810120001   //Unsatisfactory


                };

            }
        }
        public List<string> QtyValue
        {
            get
            {
                return new List<string>(){
                    "<blank>",
                    "Acceptable",
                    "Unsatisfactory",
                };
            }
        }
        /// <summary>
        /// Fifteen area codes numbered one after another from 810120000 to 810120014, so in this
        /// list the index equals the code minus 810120000; code 810120010, for example, is at index
        /// 10.
        /// </summary>
        public List<int> AreaKey
        {
            get
            {
                return new List<int>(){
                        810120000,   //Front Gardens
                        810120001,   //Rear Gardens
                        810120002,   //Garage
                        810120003,   //Entry/Exterior
                        810120004,   //Kitchen
                        810120005,   //Dining
                        810120006,   //Lounge
                        810120007,    //Bedroom 1
                        810120008,   //Bedroom 2
                        810120009,   //Bedroom 3
                        810120010,   //Main Bathroom
                        810120011,   //Ensuite Bathroom
                        810120012,   //Laundry
                        810120013,   //Carport
                        810120014    //Other

                };

            }
        }
        /// <summary>
        /// Labels for AreaKey in the same order, fifteen in all.
        /// </summary>
        public List<string> AreaValue
        {
            get
            {
                return new List<string>(){
                            "Front Gardens",
                            "Rear Gardens",
                            "Garage",
                            "Entry/Exterior",
                            "Kitchen",
                            "Dining",
                            "Lounge",
                            "Bedroom 1",
                            "Bedroom 2",
                            "Bedroom 3",
                            "Main Bathroom",
                            "Ensuite Bathroom",
                            "Laundry",
                            "Carport",
                            "Other"
                };
            }
        }
    }
    //---------- Service Request List by Propertry ID ----------------

    public class ReqList
    {
        public string propertyservicerequesttitle { get; set; }
        public string ID { get; set; }
        public string PropertyID { get; set; }
        /// <summary>
        /// Raw status code as delivered in JSON; both ServiceStatusName and DateCompletedStatus
        /// derive from it.
        /// </summary>
        public int ServiceStatus { get; set; }
        public string ServiceStatusName
        {
            get
            {
                // Only codes 810120000 to 810120005 get a label here. Anything else, including
                // 810120006 to 810120008 from ServiceStatusKey, reads 'N/A'. These labels are kept
                // apart from ServiceStatusValue and are not the same text for every code, so
                // changing one leaves the other as it is.
                if (ServiceStatus == 810120000)
                { return "Pending"; }
                else if (ServiceStatus == 810120001)
                { return "Quotes Requested"; }
                else if (ServiceStatus == 810120002)
                { return "Started"; }
                else if (ServiceStatus == 810120003)
                { return "Ready for insection"; }
                else if (ServiceStatus == 810120004)
                { return "Completed"; }
                else if (ServiceStatus == 810120005)
                { return "Building management to review"; }
                else
                { return "N/A"; }
            }
        }
        public string ServiceStatusName2 { get; set; }
        public int urgency { get; set; }
        /// <summary>
        /// Turns the urgency code into text for the four known codes. Any other value, including 0
        /// when the field is missing from the JSON, gives 'N/A'.
        /// </summary>
        public string UrgencyValue
        {
            get
            {
                if (urgency == 810120000)
                { return "Emergency - Critical (Extreme Risk)"; }
                else if (urgency == 810120001)
                { return "Urgent Repair - Non-critical(High Risk)"; }
                else if (urgency == 810120002)
                { return "General Maintenance(Medium Risk)"; }
                else  if (urgency == 810120003)
                { return "Routine Maintenance(Low Risk)"; }

                else
                { return "N/A"; }
            }
        }
        /// <summary>
        /// Colour for the urgency level, stepping Red, Orange, Yellow for the first three codes.
        /// Every other value falls to Green, so 810120003 and an unknown or missing code such as 0
        /// look the same.
        /// </summary>
        public Color UrgencyColor
        {
            get
            {
                if (urgency == 810120000)
                { return Color.Red; }
                else if (urgency == 810120001)
                { return Color.Orange; }
                else if (urgency == 810120002)
                { return Color.Yellow; }
                else
                { return Color.Green; }
            }
        }
        /// <summary>
        /// Time-flexibility code; flexValue and flexColor read it on every access.
        /// </summary>
        public int TimeFlexibility { get; set; }
        /// <summary>
        /// Maps the four flexibility codes to the same wording as flxValue; other codes give 'N/A'.
        /// </summary>
        public string flexValue
        {
            get
            {
                if (TimeFlexibility == 810120000)
                { return "Emergency"; }
                else if (TimeFlexibility == 810120001)
                { return "ASAP, next few days"; }
                else if (TimeFlexibility == 810120002)
                { return "Next few weeks"; }
                else if (TimeFlexibility == 810120003)
                { return "Flexible"; }
                else
                { return "N/A"; }
            }
        }
        /// <summary>
        /// Same colour steps as UrgencyColor, applied to TimeFlexibility: 810120001 gives Orange,
        /// while 810120003 and any unlisted code give Green.
        /// </summary>
        public Color flexColor
        {
            get
            {
                if (TimeFlexibility == 810120000)
                { return Color.Red; }
                else if (TimeFlexibility == 810120001)
                { return Color.Orange; }
                else if (TimeFlexibility == 810120002)
                { return Color.Yellow; }
                else
                { return Color.Green; }
            }
        }
        public string property { get; set; }
        public string roomspace { get; set; }
        public Guid roomspaceid { get; set; }
        public string servicerequest { get; set; }
        public string description { get; set; }
        /// <summary>
        /// Both request dates go through Civic.UTCDateTimeConverter rather than Newtonsoft's
        /// built-in date handling. Without the attribute, the value would follow the serializer's
        /// own settings.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(Civic.UTCDateTimeConverter))]
        public DateTime DateRequested { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(Civic.UTCDateTimeConverter))]
        public DateTime DateCompleted { get; set; }
        /// <summary>
        /// Shows the completion date only when ServiceStatus is 810120004 or 810120005. For every
        /// other status it returns 'N/A', even if DateCompleted holds a value. The date is
        /// formatted with DateTime.ToString(), so its layout follows the device's current culture.
        /// </summary>
        public string DateCompletedStatus { get {
                if (ServiceStatus != 810120004 && ServiceStatus != 810120005)
                    return "N/A";
                else
                    return DateCompleted.ToString();
            } }
        public string propertyproject { get; set; }
        public float rating { get; set; }
        public string PropertyFeature { get; set; }

        public string RequestID { get; set; }
        public string RequestDetail { get; set; }
    }
    /// <summary>
    /// Response envelope for service requests, with the ReqList items in payload. payload stays
    /// null if the JSON has no payload field, since nothing here creates the list.
    /// </summary>
    public class ServiceReqList
    {
        public List<ReqList> payload { get; set; }
        public string EntityId { get; set; }
        public string Message { get; set; }
        public int StatusCode { get; set; }
    }
    // ---------------  Update Service Request Status----------
    public class Payload
    {
        public string UpdateTitle { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// UpdateDateTime uses the same UTC converter as the other date fields in this file.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(Civic.UTCDateTimeConverter))]
        public DateTime UpdateDateTime { get; set; }
        public string UpdateRequestID { get; set; }
    }
    public class UpdateServiceReq
    {
        public List<Payload> payload { get; set; }
        public string EntityId { get; set; }
        public string Message { get; set; }
        public int StatusCode { get; set; }
    }
    // ---------------------- Image Path---------------------------
    public class ImgPayload
    {
        /// <summary>
        /// Carries only an image's file name, not its content; PictureData pairs a name with the
        /// bytes.
        /// </summary>
        public string filename { get; set; }
    }
    public class NodeImageList
    {
        public List<ImgPayload> payload { get; set; }
        public string EntityId { get; set; }
        public string Message { get; set; }
        public int StatusCode { get; set; }
    }
    //--------------  image name and bytes---------

    public class PictureData
    {
        public string Name { get; set; }
        /// <summary>
        /// A byte array is a reference type, so a caller that changes the array after assigning it
        /// also changes what this object holds.
        /// </summary>
        public byte[] ImageBytes { get; set; }
    }

    //-------- Autopopulate Info of Assigned Contractor----------------
    public class ContractorAutopopulateInfo
    {
        public string MaintenanceResponsibility { get; set; }
        public string Sitemanager { get; set; }
        public string PrimaryOnSiteContact { get; set; }
    }
    public class ContractorAutopopulateObj
    {
        public List<ContractorAutopopulateInfo> payload { get; set; }
        public string EntityId { get; set; }
        public string Message { get; set; }
        public int StatusCode { get; set; }
    }
    //------------------Get All Work Tasks 
    public class ContreactorPayload
    {
        /// <summary>
        /// ParentID is a Guid while WorkID and WorkTaskID are strings, so comparing them with each
        /// other needs a conversion first.
        /// </summary>
        public Guid ParentID { get; set; }
        public string WorkID { get; set; }
        public string WorkTaskID { get; set; }
        public string worktitle { get; set; }

        public string Description { get; set; }
        public string Property { get; set; }
        public string PropertyID { get; set; }
        public string RoomFacility { get; set; }
        public string Assest { get; set; }
        /// <summary>
        /// The requested window and the StartDate/EndDate pair below each have Bind* companions
        /// that turn unset dates into empty text for display.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(Civic.UTCDateTimeConverter))]
        public DateTime RequestedStartDate { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(Civic.UTCDateTimeConverter))]
        public DateTime RequestedCompletionDate { get; set; }
        /// <summary>
        /// FOR BINDING DATE WITH WORK
        /// </summary>
        public string BindRequestedStartDate { get {
                // Year 1 is what an unset DateTime holds (DateTime.MinValue), and year 1900 is
                // handled the same way, so both give an empty string. Any other date is written as
                // day, short month, year and 12-hour time. For example, 14:30 becomes '02:30 PM',
                // because hh with tt is the 12-hour clock.
                if (RequestedStartDate.Year == 1 || RequestedStartDate.Year == 1900)
                    return "";
                else
                return RequestedStartDate.ToString("dd MMM, yyyy hh:mm tt"); } }

        /// <summary>
        /// Same empty-date rule and format as BindRequestedStartDate, applied to
        /// RequestedCompletionDate.
        /// </summary>
        public string BindRequestedCompletionDate
        {
            get
            {
                if (RequestedCompletionDate.Year == 1 || RequestedCompletionDate.Year == 1900)
                    return "";
                else
                    return RequestedCompletionDate.ToString("dd MMM, yyyy hh:mm tt");
            }
        }
        /// <summary>
        /// When the task status is 810120009, StartDate is also the date that ListAssignDate
        /// returns.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(Civic.UTCDateTimeConverter))]
        public DateTime StartDate { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(Civic.UTCDateTimeConverter))]
        public DateTime EndDate { get; set; }
        /// <summary>
        /// FOR BINDING Time With Contractor
        /// </summary>
        public string BindStartDate
        {
            get
            {
                // Same year 1 and 1900 test as above, but the format stops at the year, so the
                // time of day is not shown.
                if (StartDate.Year == 1 || StartDate.Year == 1900)
                    return "";
                else
                    return StartDate.ToString("dd MMM, yyyy");

            }
        }
        public string BindEndDate
        {
            get
            {
                if (EndDate.Year == 1 || EndDate.Year == 1900)
                    return "";
                else
                    return EndDate.ToString("dd MMM, yyyy");
            }
        }
        /// <summary>
        /// ReqStartTime and ReqEndTime are full DateTime values, but the members below use only
        /// their time of day.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(Civic.UTCDateTimeConverter))]
        public DateTime ReqStartTime { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(Civic.UTCDateTimeConverter))]
        public DateTime ReqEndTime { get; set; }
        /// <summary>
        /// Exposes just the time part as a TimeSpan, for bindings that take one; 09:15 on any day
        /// gives 09:15:00.
        /// </summary>
        public TimeSpan BindTPReqStartTime { get { return ReqStartTime.TimeOfDay; } }
        public TimeSpan BindTPReqEndTime { get { return ReqEndTime.TimeOfDay; } }

        public string BindReqStartTime { get {
                // TimeSpan.Parse("00:00:00") equals TimeSpan.Zero, so a time of exactly midnight
                // shows as empty text, the same as an unset value whose time part is also zero.
                // Other times use the 12-hour hh:mm tt format.
                if (ReqStartTime.TimeOfDay == TimeSpan.Parse("00:00:00"))
                    return "";
                else
                return ReqStartTime.ToString("hh:mm tt"); } }
        /// <summary>
        /// Mirrors BindReqStartTime for ReqEndTime, with the same midnight-as-empty rule.
        /// </summary>
        public string BindReqEndTime { get {
                if (ReqEndTime.TimeOfDay == TimeSpan.Parse("00:00:00"))
                    return "";
                else
                return ReqEndTime.ToString("hh:mm tt"); } }

        public int TimeFlexibility { get; set; }
        /// <summary>
        /// Same four flexibility labels as ReqList.flexValue; unknown codes read 'N/A'.
        /// </summary>
        public string flexValue
        {
            get
            {
                if (TimeFlexibility == 810120000)
                { return "Emergency"; }
                else if (TimeFlexibility == 810120001)
                { return "ASAP, next few days"; }
                else if (TimeFlexibility == 810120002)
                { return "Next few weeks"; }
                else if (TimeFlexibility == 810120003)
                { return "Flexible"; }
                else
                { return "N/A"; }
            }
        }
        /// <summary>
        /// Same Red, Orange, Yellow and Green steps as ReqList.flexColor.
        /// </summary>
        public Color flexColor
        {
            get
            {
                if (TimeFlexibility == 810120000)
                { return Color.Red; }
                else if (TimeFlexibility == 810120001)
                { return Color.Orange; }
                else if (TimeFlexibility == 810120002)
                { return Color.Yellow; }
                else
                { return Color.Green; }
            }
        }
        /// <summary>
        /// Work task status code; ServiceStatusName and ListAssignDate both branch on it.
        /// </summary>
        public int WorkTaskStatus { get; set; }
        public string ServiceStatusName
        {
            get
            {
                // This mapping covers more codes than ServiceStatusKey, adding 810120009 and
                // 810120011. The checks are not in numeric order, but each code matches at most
                // one branch, so a new code can go anywhere before the final else. For 810120003,
                // the text here differs from the picker label for the same code.
                if (WorkTaskStatus == 810120000)
                { return "Pending"; }
                else if (WorkTaskStatus == 810120001)
                { return "Quotes Requested"; }
                else if (WorkTaskStatus == 810120002)
                { return "Third Party Notified"; }
                else if (WorkTaskStatus == 810120003)
                { return "Contractor Notified"; }
                else if (WorkTaskStatus == 810120009)
                { return "Contractor Assigned"; }
                else if (WorkTaskStatus == 810120004)
                { return "Completed - Pending Review"; }
                else if (WorkTaskStatus == 810120005)
                { return "Under Review by Property Team"; }
                else if (WorkTaskStatus == 810120007)
                { return "Completed - Work Acceptable"; }
                else if(WorkTaskStatus==810120008)
                { return "Completed - Work Unsatisfactory"; }
                else if (WorkTaskStatus == 810120006)
                { return "Suggested by Contractor"; }
                else if (WorkTaskStatus == 810120011)
                { return "Contractor WIP"; }
                else
                { return "N/A"; }
            }
        }
        /// <summary>
        /// Picks the date a list shows: StartDate when WorkTaskStatus is 810120009, otherwise
        /// RequestedStartDate. It returns the raw DateTime, so an unset date comes back as year 1
        /// rather than the empty text the Bind* properties give.
        /// </summary>
        public DateTime ListAssignDate
        {
            get
            {
                if(WorkTaskStatus== 810120009)
                return this.StartDate;
                else
                    return this.RequestedStartDate;
            }
        }
        public string PropertyFeature { get; set; }
        public string MobileNumber { get; set; }
        public string SiteManagerName { get; set; }
        public string SiteAccess { get; set; }
    }
    public class ContractorObj
    {
        /// <summary>
        /// Envelope for the work task list, with ContreactorPayload items in payload.
        /// </summary>
        public List<ContreactorPayload> payload { get; set; }
        public string EntityId { get; set; }
        public string Message { get; set; }
        public int StatusCode { get; set; }
    }
    //---------------------Quotes Details---------------------------

    public class ServiceRequestQuoteDetail
    {
        public Guid ServiceID { get; set; }
        public string DescriptionWork { get; set; }
        public string Property { get; set; }
        public string RoomSpace { get; set; }
        public string Asset { get; set; }
        public int TimeFlexibility { get; set; }
        /// <summary>
        /// Repeats the flexibility label mapping used in the other classes; a change to the wording
        /// has to be made in each copy.
        /// </summary>
        public string flexValue
        {
            get
            {
                if (TimeFlexibility == 810120000)
                { return "Emergency"; }
                else if (TimeFlexibility == 810120001)
                { return "ASAP, next few days"; }
                else if (TimeFlexibility == 810120002)
                { return "Next few weeks"; }
                else if (TimeFlexibility == 810120003)
                { return "Flexible"; }
                else
                { return "N/A"; }
            }
        }
        /// <summary>
        /// Colour rule copied from the other flexColor properties: only the first three codes get
        /// Red, Orange or Yellow.
        /// </summary>
        public Color flexColor
        {
            get
            {
                if (TimeFlexibility == 810120000)
                { return Color.Red; }
                else if (TimeFlexibility == 810120001)
                { return Color.Orange; }
                else if (TimeFlexibility == 810120002)
                { return Color.Yellow; }
                else
                { return Color.Green; }
            }
        }
        /// <summary>
        /// The ideal dates and the StartDate/CompleteDate pair all go through the UTC converter.
        /// None of them has an empty-text companion, so an unset value stays year 1.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(Civic.UTCDateTimeConverter))]
        public DateTime IdealStartDate { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(Civic.UTCDateTimeConverter))]
        public DateTime IdealCompleteDate { get; set; }
        /// <summary>
        /// Quantity, rate and the two GST totals are floats read as sent. Nothing here multiplies
        /// Quantity by Rate or checks the totals against each other, so the values shown are the
        /// ones in the JSON.
        /// </summary>
        public float Quantity { get; set; }
        public float Rate { get; set; }
        public float TotalIncGST { get; set; }
        public float TotalExGST { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(Civic.UTCDateTimeConverter))]
        public DateTime StartDate { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(Civic.UTCDateTimeConverter))]
        public DateTime CompleteDate { get; set; }
        public string Comment { get; set; }
    }
    public class ServiceReqQuotesObj
    {
        public List<ServiceRequestQuoteDetail> payload { get; set; }
        public string EntityId { get; set; }
        public string Message { get; set; }
        public int StatusCode { get; set; }
    }

    //-----------------------Autopopulate Asset Equpiement-----------
    public class AssetEquip
    {
        /// <summary>
        /// Plain string Key/Value pair. AssetPayload groups these in a list and AssetRootObject
        /// wraps a list of those groups, so the pairs sit two lists deep in the response.
        /// </summary>
        public string Key { get; set; }
        public string Value { get; set; }
    }
    public class AssetPayload
    {
        public List<AssetEquip> AssetEquip { get; set; }
    }
    public class AssetRootObject
    {
        public List<AssetPayload> payload { get; set; }
        public string EntityId { get; set; }
        public string Message { get; set; }
        public int StatusCode { get; set; }
    }

    //-------------- Get Staff work list----------------- 

    public class StaffUserTask
    {
        /// <summary>
        /// Staff-side work task; unlike ContreactorPayload, it has no Bind* date helpers, so its
        /// dates are shown raw.
        /// </summary>
        public string WorkTaskID { get; set; }
        public string WorkID { get; set; }
        public string worktitle { get; set; }

        public string Description { get; set; }
        public string Property { get; set; }
        public string PropertyID { get; set; }
        public string RoomFacility { get; set; }
        public string Assest { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(Civic.UTCDateTimeConverter))]
        public DateTime StartDate { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(Civic.UTCDateTimeConverter))]
        public DateTime EndDate { get; set; }
        public int TimeFlexibility { get; set; }
        public int WorkTaskStatus { get; set; }
        public string ServiceStatusName
        {
            get
            {
                // Matches ReqList.ServiceStatusName code for code, not the longer mapping in
                // ContreactorPayload, so 810120009 and 810120011 read 'N/A' here.
                if (WorkTaskStatus == 810120000)
                { return "Pending"; }
                else if (WorkTaskStatus == 810120001)
                { return "Quotes Requested"; }
                else if (WorkTaskStatus == 810120002)
                { return "Started"; }
                else if (WorkTaskStatus == 810120003)
                { return "Ready for insection"; }
                else if (WorkTaskStatus == 810120004)
                { return "Completed"; }
                else if (WorkTaskStatus == 810120005)
                { return "Building management to review"; }
                else
                { return "N/A"; }
            }
        }
        public string flexValue
        {
            get
            {
                if (TimeFlexibility == 810120000)
                { return "Emergency"; }
                else if (TimeFlexibility == 810120001)
                { return "ASAP, next few days"; }
                else if (TimeFlexibility == 810120002)
                { return "Next few weeks"; }
                else if (TimeFlexibility == 810120003)
                { return "Flexible"; }
                else
                { return "N/A"; }
            }
        }
        public Color flexColor
        {
            get
            {
                if (TimeFlexibility == 810120000)
                { return Color.Red; }
                else if (TimeFlexibility == 810120001)
                { return Color.Orange; }
                else if (TimeFlexibility == 810120002)
                { return Color.Yellow; }
                else
                { return Color.Green; }
            }
        }
        public string PropertyFeature { get; set; }
        public string TaskCategory { get; set; }
        public string SubTaskCategory { get; set; }
        /// <summary>
        /// Priority and QualityWork are raw integer codes with no label property in this class.
        /// </summary>
        public int Priority { get; set; }
        public string RequestingContact { get; set; }
        public int QualityWork { get; set; }
        public string Reason { get; set; }
        /// <summary>
        /// ActualCompletionDate is a string, not a DateTime, so it does not pass through the UTC
        /// converter and keeps the text as sent.
        /// </summary>
        public string ActualCompletionDate { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(Civic.UTCDateTimeConverter))]
        public DateTime CreatedOn { get; set; }
        public string PersonalNotes { get; set; }
    }
    public class StaffWorkTaskResponse
    {
        public List<StaffUserTask> payload { get; set; }
        public string EntityId { get; set; }
        public string Message { get; set; }
        public int StatusCode { get; set; }
    }

    //-------------------- Get Property List by ID----------------------------
    public class PropertyListPayload
    {
        public string propID { get; set; }
        public string PropName { get; set; }
        public string MobileNumber { get; set; }
        public string SiteManagerName { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(Civic.UTCDateTimeConverter))]
        public DateTime createdOn { get; set; }
        public string StreetCity { get; set; }
        public string BuildingType { get; set; }
        public string BuildingMgr { get; set; }
        public string BuildingStatus { get; set; }
        public string Street { get; set; }
        /// <summary>
        /// StatusOfProperty and AccommodationType are integer codes; only AccommodationType gets a
        /// text form below.
        /// </summary>
        public int StatusOfProperty { get; set; }
        public string OwnerContact { get; set; }
        public string ProperyTopLevel { get; set; }
        public string ProperyThirdLevel { get; set; }
        public string ProperySecondLevel { get; set; }
        public string PostalStreet { get; set; }
        public string MainatanceContact { get; set; }
        public int AccommodationType { get; set; }
        public string AccommodationText
        {
            get
            {
                // 810120001 gives 'Short Term' and 810120000 gives 'Long Term'. Any other value,
                // including 0 when the field is missing, gives an empty string rather than 'N/A'.
                if (AccommodationType == 810120001)
                    return "Short Term";
                else if (AccommodationType == 810120000)
                    return "Long Term";
                else
                    return "";
            }
        }
    }
    public class PropertyListInfo
    {
        public List<PropertyListPayload> payload { get; set; }
        public string EntityId { get; set; }
        public string Message { get; set; }
        public int StatusCode { get; set; }
    }
    //-------------- Get Quote Details------------------

    public class QuotesStaffPayload
    {
        public string QuoteName { get; set; }
        public string CustomerID { get; set; }
        /// <summary>
        /// StateCode is kept as a raw integer with no text mapping in this class.
        /// </summary>
        public int StateCode { get; set; }
        public float TotalAmount { get; set; }
        public string QuoteID { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(Civic.UTCDateTimeConverter))]
        public DateTime CreatedOn { get; set; }
        public float EstimatedCost { get; set; }
        public string Description { get; set; }
    }
    public class QuotesInfo
    {
        public List<QuotesStaffPayload> payload { get; set; }
        public string EntityId { get; set; }
        public string Message { get; set; }
        public int StatusCode { get; set; }
    }
    public class PropfeaturePayload
    {
        public string propfeature { get; set; }
        public string Availability { get; set; }
        public string PropCharacteristic { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(Civic.UTCDateTimeConverter))]
        public DateTime CreatedOn { get; set; }
        /// <summary>
        /// PropfeatureID is a string, while AssetListInfo refers to a property feature by Guid, so
        /// matching the two needs a parse or conversion.
        /// </summary>
        public string PropfeatureID { get; set; }
    }
    public class PropfeatureObj
    {
        public List<PropfeaturePayload> payload { get; set; }
        public string EntityId { get; set; }

        public string Message { get; set; }

        public int StatusCode { get; set; }
    }
    //----------------  Manufacturer List
    public class ManufacturerInfo
    {
        public string Name { get; set; }
        /// <summary>
        /// Both links are Guids; an absent id deserializes to Guid.Empty.
        /// </summary>
        public Guid PrimaryContactID { get; set; }
        public string TelephoneNo1 { get; set; }
        public Guid AccountID { get; set; }
    }
    public class ManufactureObj
    {
        public List<ManufacturerInfo> payload { get; set; }
        public string EntityId { get; set; }
        public string Message { get; set; }
        public int StatusCode { get; set; }
    }
    public class AssetListInfo
    {
        public string AssetRegNo { get; set; }
        public Guid AssetID { get; set; }
        public string AssetName { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(Civic.UTCDateTimeConverter))]
        public DateTime createdOn { get; set; }
        /// <summary>
        /// IsWorking, IsDamaged and Clean are integers, not booleans, so any number in the JSON is
        /// kept as given rather than reduced to true or false.
        /// </summary>
        public int IsWorking { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(Civic.UTCDateTimeConverter))]
        public DateTime WarrantyExpires { get; set; }
        public int IsDamaged { get; set; }
        /// <summary>
        /// Links to other records are Guids, and any link absent from the JSON deserializes to
        /// Guid.Empty.
        /// </summary>
        public Guid PropertyFeature { get; set; }
        public Guid Property { get; set; }
        public string Assetmodel { get; set; }
        public Guid Manufacturer { get; set; }
        public Guid MainResponsibility { get; set; }
        public string Description { get; set; }
        public string CostCenter { get; set; }
        public int Clean { get; set; }
        public string AssetSerialNumber { get; set; }
        public Guid AssetCategory { get; set; }
        public Guid AssetSubCategory { get; set; }
        public Guid AssetSubCategoryType { get; set; }
        public Guid SupplierID { get; set; }
    }
    public class AssetListObj
    {
        public List<AssetListInfo> payload { get; set; }
        public string EntityId { get; set; }
        public string Message { get; set; }
        public int StatusCode { get; set; }
    }
    //---------------------For Sub Element Of Property ID
    public class Tenantlist
    {
        /// <summary>
        /// Tenantlist, with a lower-case l, is a different type from TenantList at the end of the
        /// namespace. C# names are case-sensitive, so the two are not interchangeable even though
        /// both hold a string Key and Value.
        /// </summary>
        public string Key { get; set; }
        public string Value { get; set; }
    }
    public class TenantPayload
    {
        /// <summary>
        /// The property shares its name with its element type, Tenantlist, which C# allows; JSON is
        /// matched to it by property name.
        /// </summary>
        public List<Tenantlist> Tenantlist { get; set; }
    }
    public class TenantListInfo
    {
        public List<TenantPayload> payload { get; set; }
        public string EntityId { get; set; }
        public string Message { get; set; }
        public int StatusCode { get; set; }
    }
    //-------------------Filter JOB REQUEST----------------------

    public class WorkTaskbyPropIDObj
    {
        [Newtonsoft.Json.JsonConverter(typeof(Civic.UTCDateTimeConverter))]
        public DateTime CreatedOn { get; set; }
        public int WorkStatus { get; set; }
        /// <summary>
        /// Same six-code mapping as ReqList.ServiceStatusName, applied to WorkStatus; any other
        /// code reads 'N/A'.
        /// </summary>
        public string WorkStatusValue
        {
            get
            {
                if (WorkStatus == 810120000)
                { return "Pending"; }
                else if (WorkStatus == 810120001)
                { return "Quotes Requested"; }
                else if (WorkStatus == 810120002)
                { return "Started"; }
                else if (WorkStatus == 810120003)
                { return "Ready for insection"; }
                else if (WorkStatus == 810120004)
                { return "Completed"; }
                else if (WorkStatus == 810120005)
                { return "Building management to review"; }
                else
                { return "N/A"; }
            }
        }
        public string TaskCategoryID { get; set; }
        public string TaskCategory { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int Priority { get; set; }
        public string PropertyID { get; set; }
        public string Property { get; set; }
        public string PropertyFeatureID { get; set; }
        public string PropertyFeature { get; set; }
        public string RequestingContact { get; set; }
        public string RelatedAsset { get; set; }
    } 
    public class WorkTaskbyPropIDInfo
    {
        public List<WorkTaskbyPropIDObj> payload { get; set; }
        public string EntityId { get; set; }
        public string Message { get; set; }
        public int StatusCode { get; set; }
    }
    public class AssetEquipObj
    {
        public string AssetID { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Newtonsoft matches JSON names to properties without regard to case by default, so
        /// lower-case createdon still reads a field spelled with different capitals.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(Civic.UTCDateTimeConverter))]
        public DateTime createdon { get; set; }
        public string AssetTopLevelID { get; set; }
        public string AssetTopLevel { get; set; }
        public string Status { get; set; }
    }
    public class AssetEquipInfo
    {
        public List<AssetEquipObj> payload { get; set; }
        public string EntityId { get; set; }
        public string Message { get; set; }
        public int StatusCode { get; set; }
    }
    public class WorkTaskCategoriesList
    {
        /// <summary>
        /// Category keys are Guids and values are labels. The list sits under the property named
        /// Task inside each payload entry, so it is one list deeper than payload itself.
        /// </summary>
        public Guid Key { get; set; }
        public string Value { get; set; }
    }
    public class WorkTaskCategoriesListPayload
    {
        public List<WorkTaskCategoriesList> Task { get; set; }
    }
    public class WorkTaskCatInfo
    {
        public List<WorkTaskCategoriesListPayload> payload { get; set; }
        public string EntityId { get; set; }
        public string Message { get; set; }
        public int StatusCode { get; set; }
    }
    public class TenantList
    {
        /// <summary>
        /// String Key/Value pair with the same shape as Tenantlist; the two types are distinct and
        /// one cannot be used where the other is expected.
        /// </summary>
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
