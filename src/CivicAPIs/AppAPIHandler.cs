/*
 * Every public method is a one-line wrapper that fixes the endpoint name, the reply type and the
 * query arguments, then hands off to Call. Call does all the work: it builds the URL, sends GET or
 * POST, checks the status and deserializes the reply. The class keeps no state between calls, so
 * one instance can serve any number of requests. The caller must pass the page that is shown,
 * since Call uses it to display failures.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Civic.CivicAPIs
{
    /// <summary>
    /// The web API: each method calls BaseURL + its own name, with its arguments as query
    /// parameters, and reads the JSON reply. A failure is shown on the calling page, then thrown
    /// on to the page's own error handling.
    /// </summary>
    public class AppAPIHandler
    {
        /// <summary>
        /// The sign-in and password calls take their credentials as query parameters; ResetFTPURL
        /// sends the same two arguments as UserLogin and reads the same LoginData reply.
        /// </summary>
        public Task<LoginData> UserLogin(Page page, string userName, string password) => Call<LoginData>(page, nameof(UserLogin), null, ("userName", userName), ("password", password));
        public Task<LoginData> ResetFTPURL(Page page, string userName, string password) => Call<LoginData>(page, nameof(ResetFTPURL), null, ("userName", userName), ("password", password));
        /// <summary>
        /// ForgotPwdAPI and ValidateOTPAPI share the ResetPwdObj reply type, so one model must fit
        /// both replies.
        /// </summary>
        public Task<ResetPwdObj> ForgotPwdAPI(Page page, string email) => Call<ResetPwdObj>(page, nameof(ForgotPwdAPI), null, ("email", email));
        public Task<ResetPwdObj> ValidateOTPAPI(Page page, string email, string otp) => Call<ResetPwdObj>(page, nameof(ValidateOTPAPI), null, ("email", email), ("otp", otp));
        public Task<LoginData> ResetPwdAPI(Page page, string email, string password) => Call<LoginData>(page, nameof(ResetPwdAPI), null, ("email", email), ("password", password));

        /// <summary>
        /// Guid arguments reach the query as Convert.ToString gives them, in the hyphenated
        /// 32-digit form, while string ids pass through as they are.
        /// </summary>
        public Task<AssetRootObject> GetAssetCatStaff(Page page, Guid userId) => Call<AssetRootObject>(page, nameof(GetAssetCatStaff), null, ("userId", userId));
        public Task<AssetRootObject> GetAssetEquipSubCat(Page page, string categoryId) => Call<AssetRootObject>(page, nameof(GetAssetEquipSubCat), null, ("categoryId", categoryId));
        public Task<AssetRootObject> GetAssetCatByEqupSubCat(Page page, string subCategoryId) => Call<AssetRootObject>(page, nameof(GetAssetCatByEqupSubCat), null, ("subCategoryId", subCategoryId));
        public Task<AssetRootObject> GetAssetbyEqupID(Page page, Guid userId) => Call<AssetRootObject>(page, nameof(GetAssetbyEqupID), null, ("userId", userId));
        /// <summary>
        /// Property ids are strings here but a Guid in GetPropfeaturebyPropID; Call turns either
        /// kind into query text the same way.
        /// </summary>
        public Task<AssetRootObject> GetRoomSpacebyPropID(Page page, string propertyId) => Call<AssetRootObject>(page, nameof(GetRoomSpacebyPropID), null, ("propertyId", propertyId));
        public Task<AssetListObj> GetAssetDetailListbyPropertyID(Page page, string propertyId) => Call<AssetListObj>(page, nameof(GetAssetDetailListbyPropertyID), null, ("propertyId", propertyId));
        public Task<AssetListObj> GetAssetList(Page page, Guid userId) => Call<AssetListObj>(page, nameof(GetAssetList), null, ("userId", userId));
        public Task<AssetEquipInfo> GetAssetListbyPropID(Page page, string propertyId) => Call<AssetEquipInfo>(page, nameof(GetAssetListbyPropID), null, ("propertyId", propertyId));
        public Task<ContractorAutopopulateObj> GetAutopopulatedDataID(Page page, string propertyId) => Call<ContractorAutopopulateObj>(page, nameof(GetAutopopulatedDataID), null, ("propertyId", propertyId));
        public Task<ContactbyUserIDInfo> GetConatcIDbyUserID(Page page, Guid userId) => Call<ContactbyUserIDInfo>(page, nameof(GetConatcIDbyUserID), null, ("userId", userId));
        public Task<ContractorObj> GetContractorWorkList(Page page, Guid userId) => Call<ContractorObj>(page, nameof(GetContractorWorkList), null, ("userId", userId));
        public Task<InspectionObj> GetInspectionList(Page page, string workTaskId) => Call<InspectionObj>(page, nameof(GetInspectionList), null, ("workTaskId", workTaskId));
        public Task<WorktaskInspectionObj> GetInspectionWorkTask(Page page, Guid userId) => Call<WorktaskInspectionObj>(page, nameof(GetInspectionWorkTask), null, ("userId", userId));
        public Task<ManufactureObj> GetManufactureList(Page page, Guid userId) => Call<ManufactureObj>(page, nameof(GetManufactureList), null, ("userId", userId));
        public Task<NodeImageList> GetNodeImage(Page page, string entityId) => Call<NodeImageList>(page, nameof(GetNodeImage), null, ("entityId", entityId));
        public Task<NodeImageList> GetNodeImagebyAssetID(Page page, string assetId) => Call<NodeImageList>(page, nameof(GetNodeImagebyAssetID), null, ("assetId", assetId));
        public Task<NodeImageList> GetUpdateNode(Page page, string entityId) => Call<NodeImageList>(page, nameof(GetUpdateNode), null, ("entityId", entityId));
        public Task<ImageListbyUserID> GetNotesImagebyCat(Page page, string entityId, string entityName) => Call<ImageListbyUserID>(page, nameof(GetNotesImagebyCat), null, ("entityId", entityId), ("entityName", entityName));
        public Task<GetNotestextobj> GetNotesText(Page page, Guid entityId, string entityName) => Call<GetNotestextobj>(page, nameof(GetNotesText), null, ("entityId", entityId), ("entityName", entityName));
        public Task<ServiceReqList> GetPropSerReq(Page page, Guid userId) => Call<ServiceReqList>(page, nameof(GetPropSerReq), null, ("userId", userId));
        public Task<ServiceReqList> ServiceRequestList(Page page, Guid userId) => Call<ServiceReqList>(page, nameof(ServiceRequestList), null, ("userId", userId));
        public Task<UpdateServiceReq> GetPropSerReqList(Page page, Guid serviceRequestId) => Call<UpdateServiceReq>(page, nameof(GetPropSerReqList), null, ("serviceRequestId", serviceRequestId));
        public Task<PropertyList> GetPropertyAndRoomSpace(Page page, Guid userId) => Call<PropertyList>(page, nameof(GetPropertyAndRoomSpace), null, ("userId", userId));
        public Task<PropertyListInfo> GetPropertyListbyStaff(Page page, Guid userId) => Call<PropertyListInfo>(page, nameof(GetPropertyListbyStaff), null, ("userId", userId));
        public Task<PropfeatureObj> GetPropfeaturebyPropID(Page page, Guid propertyId) => Call<PropfeatureObj>(page, nameof(GetPropfeaturebyPropID), null, ("propertyId", propertyId));
        public Task<AutoPopulateMainResSitemgrInfo> GetSiteMgrandMaintenance(Page page, string propertyId) => Call<AutoPopulateMainResSitemgrInfo>(page, nameof(GetSiteMgrandMaintenance), null, ("propertyId", propertyId));
        /// <summary>
        /// With no arguments the query part is empty, so the URL is BaseURL + "GetSupplierList?"
        /// with a trailing question mark.
        /// </summary>
        public Task<SupplierInfo> GetSupplierList(Page page) => Call<SupplierInfo>(page, nameof(GetSupplierList), null);
        public Task<WorkTaskCatInfo> GetTaskCategory(Page page, Guid userId) => Call<WorkTaskCatInfo>(page, nameof(GetTaskCategory), null, ("userId", userId));
        public Task<TaskSubCatObj> GetTaskSubCategory(Page page, Guid categoryId) => Call<TaskSubCatObj>(page, nameof(GetTaskSubCategory), null, ("categoryId", categoryId));
        public Task<TenantListInfo> GetTenantList(Page page) => Call<TenantListInfo>(page, nameof(GetTenantList), null);
        public Task<GetTenantobj> GetTenantbyOwnerID(Page page, Guid userId) => Call<GetTenantobj>(page, nameof(GetTenantbyOwnerID), null, ("userId", userId));
        public Task<StaffWorkTaskResponse> GetWorkTaskStaff(Page page, Guid userId) => Call<StaffWorkTaskResponse>(page, nameof(GetWorkTaskStaff), null, ("userId", userId));
        public Task<WorkTaskbyPropIDInfo> GetWorkTaskbyPropID(Page page, string propertyId) => Call<WorkTaskbyPropIDInfo>(page, nameof(GetWorkTaskbyPropID), null, ("propertyId", propertyId));
        /// <summary>
        /// Arguments are joined in the order given; for the values a, b and c, GenericGet yields
        /// "GenericGet?attribute=a&amp;entity=b&amp;attrType=c".
        /// </summary>
        public Task<OptionsetResponse> GenericGet(Page page, string attribute, string entity, string attrType) => Call<OptionsetResponse>(page, nameof(GenericGet), null, ("attribute", attribute), ("entity", entity), ("attrType", attrType));

        /// <summary>Creates a record of EntityLogicalName; the reply holds its new id.</summary>
        public Task<SubmitResponse> NewServiceReq(Page page, CRM_Entities entity) => Call<SubmitResponse>(page, nameof(NewServiceReq), entity);
        /// <summary>Changes the given fields of the record RecordId.</summary>
        public Task<SubmitResponse> UpdateServiceReq(Page page, CRM_Entities entity) => Call<SubmitResponse>(page, nameof(UpdateServiceReq), entity);

        /// <summary>
        /// T must match the JSON the endpoint returns; body chooses the verb, and args become the
        /// query in order. Any failure inside goes to the same catch, whether it is a network
        /// error, a non-success status or bad JSON.
        /// </summary>
        async Task<T> Call<T>(Page page, string method, CRM_Entities body, params (string name, object value)[] args)
        {
            try
            {
                // Each value goes through Convert.ToString, so null becomes an empty value, then
                // through Uri.EscapeDataString, so a space or & inside it cannot break the query:
                // ("email", "a b@c") becomes "email=a%20b%40c". Names are not escaped.
                string url = BaseAPIs.BaseURL + method + "?" + string.Join("&", args.Select(a => a.name + "=" + Uri.EscapeDataString(Convert.ToString(a.value))));
                // A new client is made for each request and disposed once the reply has been read.
                using (var client = new HttpClient())
                {
                    // Only NewServiceReq and UpdateServiceReq pass a body, so only they POST, with
                    // the record serialized as UTF-8 JSON and no query arguments.
                    var response = body == null
                        ? await client.GetAsync(url)
                        : await client.PostAsync(url, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"));
                    // The body is read before the status check so that an error reply's text can
                    // go into the exception message, e.g. "GetTenantList: 500 " followed by the
                    // server's text.
                    string json = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                        throw new HttpRequestException(method + ": " + (int)response.StatusCode + " " + json);
                    // By default Json.NET leaves properties that are absent from the JSON at their
                    // defaults and ignores JSON properties that T lacks.
                    return JsonConvert.DeserializeObject<T>(json);
                }
            }
            catch (Exception ex)
            {
                // The alert is awaited, so the exception reaches the caller only after the user
                // dismisses it.
                await page.DisplayAlert("Error", ex.Message, "OK");
                // Rethrowing with throw keeps the original stack trace; callers catch it to undo
                // their own loading state.
                throw;
            }
        }
    }
}
