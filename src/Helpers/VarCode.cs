using System.Collections.Generic;

namespace ObroZa.Helpers
{
    /// <summary>
    /// The app's settings: the cooperative's names, phone number and service addresses.
    /// </summary>
    public static class VarCode
    {
        // The account service, the config service and the account portal (the session GUID and
        // "&accountno=" are appended to AccountURL).
        public static string AppUrl { get; set; } = "http://localhost:5080/ats";
        public static string FireUrl { get; set; } = "http://localhost:5080/fire";
        public static string AccountURL { get; set; } = "http://localhost:5080/portal?session=";

        // The keys of the cooperative's entry in the config service's UtilityList answer.
        public static string CoopState = "KS";
        public static string CoopTitle = "PrairieValley";

        public static string UtilityName = "Prairie Valley Electric Cooperative";
        public static string AppName = "Prairie Valley Mobile";
        public static string ContactNumber = "tel:+15555550100";

        public static List<string> States = new List<string>
        {
            "AL", "AK", "AZ", "AR", "CA", "CO", "CT", "DE", "DC", "FL", "GA", "HI", "ID", "IL", "IN", "IA",
            "KS", "KY", "LA", "ME", "MD", "MA", "MI", "MN", "MS", "MO", "MT", "NE", "NV", "NH", "NJ", "NM",
            "NY", "NC", "ND", "OH", "OK", "OR", "PA", "RI", "SC", "SD", "TN", "TX", "UT", "VT", "VA", "WA",
            "WV", "WI", "WY"
        };

        // Service-order types and their ids, in the same order.
        public static List<string> SOLabel = new List<string>
        {
            "Billing Question", "Meter Problem", "Street Light Out", "Tree Trimming", "Other"
        };
        public static List<string> SOIDList = new List<string> { "11", "12", "13", "14", "15" };
    }
}
