// Stand-in for the IMP server: the data it loads from data.json and keeps in memory (users, menus, services, accounts, bills, ...).
using System.Collections.Generic;

namespace ImpServer
{
    public class ImpData
    {
        public string EncryptKey { get; set; } public string Version { get; set; } public string HeaderIcon { get; set; } public string LoginBackground { get; set; }
        public string ForgatePassword { get; set; } public string SaveUserName { get; set; } public string RegisterNewUser { get; set; }
        public string NotificationService { get; set; } public int NextTxn { get; set; } public List<HomeItem> Home { get; set; } = new();
        public List<Menu> Menus { get; set; } = new(); public List<Service> Services { get; set; } = new(); public List<User> Users { get; set; } = new();
        public List<Account> Accounts { get; set; } = new(); public List<Meter> Meters { get; set; } = new(); public List<Bill> Bills { get; set; } = new();
        public List<Txn> Transactions { get; set; } = new(); public List<Location> Locations { get; set; } = new();
        public Dictionary<string, string> Pages { get; set; } = new();
    }

    public class HomeItem { public string ID { get; set; } public string AR { get; set; } public string EN { get; set; } public string Icon { get; set; } public string IconUrl { get; set; } public string Key { get; set; } public string Key1 { get; set; } public string Key2 { get; set; } public string Url { get; set; } }

    public class Menu { public string Key { get; set; } public string Key2 { get; set; } public string AR { get; set; } public string EN { get; set; } public string Icon { get; set; } = "-"; public string IconUrl { get; set; } = "-1"; public string Parent { get; set; } }

    public class Service
    {
        public string Key { get; set; } public string Key2 { get; set; } = "-"; public string Screen { get; set; } public string Parent { get; set; }
        public string AR { get; set; } public string EN { get; set; } public string Icon { get; set; } = "-"; public string IconUrl { get; set; } = "-1";
        public string Kind { get; set; } public int QR { get; set; } public int FP { get; set; } public int Photo { get; set; } public string Receipt { get; set; } = "";
        public string Weights { get; set; } = ""; public List<Param> P1 { get; set; } = new(); public List<Param> P2 { get; set; } = new();
    }

    public class Param { public string Type { get; set; } public string AR { get; set; } public string EN { get; set; } public string Name { get; set; } public string HAR { get; set; } public string HEN { get; set; } public string Values { get; set; } = ""; }

    public class User
    {
        public string Username { get; set; } public string Password { get; set; } public bool Expired { get; set; } public string FullName { get; set; }
        public string Mobile { get; set; } public string Email { get; set; } public string CustomerID { get; set; } public string LangID { get; set; }
        public string ServerKey { get; set; } = "0"; public string LocAtLogin { get; set; } = "0"; public string LocAtTransaction { get; set; } = "0";
        public string LocTimer { get; set; } = "0"; public string Minutes { get; set; } = "0"; public string LastVisit { get; set; } public string UserImage { get; set; }
        public string DefaultService { get; set; } = "-1"; public string DefaultUrl { get; set; } = "-1"; public List<string> Notifications { get; set; } = new();
        public List<string> LastReceipt { get; set; } public string LastTxn { get; set; }
    }

    public class Account { public string Id { get; set; } public string Customer { get; set; } public string EN { get; set; } public string AR { get; set; } public string Icon { get; set; } public decimal Balance { get; set; } }

    public class Meter { public string No { get; set; } public string Service { get; set; } public string Customer { get; set; } public string EN { get; set; } public string AR { get; set; } public string Icon { get; set; } }

    public class Bill { public string Ref { get; set; } public string Service { get; set; } public string Customer { get; set; } public decimal Amount { get; set; } public string EN { get; set; } public string AR { get; set; } public bool Paid { get; set; } public string PaidTxn { get; set; } }

    public class Txn { public string No { get; set; } public string Account { get; set; } public string Date { get; set; } public string EN { get; set; } public string AR { get; set; } public decimal Amount { get; set; } public decimal Balance { get; set; } }

    public class Location { public string UserName { get; set; } public string FullName { get; set; } public string Longitude { get; set; } public string Latitude { get; set; } public string Time { get; set; } public string Tel { get; set; } public string LocationFrom { get; set; } public string TransactionID { get; set; } }
}
