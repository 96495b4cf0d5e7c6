/*
 * Collects the billing name, address, phone and email for a payment and then opens PayNow3. When
 * the page is created it checks secure storage: with no saved billing first name it offers the
 * active account's address from the LoadingPage1 lists, and otherwise it offers the saved billing
 * address, which can also be deleted. If the user declines, the entry table is shown and OnNext
 * validates the typed fields. Every route copies the chosen values into the static properties
 * below and can save them under the "B…" storage keys read by OnAddressCheck.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ObroZa.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ObroZa {
    public partial class PayNow2 : ContentPage {
        public string l;
        public bool VisibleEntry {
            get;
            set;
        }

        /// <summary>
        /// The billing fields are static, so values set here outlive this page instance and are
        /// shared by all of its instances.
        /// </summary>
        public static string FirstName {
            get;
            set;
        }

        public static string LastName {
            get;
            set;
        }

        public static string BillingAddress {
            get;
            set;
        }

        public static string City {
            get;
            set;
        }

        public static string State {
            get;
            set;
        }

        public static string Zip {
            get;
            set;
        }

        public static string Phone {
            get;
            set;
        }

        public static string Email {
            get;
            set;
        }

        public int StateIndex {
            get;
            set;
        }

        /// <summary>
        /// Reads Helpers.VarCode.States on every access and returns that same list.
        /// </summary>
        public System.Collections.Generic.List<string> States => Helpers.VarCode.States;

        public string appid { get; set; }

        public bool result { get; set; }

        public string UserName { get; set; }

        public PayNow2() {
            InitializeComponent();

			// UpdateInfo is async void and is not awaited, so UserName may still be unset when the
			// constructor finishes.
			UpdateInfo();

			// The lambda is queued on the main thread, so the stored billing name is read after
			// the constructor has run, including the BindingContext assignment. An empty or
			// missing "BFirstName" is treated as no saved address, whatever the other "B…" keys
			// hold.
			Device.BeginInvokeOnMainThread(async () =>
			{
				if (string.IsNullOrEmpty(await SecureStorage.GetAsync("BFirstName")))
				{
					VisibleEntry = true;
					Table.IsVisible = true;
					AddressInfo();
				}
                else
				{
					VisibleEntry = false;
					Table.IsVisible = false;
					OnAddressCheck();
				}
			});
			BindingContext = this;
		}

		private async void UpdateInfo()
		{
			UserName = (await SecureStorage.GetAsync("UserName"));
		}

		async void OnMenu(object sender, EventArgs e)
		{
			((Application.Current.MainPage as NavigationPage).CurrentPage as FlyoutPage).IsPresented = true;
		}

		/// <summary>
		/// The three loops match LoadingPage1.accounts against the "Identifier0" value and use the
		/// same index n in the parallel name, address, city, state, zip and phone lists, so those
		/// lists must be at least as long as accounts.
		/// </summary>
		private async void AddressInfo()
		{
			Device.BeginInvokeOnMainThread(async () =>

			{
				string accountAddress = null;

				// Every account equal to "Identifier0" overwrites accountAddress, so the last match
				// wins; with no match it stays null and the prompt shows only the question.
				for (int n = 0; n <= LoadingPage1.accounts.Count - 1; n++)
				{
					var selectedAccount = await SecureStorage.GetAsync("Identifier0");
					if (LoadingPage1.accounts[n] == selectedAccount)
					{
						// Substring(0, 5) keeps only the first five characters of the zip, so
						// "123456789" shows as "12345"; a zip shorter than five characters throws
						// ArgumentOutOfRangeException.
						accountAddress = Environment.NewLine
						+ Environment.NewLine + LoadingPage1.FirstNameList[n] + " " + LoadingPage1.LastNameList[n]
						+ Environment.NewLine + LoadingPage1.completeBillAddressList[n]
						+ Environment.NewLine + LoadingPage1.BillCityList[n] + ", " + LoadingPage1.BillStateList[n]
						+ " " + LoadingPage1.BillZipList[n].Substring(0, 5)
						+ Environment.NewLine + LoadingPage1.HomePhoneList[n];
					}
				}

				if (await DisplayAlert("Billing Information", "Would you like to use the following billing address for this transaction?" + accountAddress, "Yes", "No"))
				{
					// Both answers load the same account values into the static properties; only
					// Yes also writes them to the eight "B…" keys that the constructor and
					// OnAddressCheck read later.
					if (await DisplayAlert("Save Information", "Would you like to save this billing address for future payments?", "Yes", "No"))
                    {
						for (int n = 0; n <= LoadingPage1.accounts.Count - 1; n++)
						{
							var selectedAccount = await SecureStorage.GetAsync("Identifier0");
							if (LoadingPage1.accounts[n] == selectedAccount)
							{
								FirstName = LoadingPage1.FirstNameList[n];
								LastName = LoadingPage1.LastNameList[n];
								BillingAddress = LoadingPage1.completeBillAddressList[n];
								City = LoadingPage1.BillCityList[n];
								State = LoadingPage1.BillStateList[n];
								Zip = LoadingPage1.BillZipList[n].Substring(0, 5);
								Phone = LoadingPage1.HomePhoneList[n];
								// Email comes from the stored login name, not from the account
								// lists.
								Email = await SecureStorage.GetAsync("UserName");

								await SecureStorage.SetAsync("BFirstName", FirstName);
								await SecureStorage.SetAsync("BLastName", LastName);
								await SecureStorage.SetAsync("BAddress", BillingAddress);
								await SecureStorage.SetAsync("BCity", City);
								await SecureStorage.SetAsync("BState", State);
								await SecureStorage.SetAsync("BZip", Zip);
								await SecureStorage.SetAsync("BPhone", Phone);
								await SecureStorage.SetAsync("BEmail", Email);
								await Navigation.PushAsync(new PayNow3(), false);

							}
						}
					}
					else
                    {
						for (int n = 0; n <= LoadingPage1.accounts.Count - 1; n++)
						{
							var selectedAccount = await SecureStorage.GetAsync("Identifier0");
							if (LoadingPage1.accounts[n] == selectedAccount)
							{
								FirstName = LoadingPage1.FirstNameList[n];
								LastName = LoadingPage1.LastNameList[n];
								BillingAddress = LoadingPage1.completeBillAddressList[n];
								City = LoadingPage1.BillCityList[n];
								State = LoadingPage1.BillStateList[n];
								Zip = LoadingPage1.BillZipList[n].Substring(0, 5);
								Phone = LoadingPage1.HomePhoneList[n];
								Email = await SecureStorage.GetAsync("UserName");

								await Navigation.PushAsync(new PayNow3(), false);

							}
						}
					}
				}
				else
                {
					// Declining the offered address shows the entry table so OnNext can take typed
					// values instead.
					VisibleEntry = true;
					Table.IsVisible = true;
				}
			});
		}

		private async void OnAddressCheck()
		{
			Device.BeginInvokeOnMainThread(async () =>

			{
				var BFN = await SecureStorage.GetAsync("BFirstName");
				var BLN = await SecureStorage.GetAsync("BLastName");
				var BAd = await SecureStorage.GetAsync("BAddress");
				var BCi = await SecureStorage.GetAsync("BCity");
				var BSt = await SecureStorage.GetAsync("BState");
				var BZp = await SecureStorage.GetAsync("BZip");
				var BPh = await SecureStorage.GetAsync("BPhone");

				// A missing key appears as an empty gap in the prompt.
				string InfoFound = Environment.NewLine
					+ Environment.NewLine + BFN + " " + BLN
					+ Environment.NewLine + BAd
					+ Environment.NewLine + BCi + ", " + BSt + " " + BZp
					+ Environment.NewLine + BPh;

				// Yes reloads every field from storage, including "BEmail", which the prompt above
				// does not show.
				if (await DisplayAlert("Billing Information", "Would you like to use the following saved billing address for this transaction?" + InfoFound, "Yes", "No"))
                {
					FirstName = await SecureStorage.GetAsync("BFirstName");
					LastName = await SecureStorage.GetAsync("BLastName");
					BillingAddress = await SecureStorage.GetAsync("BAddress");
					City = await SecureStorage.GetAsync("BCity");
					State = await SecureStorage.GetAsync("BState");
					Zip = await SecureStorage.GetAsync("BZip");
					Phone = await SecureStorage.GetAsync("BPhone");
					Email = await SecureStorage.GetAsync("BEmail");

					await Navigation.PushAsync(new PayNow3(), false);
				}
				else if (await DisplayAlert("Billing Information", "Would you like to delete the following saved billing address for this transaction?" + InfoFound, "Yes", "No"))
                {
					// Removing all eight keys makes the next PayNow2 take the AddressInfo route,
					// because "BFirstName" is then missing.
					SecureStorage.Remove("BFirstName");
					SecureStorage.Remove("BLastName");
					SecureStorage.Remove("BAddress");
					SecureStorage.Remove("BCity");
					SecureStorage.Remove("BState");
					SecureStorage.Remove("BZip");
					SecureStorage.Remove("BPhone");
					SecureStorage.Remove("BEmail");

					VisibleEntry = true;
					Table.IsVisible = true;
				}
				else
				{
					// Declining both questions keeps the saved keys but still lets the user type a
					// new address.
					VisibleEntry = true;
					Table.IsVisible = true;
				}
			});
		}

		void OnPickerSelectedIndexChanged(object sender, EventArgs e)
		{
			var picker = (Picker)sender;
			StateIndex = picker.SelectedIndex;

			// SelectedIndex is -1 when nothing is selected; State then keeps its previous value.
			if (StateIndex != -1)
			{
				State = picker.Items[StateIndex];
			}
		}

		private async void OnCancel(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new MenuPage(), false);
			// ToList takes a snapshot, so removing pages does not change the sequence being looped
			// over.
			foreach (var page in Navigation.NavigationStack.ToList())
			{
				Navigation.RemovePage(page);
			}
		}

		void OnYesSwitchToggled(object sender, ToggledEventArgs args)
        {
			var isToggled = args.Value;
		}

		void OnNoSwitchToggled(object sender, ToggledEventArgs args)
		{
			var isToggled = args.Value;
		}

		/// <summary>
		/// Checks run in order and stop at the first failure, but each field that passed has
		/// already been copied into its static property. State is never read from an entry here;
		/// only the picker handler sets it.
		/// </summary>
		private async void OnNext(object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty(FirstName2.Text))
			{
				await DisplayAlert("Error", "Please make sure that you entered the First Name located your credit card.", "Ok");
				return;
			}
			FirstName = FirstName2.Text;

			if (string.IsNullOrEmpty(LastName2.Text))
			{
				await DisplayAlert("Error", "Please make sure that you entered the Last Name located your credit card.", "Ok");
				return;
			}
			LastName = LastName2.Text;

			if (string.IsNullOrEmpty(BillingAddress2.Text))
			{
				await DisplayAlert("Error", "Please make sure that you entered the billing address associated with your credit card.", "Ok");
				return;
			}
			BillingAddress = BillingAddress2.Text; 

			if (string.IsNullOrEmpty(City2.Text))
			{
				await DisplayAlert("Error", "Please make sure that you entered the city associated with your credit card.", "Ok");
				return;
			}
			City = City2.Text;

			// Any one or two character state passes, and so does a value left over from an earlier
			// selection or a loaded address.
			if (string.IsNullOrEmpty(State) || State.Length >= 3)
			{
				await DisplayAlert("Error", "Please make sure that you entered the two letter state postal code associated with your credit card.", "Ok");
				return;
			}

			if (string.IsNullOrEmpty(Zip2.Text))
			{
				await DisplayAlert("Error", "Please make sure that you entered the zip code associated with your credit card.", "Ok");
				return;
			}
			// A five character zip is kept whole, six or more are cut to five (for example
			// "12345-6789" becomes "12345"), and one to four characters fail in the last branch.
			if (Zip2.Text.Length == 5)
			{
				Zip = Zip2.Text;

			}
			else if (Zip2.Text.Length >= 6)
			{
				Zip = Zip2.Text.Substring(0, 5);
			}
			else if (Zip2.Text.Length <= 5)
			{
				await DisplayAlert("Error", "Please make sure that you entered the zip code associated with your credit card.", "Ok");
				return;
			}


			// Only the length is checked, so any ten characters are accepted, such as
			// "5551234567".
			if (string.IsNullOrEmpty(Phone2.Text) || Phone2.Text.Length != 10)
			{
				await DisplayAlert("Error", "Please make sure that you entered the 10 digit phone number associated with your credit card.", "Ok");
				return;
			}
			Phone = Phone2.Text;

			Email = await SecureStorage.GetAsync("UserName");

			// Both answers open PayNow3 with the static fields already set; Yes also saves them to
			// storage first.
			if (await DisplayAlert("Save Information", "Would you like to save this billing address for future payments?", "Yes", "No"))
			{
				await SecureStorage.SetAsync("BFirstName", FirstName);
				await SecureStorage.SetAsync("BLastName", LastName);
				await SecureStorage.SetAsync("BAddress", BillingAddress);
				await SecureStorage.SetAsync("BCity", City);
				await SecureStorage.SetAsync("BState", State);
				await SecureStorage.SetAsync("BZip", Zip);
				await SecureStorage.SetAsync("BPhone", Phone);
				await SecureStorage.SetAsync("BEmail", Email);

				await Navigation.PushAsync(new PayNow3(), false);
			}
			else
            {
				await Navigation.PushAsync(new PayNow3(), false);

			}


		}

		private async void OnBack(object sender, EventArgs e)
		{
			await Navigation.PopAsync(false);
		}

		private async void OnCall(object sender, EventArgs e)
		{
			// The weekday and 8:00 to 17:00 window choose among three branches, but each one sets
			// "DialogEnabled" to "1" and opens VarCode.ContactNumber, so a Saturday call and a
			// Tuesday 10:00 call end the same way.
			var day = DateTime.Today.DayOfWeek;

			if (day == System.DayOfWeek.Monday || day == System.DayOfWeek.Tuesday || day == System.DayOfWeek.Wednesday || day == System.DayOfWeek.Thursday || day == System.DayOfWeek.Friday)
			{
				TimeSpan start = new TimeSpan(8, 0, 0); //8 o'clock
				TimeSpan end = new TimeSpan(17, 0, 0); //17 o'clock
				TimeSpan now = DateTime.Now.TimeOfDay;

				if ((now > start) && (now < end))
				{
					await SecureStorage.SetAsync("DialogEnabled", "1");
					await Launcher.TryOpenAsync(VarCode.ContactNumber);
				}
				else
				{
					await SecureStorage.SetAsync("DialogEnabled", "1");
					await Launcher.TryOpenAsync(VarCode.ContactNumber);
				}
			}
			else
			{
				await SecureStorage.SetAsync("DialogEnabled", "1");
				await Launcher.TryOpenAsync(VarCode.ContactNumber);
			}
		}

		private async void OnContact(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new EmailPage(), false);
		}

		private async void OnHome(object sender, EventArgs e)
		{
			// Pushes the menu first and then clears the stack from a snapshot, in the same way as
			// OnCancel.
			await Navigation.PushAsync(new MenuPage(), false);
			foreach (var page in Navigation.NavigationStack.ToList())
			{
				Navigation.RemovePage(page);
			}
		}

		/// <summary>
		/// Declares a single LaunchApp method that takes a URI string and returns a
		/// Task&lt;bool&gt;.
		/// </summary>
		public interface IAppHandler
		{
			Task<bool> LaunchApp(string uri);
		}
	}
}
