/*
 * Holds the app's ad and service identifier strings as public static fields. Each is marked
 * XmlIgnore, so XML serialization of AppID skips it.
 */
using System.Xml.Serialization;

namespace ProPresenter
{
    [XmlTypeAttribute("AppID")]
    public class AppID
    {
        [XmlIgnore]
        public static string ApplicationID = "YOUR_ADMOB_APP_ID";

        [XmlIgnore]
        public static string ADUnitID = "YOUR_ADMOB_AD_UNIT_ID";

        [XmlIgnore]
        public static string ADTestUnitID = "YOUR_ADMOB_TEST_AD_UNIT_ID";

        [XmlIgnore]
        public static string AppCenterID = "YOUR_APPCENTER_APP_SECRET";
    }
}
