/*
 * Holds the display text for one language, chosen once when the object is built. The constructor
 * takes a language code: "1" fills every property with English text, and any other value fills the
 * same properties with Arabic text. Both branches assign all of the properties, so none is left
 * null. Callers read the properties afterwards, and all of them except PleaseWait can also be
 * reassigned from outside.
 */
using System;

namespace IMPClient.ViewModel
{
  /// <summary>
  /// One instance covers a single language; to switch language, build a new instance with the other
  /// code, since nothing here re-runs the selection.
  /// </summary>
  public   class txtClass
    {

        /*
         Common Text between Two langues
        */ 
        public string okBtn { get; set; }
        public string backlabel { get; set; }
     
        public string MainMenu { get; set; }
        
        public string share { get; set; }
        /// <summary>
        /// A property name need not match the text it holds; for example, Save is given "More.." in
        /// English and the matching Arabic word.
        /// </summary>
        public string Save { get; set; }
        public string SMS { get; set; }
        public string UserName { get; set; }
        public string Name { get; set; }
        public string CurrentVertion { get; set; }
        public string LastVist { get; set; }
      
        public string BanckName { get; set; }
        public string Tel { get; set; }
        public string Exit { get; set; }
        public string logout { get; set; }
        public string YesLabel { get; set; }
        public string NoLabel { get; set; }
        public string bodyMessage { get; set; }
        public string titleMessage { get; set; }
        public string sendBtn { get; set; }

        public string smsBody { get; set; }
        public string PDF { get; set; }
        public string QR { get; set; }
        public string Pranter { get; set; }
        public string valdite { get; set; }
        public string ConfirmTitle { get; set; }
        public string ConfirmPody { get; set; }
        public string welcomeLabel { get; set; }
        public string confirmOk { get; set; }
        public string ServicesMenu { get; set; }
        public string paymentawaitTitle { get; set; }
        public string paymentawaitBody { get; set; }
        public string sessionTitle { get; set; }
        public string sessionbody { get; set; }
        public string MessagefromPDF { get; set; }
        public string SendEmailLabel { get; set; }
        public string errTitle { get; set; }
        public string Reload { get; set; }
        public string ConFormation { get; set; }

        public string NoSelectedItem { get; set; }

        public string PhotoLabel { get; set; }

        /// <summary>
        /// The internal setter lets only code in the same assembly replace this text after
        /// construction, unlike the public setters above.
        /// </summary>
        public string PleaseWait { get; internal set; }

        /// <summary>
        /// langID is compared by calling Equals on it, so a null langID throws
        /// NullReferenceException before any property is set.
        /// </summary>
        public txtClass(string langID)
        {
            // This is an exact, case-sensitive match: "1" selects English, while "0", "2", " 1" or
            // an empty string all select the Arabic branch.
            if (langID.Equals("1"))
            {
                PleaseWait = "please wait";
                PhotoLabel="Take Photo";
                ConFormation = "Confirmation";
                Reload = "Reload";
             // errTitle is empty in both languages, so anything that shows it gets no title text.
             errTitle="";
                SendEmailLabel= "Email";
                MessagefromPDF = "has been send";
                sessionTitle= "Session Timeout";
                sessionbody = "Sorry .. your session has timeout .. Please login again";
                paymentawaitBody = "Please wait for the process to complete";
                paymentawaitTitle = "be careful !";
                ServicesMenu = "Services";
                ConfirmPody = "are you sure you want complete the process ?";
                ConfirmTitle = "Confirmation message";
                okBtn = "OK";
                confirmOk = "Confirm";
                valdite = "Please fill in all fields";
                backlabel = "Back";
                SMS = "Send SMS";
                share = "Share";
                // Some values keep trailing spaces (smsBody, MainMenu), which become part of any
                // text that is displayed or joined from them.
                smsBody = "SMS Is Sended ";
                Save = "More..";
                MainMenu = "Menu ";
                UserName = "Your user name :";
                LastVist = "Last Visit :";
                CurrentVertion = "Current version :";
                BanckName = "in our iMB application";
                Tel = "Your mobile number :";
                // Name is whitespace only in both branches (four spaces here, one in Arabic), so
                // it adds blank space rather than a word.
                Name = "    ";
                Exit = "Exit";
                logout = "Logout";
                YesLabel = "Yes";
                NoLabel = "No";
                titleMessage = "Note";
                sendBtn = "Send";
                QR = "QR";
                PDF = "Export To PDF";
                Pranter = "Printer";
                bodyMessage = "Are Sure you Want Exit?";
                welcomeLabel = "Welcome..";
                NoSelectedItem = "please select one of this choices";
            }
                else
            {

                // Values here are assigned in a different order than in the English branch. Order
                // does not matter, since each line sets a separate property, but a property added
                // to one branch must also be added here, or it stays null in that language.
                PleaseWait = "ارجوك انتظر";
                PhotoLabel = "اخذ صورة";
                ConFormation = "التأكيد";
                Reload = "إعادة تحميل";
                errTitle = "";
                SendEmailLabel = "البريد";
                MessagefromPDF = "تم ارساله";
                sessionTitle = "انتهاء مدة الجلسة";
                sessionbody = "عفواً .. إنتهت مدة الجلسة .. الرجاء الدخول مجدداً";
                paymentawaitBody = "من فضلك انتظر حتي تكتمل العملية ";
                paymentawaitTitle = "انتبه";
                confirmOk = "تاكيد";
                ConfirmPody = "هل تريد تأكيد إتمام العملية ؟";
                ConfirmTitle = "رسالة تأكيد";
                Pranter = "الطابعة";
                okBtn = "موافق";
                backlabel = "رجوع";
                SMS = "رسالة نصية";
                share = "مشاركة";
                Save = "المزيد..";
                smsBody = "تم ارسال الرسالة";
                MainMenu = "القائمة";
                UserName = "اسم المستخدم الخاص بك :";
                LastVist = "آخر زمن تمت فيه زيارة النظام هو :";
                CurrentVertion = "نسخة الحالية:";
                BanckName = "نظام الموبايل المصرفي الذكي";
                Tel = "رقم الموبايل الخاص بك هو : ";
                Name = " ";
                Exit = "خروج";
                logout = "تسجيل خروج";
                YesLabel = "نعم";
                NoLabel = "لا";
                titleMessage = "انتبه";
                sendBtn = "إرسال";
                bodyMessage = "هل تريد تسجيل خروج؟";
                QR = "باركود";
                PDF = "تصدير ";
                valdite = "من فضلك املأ كل الحقول";
                welcomeLabel = "مرحباً بك..";
                ServicesMenu = "الخدمات";
                NoSelectedItem = "يرجى اختيار واحد من هذه الخيارات";
            }
 
        }
      

    }
}
