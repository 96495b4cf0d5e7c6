/*
 * Holds the display strings for one account with an outage; OutageViewModel builds and lists these
 * items.
 */
namespace ObroZa
{
    public class OutageItem
    {
        public string Status { get; set; }
        public string AccountType { get; set; }

        public string Meter { get; set; }
        public string AccountAddress { get; set; }
        public string AccountNumber { get; set; }

        public string ServiceType { get; set; }

    }
}
