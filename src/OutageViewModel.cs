using System;
using System.Collections.ObjectModel;

using Xamarin.Forms;

using Xamarin.Essentials;

namespace ObroZa
{
    public class OutageViewModel
    {
        /// <summary>
        /// Builds one row for each time an account number in LoadingPage1.accounts matches an entry
        /// in OutageList. Duplicates in OutageList give duplicate rows.
        /// </summary>
        public OutageViewModel()
        {
            News = new ObservableCollection<OutageItem>();
            // Index i is also used to read the phone, type, meter, address and service lists, so
            // those lists must stay the same order and at least as long as accounts.
            for (int i = 0; i <= LoadingPage1.accounts.Count - 1; i++)
            {
                foreach (var color in LoadingPage1.OutageList)
                {
                    if (color == LoadingPage1.accounts[i])
                    {
                        // Status holds the phone number at i. A "\r\n" separates each label from
                        // its value, for example "Meter Number\r\n42".
                        News.Add(new OutageItem { Status = LoadingPage1.completePhoneNumberList[i].ToString(),  AccountType = "Account Type" + "\r\n" + LoadingPage1.accountTypeList[i].ToString(), Meter = "Meter Number" + "\r\n" + LoadingPage1.meterNumberList[i].ToString(), AccountNumber = LoadingPage1.accounts[i].ToString(), AccountAddress = LoadingPage1.completeAddressList[i].ToString(), ServiceType = LoadingPage1.servicetypeList[i].ToString() });
                    }

                }
            }
           
        }
        public ObservableCollection<OutageItem> News { get; set; }

    }

}
