using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Forms = Xamarin.Forms;
using Xamarin.Essentials;

namespace ObroZa
{
    public class NewsItem
    {
        public string Header { get; set; }
        public string Text { get; set; }
    }
    #region News Feed Viewmodel
    public class NewsViewModel
    {
        public string UserName { get; set; }
        public NewsViewModel()
        {
            UpdateInfo();
            News = new ObservableCollection<NewsItem>();
            // call the dictionary from LoadingPage1 and create a new item for each value in the dictionary
            foreach (KeyValuePair<string, string> pair in LoadingPage1.dict)
            {
                News.Add(new NewsItem { Header = pair.Key, Text = pair.Value });
            }
            //reverse the order of the news feed objects so the newest shows up first
            News = new ObservableCollection<NewsItem>(News.Reverse());
        }

        public ObservableCollection<NewsItem> News { get; set; }

        private async void UpdateInfo()
        {
            UserName = await SecureStorage.GetAsync("UserName");
        }
    }
    #endregion


}
