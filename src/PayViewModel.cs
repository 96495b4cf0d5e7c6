/*
 * Builds an observable list of PayItem rows from parallel static lists on LoadingPage1, one row
 * for each entry in accounts. The rows are copied once in the constructor, so later changes to
 * those lists do not reach News.
 */
using System;
using System.Collections.ObjectModel;
using ObroZa.Helpers;
using Xamarin.Essentials;

namespace ObroZa
{
    public class PayItem
    {
        public string Status { get; set; }
        public string AccountType { get; set; }
        public string Meter { get; set; }

        public string AccountAddress { get; set; }
        public string AccountNumber { get; set; }
        public string ServiceType { get; set; }
    }
    public class PayViewModel
    {

        public PayViewModel()
        {
            News = new ObservableCollection<PayItem>();
            // Index i runs from 0 to accounts.Count - 1, so each other list must have at least as
            // many entries or indexing throws.
            for (int i = 0; i <= LoadingPage1.accounts.Count - 1; i++)
            {


                // Labels are joined with CRLF, so meter "123" becomes "Meter Number\r\n123" and
                // shows on two lines; Status is filled from completePhoneNumberList.
                News.Add(new PayItem
                {
                    Status = LoadingPage1.completePhoneNumberList[i],
                    AccountType = "Account Type\r\n" + LoadingPage1.accountTypeList[i],
                    Meter = "Meter Number\r\n" + LoadingPage1.meterNumberList[i],

                    AccountNumber = LoadingPage1.accounts[i],
                    AccountAddress = LoadingPage1.completeAddressList[i],
                    ServiceType = LoadingPage1.servicetypeList[i]
                });


            }





        }

        public ObservableCollection<PayItem> News { get; set; }
    }
}
