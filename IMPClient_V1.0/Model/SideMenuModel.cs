namespace IMPClient_V1._0.Model
{
    public class SideMenuModel
    {
        public string MenuID { get; set; }
        public string ServieID { get; set; }
        public string IconIamge { get; set; }
        public string IconPath { get; set; }
    }
}
