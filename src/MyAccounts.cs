/*
 * Two property bags that hold per-account display data for bound views, with no behaviour of their
 * own; callers fill every value. AccountItemA adds contact fields, a Microcharts chart, a text
 * colour and visibility flags to the fields the two classes share.
 */
using Xamarin.Forms;

namespace ObroZa
{
    /// <summary>
    /// Its first thirteen properties match AccountItemB in name and type, but no inheritance links
    /// the two, so a change to a shared field must be made in both.
    /// </summary>
    public class AccountItemA
    {
        public string Status { get; set; }
        public string AccountType { get; set; }
        public string Meter { get; set; }
        public string AccountAddress { get; set; }
        public string AccountNumber { get; set; }
        public string ServiceType { get; set; }
        public string StatusText { get; set; }
        public string StatusAmount { get; set; }
        /// <summary>
        /// Dates and amounts are kept as preformatted strings, so no date comparison or arithmetic
        /// is done on them here.
        /// </summary>
        public string DueDate { get; set; }
        public string TotalDue { get; set; }
        public string PastDue { get; set; }
        public string CutDate { get; set; }
        public bool BillEnabled { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
        public string MinPayment { get; set; }
        /// <summary>
        /// ChartData and ChartVisible are separate settings; nothing here keeps the flag in step
        /// with whether a chart is set.
        /// </summary>
        public Microcharts.Chart ChartData { get; set; }
        public bool ChartVisible { get; set; }
        public Color TextColors { get; set; }
        public bool ImageVisible { get; set; }
        public bool BillVisible { get; set; }
        public bool MinVisible { get; set; }

    }
    public class AccountItemB
    {
        public string Status { get; set; }
        public string AccountType { get; set; }
        public string Meter { get; set; }
        public string AccountAddress { get; set; }
        public string AccountNumber { get; set; }
        public string ServiceType { get; set; }
        public string StatusText { get; set; }
        public string StatusAmount { get; set; }
        public string DueDate { get; set; }
        public string TotalDue { get; set; }
        public string PastDue { get; set; }
        public string CutDate { get; set; }
        public bool BillEnabled { get; set; }


    }


}
