using System;
using System.Collections.Generic;

namespace Civic.CivicAPIs
{
    /// <summary>
    /// Where the web API is, and who is signed in.
    /// </summary>
    public static class BaseAPIs
    {
        /// <summary>
        /// Ends with "/": pages append relative paths such as "CreateNote?…". The host sets it.
        /// </summary>
        public static string BaseURL { get; set; } = "http://localhost:5080/api/";
        public static Guid _UserID { get; set; }
        public static string _UserName { get; set; }
        public static string secret { get; set; }
        public static string _UserType { get; set; }

        /// <summary>
        /// Type names of CRMField values.
        /// </summary>
        public enum LookUpdataType { String, Guid, DateTime, OptionSet }
    }

    /// <summary>
    /// A record to create or update: its entity, its fields and, on an update, its id.
    /// </summary>
    public class CRM_Entities
    {
        public string EntityLogicalName { get; set; }
        public Dictionary<string, CRMField> fields { get; set; }
        public Guid createdby { get; set; }
        public string UserType { get; set; }
        public Guid RecordId { get; set; }
    }

    /// <summary>
    /// One field's value and type; a lookup holds its reference instead of a value.
    /// </summary>
    public class CRMField
    {
        public enum baseType { OptionSet }

        public CRMField(object value, string type, CRMReference reference = null)
        {
            this.value = value;
            this.type = type;
            this.reference = reference;
        }
        public object value { get; set; }
        public string type { get; set; }
        public CRMReference reference { get; set; }
    }

    public class CRMReference
    {
        public Guid id { get; set; }
        public string RelatedEntityName { get; set; }
    }

    public class SubmitResponse
    {
        public string EntityId { get; set; }
        public string Message { get; set; }
        public int StatusCode { get; set; }
    }

    public class LoginData
    {
        public Guid UserId { get; set; }
        public string UserName { get; set; }
        public string Token { get; set; }
        public string UserType { get; set; }
        public bool IsDisabled { get; set; }
    }

    /// <summary>
    /// The tenant's property and its room spaces.
    /// </summary>
    public class PropertyList
    {
        public string ID { get; set; }
        public string PropertyName { get; set; }
        public List<Optionsetlist> roomspace { get; set; }
    }

    public class Optionsetlist
    {
        public string Value { get; set; }
    }

    public class OptionsetResponse
    {
        public List<Optionsetlist> optionsetlist { get; set; }
    }

    /// <summary>
    /// Work task status codes, as ContreactorPayload.ServiceStatusName names them.
    /// </summary>
    public enum WorkTaskStatus
    {
        Assigned = 810120003,       // Contractor Notified
        Completed = 810120004,      // Completed - Pending Review
        Submitted = 810120009,      // Contractor Assigned
        ContractorDecline = 810120010,
        InProgress = 810120011      // Contractor WIP
    }

    public enum Approver
    {
        Accepted = 810120000
    }
}

namespace Civic.CivicAPIs.DataObject { }

namespace Civic.CivicComponents { }
