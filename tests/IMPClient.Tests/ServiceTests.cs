// The services after login: parameters, accounts, meters, inquiries, payments, the receipts and their buttons,
// photos, QR scans and the position sent with a transaction.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using IMPClient.Views.Authentication;
using IMPClient_V1._0;
using IMPClient_V1._0.Views.ExtraMenu;
using IMPClient_V1._0.Views.Login;
using IMPClient_V1._0.Views.Services;
using Xamarin.Forms;
using Xunit;

namespace IMPClient.Tests
{
    /// <summary>
    /// These tests walk the services after login and check the server's balances, bills and
    /// transactions after each step.
    /// </summary>
    public class ServiceTests : AppTest
    {
        const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/x8AAwMCAO+ip1sAAAAASUVORK5CYII=";

        /// <summary>
        /// Source text of every image on the top page, or null where an image has none.
        /// </summary>
        List<string> Icons() { return Ui.Get(() => All(Top).OfType<Image>().Select(i => i.Source?.ToString()).ToList()); }
        void Fill(string placeholder, string text) { var entry = On<Entry>(x => x.Placeholder == placeholder); Ui.Do(() => entry.Text = text); }
        /// <summary>
        /// This only works for StreamImageSource; any other source throws in the cast.
        /// </summary>
        static byte[] Bytes(ImageSource source) { var m = new MemoryStream(); ((StreamImageSource)source).Stream().CopyTo(m); return m.ToArray(); }

        /// <summary>
        /// The water bill costs 12.500 from account 10011 as transaction 5001. The later tests rely
        /// on the balance of 1237.500 and on that number.
        /// </summary>
        void PayTheWaterBill()
        {
            SignIn("ahmad", "1234");
            Choose("Bills"); Choose("Water bill"); Choose("Current 10011 (1250.000 JOD)");
            Ok(); Ui.Answer(true);
            Assert.IsType<ReceiptPage>(Top);
        }

        [Fact]
        public void PayingABillThroughParametersAccountAndInquiryMovesTheMoneyAndTheReceiptOffersItsQrAndAScreenshot()
        {
            SignIn("ahmad", "1234");
            Choose("Bills"); Choose("Electricity bill");
            Assert.IsType<FirstServiceParamaterPagae>(Top);
            Fill("Bill number", "20\"01");
            Ok();
            Assert.Equal("please select one of this choices", Ui.Answer(true).Message);  // nothing chosen in the list: told, nothing sent
            var picker = On<Picker>(x => true); Ui.Do(() => picker.SelectedIndex = 1);
            Ok();
            Choose("Current 10011 (1250.000 JOD)");
            Assert.Equal("No bill found for this reference", Ui.Answer(true).Message);   // the quote reaches the server as typed
            // Back returns to the parameter page, where the number is retyped without the quote.
            Tap(Find<Image>("backbtn"));
            Fill("Bill number", "2001");
            Ok();
            Choose("Current 10011 (1250.000 JOD)");
            Assert.IsType<InquiryPage>(Top);
            Assert.Contains("Service: Electricity bill", Shown());                          // the lines without the answer's code
            Assert.Contains("Amount: 35.250 JOD", Shown());
            var inquiry = Ui.Requests.Last(r => r.Contains("Inquiry.aspx/Inquiry"));         // the entered parameters, as JSON
            // A logged request is a prefix, a space, then the JSON body, so the body starts after
            // the first space.
            Assert.Equal("2001", System.Text.Json.JsonDocument.Parse(inquiry.Substring(inquiry.IndexOf(' ') + 1)).RootElement
                .GetProperty("Parameters")[0].GetProperty("ServiceParameters")[0].GetProperty("Ref").GetString());
            Ok();
            Assert.Equal("Confirm", Ui.Answer(true).Accept);
            Assert.IsType<ReceiptPage>(Top);
            Assert.Contains("Transaction No: 5001", Shown());
            Assert.Contains("Bill No: 2001", Shown());
            var bill = Server.Bills.Single(b => b.Ref == "2001");
            Assert.True(bill.Paid); Assert.Equal("5001", bill.PaidTxn);
            // 1250 − 35.25 = 1214.75.
            Assert.Equal(1214.75m, Server.Accounts.Single(a => a.Id == "10011").Balance);
            Assert.Contains(Server.Transactions, t => t.No == "5001" && t.Account == "10011" && t.Amount == -35.25m);
            // this receipt's buttons: its QR page, and sharing as an image (a screenshot file)
            Tap(Find<StackLayout>("QrButton"));
            // The QR text joins the service, the transaction and the CustomerID with "|".
            Assert.Contains("IMP|0102|5001|1001", Ui.Get(() => All(Top).OfType<WebView>().Single().PageText));
            // The QR page has a single button, and it leads back to the receipt.
            Ui.Do(() => All(Top).OfType<Button>().Single().SendClicked());
            Assert.IsType<ReceiptPage>(Top);
            IMPClient_V1._0.Droid.ScreenshotShareManager.Activity = new Android.App.Activity();
            Tap(Find<StackLayout>("ShareButton"));
            // Single() fails if another screenshot is left in the folder.
            var shot = Directory.GetFiles(Path.Combine(DeviceDir, "IMPClient"), "IMPClient*.jpg").Single();
            Assert.True(new FileInfo(shot).Length > 0);
            // Sharing runs asynchronously, so the test waits up to five seconds and reports any
            // errors.
            Assert.True(SpinWait.SpinUntil(() => Output.Contains("SHARE-IMAGE " + shot), 5000), "not shared: " + string.Join("; ", Ui.Errors));
            // An image share must not also send the text share.
            Assert.DoesNotContain("SHARE iDCP", Output);
        }

        [Fact]
        public void AServiceThatPaysRightAfterItsParametersAndAccountPaysTheEnteredBill()
        {
            Server.Services.Single(s => s.Key == "0102").Screen = "01010001000";     // parameters, account, then payment
            SignIn("ahmad", "1234");
            Choose("Bills"); Choose("Electricity bill");
            Fill("Bill number", "2001");
            var picker = On<Picker>(x => true); Ui.Do(() => picker.SelectedIndex = 1);
            Ok();
            Choose("Current 10011 (1250.000 JOD)");
            Assert.IsType<ReceiptPage>(Top);
            Assert.Contains("Bill No: 2001", Shown());
            Assert.True(Server.Bills.Single(b => b.Ref == "2001").Paid);
        }

        [Fact]
        public void ATransferTakesEveryParameterTypeAndTheSignatureAndPaysAfterConfirmation()
        {
            // Type "6" is a choice list. Values are "value*Arabic*English" entries separated by
            // "|".
            Server.Services.Single(s => s.Key == "0105").P2.Add(new ImpServer.Param { Type = "6", AR = "السرعة", EN = "Speed", Name = "Speed", HAR = "السرعة", HEN = "Speed", Values = "1*عادي*Normal|2*عاجل*Urgent" });
            SignIn("ahmad", "1234");
            Choose("Accounts"); Choose("Transfer"); Choose("Current 10011 (1250.000 JOD)");
            Assert.IsType<SecondInputParameters>(Top);
            var speed = On<Picker>(x => true); Ui.Do(() => speed.SelectedIndex = 1);      // a later list chosen does not cancel the missing Purpose
            Fill("To account", "10012"); Fill("Amount", "100");
            var date = On<DatePicker>(x => true); Ui.Do(() => date.Date = new DateTime(2024, 6, 1));
            var pad = On<SignaturePad.Forms.SignaturePadView>(x => true);
            // One stroke is drawn so the signature is not empty.
            Ui.Do(() => pad.AddStroke(new System.Drawing.PointF(2, 2), new System.Drawing.PointF(30, 20)));
            Ok();
            Assert.Equal("please select one of this choices", Ui.Answer(true).Message);  // no Purpose chosen: nothing is asked or sent
            // The refusal is the only alert; no confirmation opens.
            Assert.Null(Ui.OpenAlert);
            Press("Rent");
            Ok();
            Ui.Answer(false);                                                            // not confirmed: nothing moves
            Assert.IsType<SecondInputParameters>(Top);
            Assert.Equal(1250m, Server.Accounts.Single(a => a.Id == "10011").Balance);
            Ok(); Ui.Answer(true);
            Assert.IsType<ReceiptPage>(Top);
            var shown = Shown();
            Assert.Contains("To account: 10012 Savings", shown);
            // The value date is shown day first.
            Assert.Contains("Value date: 01/06/2024", shown);
            Assert.Contains("Purpose: Rent", shown);
            Assert.Contains("Signature", shown);                                         // lines with images: the signature drawn
            var image = On<Image>(i => i.Source is StreamImageSource);
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, Bytes(image.Source).Take(4));
            // 1250 − 100 = 1150, and account 10012 goes from 40 to 140.
            Assert.Equal(1150m, Server.Accounts.Single(a => a.Id == "10011").Balance);
            Assert.Equal(140m, Server.Accounts.Single(a => a.Id == "10012").Balance);
        }

        [Fact]
        public void PreInquiryListsTheOpenFinesThenTheEnteredFineIsInquiredAndAWrongOneIsTold()
        {
            SignIn("ahmad", "1234");
            Choose("Bills"); Choose("Traffic fines"); Choose("Current 10011 (1250.000 JOD)");
            Assert.IsType<PreInquiryPage>(Top);
            // Only the lines containing ":" are compared, in the order shown.
            Assert.Equal(new[] { "Outstanding: 2", "F301 Speeding: 15.000 JOD", "F302 Parking: 20.000 JOD" }, Shown().Where(s => s.Contains(":")));
            Ok();
            Fill("Fine number", "F999"); Ok();
            Assert.Equal("No bill found for this reference", Ui.Answer(true).Message);
            // A wrong fine keeps the page open so the number can be corrected.
            Assert.IsType<SecondInputParameters>(Top);
            Fill("Fine number", "F302"); Ok();
            Assert.IsType<InquiryPage>(Top);
            Assert.Contains("Bill No: F302", Shown());
            Assert.Contains("Amount: 20.000 JOD", Shown());
        }

        [Fact]
        public void TheMetersOfAServiceAreListedAndMeter011OpensItsSubMenu()
        {
            // Ten extra meters plus the two seeded ones make twelve tiles, and they must appear in
            // server order.
            var farm = Enumerable.Range(1, 10).Select(m => "Farm meter " + m).ToList();                // more than ten tiles
            Server.Meters.AddRange(farm.Select(m => new ImpServer.Meter { No = "F" + m, Service = "0103", Customer = "1001", EN = m, AR = m, Icon = "meter.png" }));
            SignIn("ahmad", "1234");
            Choose("Bills"); Choose("Meter top-up"); Choose("Current 10011 (1250.000 JOD)");
            Assert.IsType<ServicesAccountsPage>(Top);
            Assert.Equal(new[] { "Home meter", "Shop meters" }.Concat(farm), Shown().Where(s => s.Contains("meter")));
            Choose("Shop meters");
            Assert.IsType<SubMenuPage>(Top);
            Choose("Meter readings");
            Assert.Contains("1520 kWh", Ui.Get(() => All(Top).OfType<WebView>().Single().PageText));
        }

        [Theory]
        [InlineData("Accounts", null, "Branches", "0108", "Amman main, Irbid.")]                // screen key [8]
        [InlineData("Orders", "Cards", "Card request", "0211", "<option>Credit</option>")]      // [9], through the order sub-menu
        [InlineData("Orders", "Cheques", "Cheque book", "0221", "<option>50</option>")]         // [10]
        [InlineData(null, null, "Branches", "0108", "Amman main, Irbid.")]                      // from the side menu
        public void AWebServiceOpensItsPageWithTheCustomer(string menu, string order, string service, string id, string text)
        {
            SignIn("ahmad", "1234");
            if (menu != null) Choose(menu); else Tap(Find<Image>("OnpenMaster"));
            if (order != null) { Assert.IsType<ServicesAccountsPage>(Top); Choose(order); }
            Choose(service);
            Assert.IsType<WebViewPage>(Top);
            Assert.Contains(text, Ui.Get(() => All(Top).OfType<WebView>().Single().PageText));
            // The web page request must name the service chosen and the user.
            Assert.Contains(Ui.Requests, r => r.Contains("?ServiceID=" + id + "&Username=ahmad&"));   // the page of the service chosen
        }

        [Fact]
        public void ADirectPaymentFromTheSubMenuShowsTheListWithIcons()
        {
            SignIn("ahmad", "1234");
            int txns = Server.Transactions.Count;
            Choose("Accounts");
            // The server is stopped only after Accounts has opened, so only the summary request
            // fails.
            StopServer();
            Choose("Accounts summary");
            Assert.Equal("انتهاء مهلة الاتصال بالشبكة", Ui.Answer(true).Message);            // the failure is told
            StartServer();
            Choose("Accounts summary");
            Assert.IsType<ReceiptPage>(Top);
            Assert.Equal(new[] { "Current 10011: 1250.000 JOD", "Savings 10012: 40.000 JOD" }, Shown().Where(t => t.Contains("JOD")));
            Assert.Equal(2, Icons().Count(i => i == "account.png"));
            // The summary only reads, so no transaction is added.
            Assert.Equal(txns, Server.Transactions.Count);
        }

        [Fact]
        public void TheNotificationBellShowsTheCustomersNotificationsAndLatestMoves()
        {
            SignIn("ahmad", "1234");
            Assert.True(Find<StackLayout>("StackNotification").IsVisible);
            Tap(Find<StackLayout>("StackNotification"));
            Assert.IsType<ReceiptPage>(Top);
            var shown = Shown();
            Assert.Contains("Your card expires next month", shown);
            Assert.Contains("2024-04-28 Salary 900.000 JOD", shown);
            Assert.Contains("card.png", Icons());
        }

        [Fact]
        public void TheStatementTableShowsThisRunsPaymentInColumnsWeightedAsTheServerSays()
        {
            PayTheWaterBill();
            Tap(Find<Label>("MainMenuLabel"));
            Choose("Accounts"); Choose("Statement");
            // Only the table's build is measured. More than 100 MB allocated fails the test.
            long allocated = GC.GetTotalAllocatedBytes(true);
            Choose("Current 10011 (1237.500 JOD)");
            Assert.IsType<ReceiptPage>(Top);
            Assert.True(GC.GetTotalAllocatedBytes(true) - allocated < 100_000_000, "the table took too much memory");
            var shown = Shown();
            Assert.Contains("Water bill W1001", shown);
            Assert.Contains("-12.500", shown);
            // The width is set on the cell's parent view, not on the label.
            double Width(string cell) { var label = On<Label>(l => l.Text == cell); return Ui.Get(() => ((View)label.Parent).WidthRequest); }
            Assert.Equal(new[] { 36.0, 72, 108, 72, 72 }, new[] { "No", "Date", "Description", "Amount", "Balance" }.Select(Width));   // weights 12322 of 360
            // The statement receipt hides the share button.
            Assert.False(Find<StackLayout>("ShareButton").IsVisible);
        }

        [Fact]
        public void TheReceiptButtonsMakeThePdfMailItPrintItAndShareIt()
        {
            PayTheWaterBill();
            Assert.True(Find<Image>("CurrectIamge").IsVisible);
            Tap(Find<StackLayout>("Extrat"));
            // The PDF name is the user name, an underscore, then the transaction number.
            Assert.Equal("http://127.0.0.1:5080/PDF/Files/ahmad_5001.pdf", Ui.Opened.Single());
            Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(DeviceDir, "server", "PDF", "ahmad_5001.pdf")));
            Tap(Find<StackLayout>("SendEmail"));
            Assert.Equal("has been send", Ui.Answer(true).Message);
            // Exactly one mail must be in the outbox.
            Assert.Contains("To: ahmad@example.com", File.ReadAllText(Directory.GetFiles(Path.Combine(DeviceDir, "server", "outbox")).Single()));
            Tap(Find<StackLayout>("Pranter"));
            Assert.Contains("IMP Mobile Banking", File.ReadAllText(Path.Combine(DeviceDir, "printer.txt")));
            Assert.Contains("PRINT Bill No: W1001", Output);
            Tap(Find<StackLayout>("ShareButton"));
            // The text share is "iDCP Share: " followed by the receipt lines joined by newlines.
            Assert.Contains("SHARE iDCP Share: Transaction No: 5001\nService: Water bill", Output);
        }

        [Fact]
        public void APhotoTakenOrBrowsedReachesThePageAndTheChequeDeposit()
        {
            // The gallery picture is the camera bytes plus one zero byte, so every check shows
            // which picture is current. The last one chosen is the one sent.
            byte[] camera = Convert.FromBase64String(Png), gallery = camera.Concat(new byte[] { 0 }).ToArray();
            Directory.CreateDirectory(Path.Combine(DeviceDir, "DCIM")); File.WriteAllBytes(Path.Combine(DeviceDir, "DCIM", "camera.png"), camera);
            Directory.CreateDirectory(Path.Combine(DeviceDir, "Pictures")); File.WriteAllBytes(Path.Combine(DeviceDir, "Pictures", "gallery.png"), gallery);
            SignIn("ahmad", "1234");
            Choose("Orders"); Choose("Cheques"); Choose("Cheque deposit");
            Fill("Amount", "50"); Press("City Bank");
            Tap(Find<Label>("PhotoLabel"));
            Assert.IsType<TakePhotoPage>(Top);
            Click("TakePhoto");
            // App.Base64 always holds the latest photo, encoded.
            Assert.Equal(camera, Bytes(Find<Image>("Photo").Source)); Assert.Equal(Convert.ToBase64String(camera), App.Base64);
            Click("browse");
            Assert.Equal(gallery, Bytes(Find<Image>("Photo").Source)); Assert.Equal(Convert.ToBase64String(gallery), App.Base64);
            Ok();
            Assert.IsType<FirstServiceParamaterPagae>(Top);
            Ok();
            Fill("PIN", "1234"); Ok(); Ui.Answer(true);
            Assert.IsType<ReceiptPage>(Top);
            Assert.Contains("Cheque", Shown());
            Assert.Equal(gallery, Bytes(On<Image>(i => i.Source is StreamImageSource).Source));
            // The deposit adds 50 to 1250.
            Assert.Equal(1300m, Server.Accounts.Single(a => a.Id == "10011").Balance);
        }

        [Fact]
        public void AScannedQrCodeIsKeptThePageClosesAndTheBillIsPaidByIt()
        {
            SignIn("ahmad", "1234");
            Choose("Bills"); Choose("Scan a bill"); Choose("Current 10011 (1250.000 JOD)");
            Choose("Press here");
            var scan = Assert.IsType<CustomScanPage>(Top);
            var camera = (ZXing.Net.Mobile.Forms.ZXingScannerView)scan.Content;
            Ui.Do(() => { camera.SendScanResult("QR7001"); camera.SendScanResult("QR7001"); });   // the code stays in view for two frames
            // The code is kept once even though it is seen twice, and the scan page closes.
            Assert.Equal("QR7001", App.QrData);
            Assert.IsType<SecondInputParameters>(Top);
            Ok(); Ui.Answer(true);
            Assert.Contains("Bill No: QR7001", Shown());
            Assert.True(Server.Bills.Single(b => b.Ref == "QR7001").Paid);
            // 1250 − 1242.5 means the scanned bill was 7.500.
            Assert.Equal(1242.5m, Server.Accounts.Single(a => a.Id == "10011").Balance);
        }

        [Fact]
        public void SarasPositionIsSentWithHerTransaction()
        {
            SignIn("sara", "5678");
            Assert.Single(Server.Locations);                                             // the one sent at login
            Choose("الفواتير"); Choose("شحن العداد"); Choose("جاري 10021 (900.000 JOD)"); Choose("عداد المنزل");
            Fill("المبلغ", "25"); Ok(); Ui.Answer(true);
            Assert.IsType<ReceiptPage>(Top);
            // 900 − 25 = 875.
            Assert.Equal(875m, Server.Accounts.Single(a => a.Id == "10021").Balance);
            // A transaction sends a second position after the one sent at login.
            Assert.Equal(2, Server.Locations.Count);
            var sent = Server.Locations.Last();
            // the app writes the position in the user's culture: Arabic decimal separator for sara
            Assert.Equal(("sara", "31.95", "35.91"), (sent.UserName, sent.Latitude.Replace('\u066B', '.'), sent.Longitude.Replace('\u066B', '.')));
        }
    }
}
