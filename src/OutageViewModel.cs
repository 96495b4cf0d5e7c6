/*
 * Builds the bindable News list by matching the entries of LoadingPage1.OutageList against
 * LoadingPage1.accounts.
 */
using System;
using System.Collections.ObjectModel;

using Xamarin.Forms;

using Xamarin.Essentials;

namespace ObroZa
{
    public class OutageViewModel
    {
        public OutageViewModel()
        {
            News = new ObservableCollection<OutageItem>();
            // Index i walks parallel lists in LoadingPage1, each of which must be at least as long
            // as accounts. Each OutageList entry equal to accounts[i] adds one item, so duplicate
            // entries add duplicate items.
            for (int i = 0; i <= LoadingPage1.accounts.Count - 1; i++)
            {
                foreach (var outageAccount in LoadingPage1.OutageList)
                {
                    if (outageAccount == LoadingPage1.accounts[i])
                    {
                        // "\r\n" puts each label on the line above its value.
                        News.Add(new OutageItem { Status = LoadingPage1.completePhoneNumberList[i],  AccountType = "Account Type" + "\r\n" + LoadingPage1.accountTypeList[i], Meter = "Meter Number" + "\r\n" + LoadingPage1.meterNumberList[i], AccountNumber = LoadingPage1.accounts[i], AccountAddress = LoadingPage1.completeAddressList[i], ServiceType = LoadingPage1.servicetypeList[i] });
                    }

                }
            }
           
        }
        public ObservableCollection<OutageItem> News { get; set; }

    }

}
