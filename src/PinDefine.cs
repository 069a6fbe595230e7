/*
 * Holds shared constants and static settings: the base registry key, page addresses, option menu
 * item names, print action names, log naming values, a static host interface reference and two
 * lookup arrays.
 */
namespace PinPrintCom
{
    public static class PinDefine
    {
        /// <summary>
        /// Base registry key used with the registry helper for license and user values. The usage
        /// model appends the assembly name to it for values kept per version.
        /// </summary>
        public const string APP_REG_KEY = "Software\\QuavoVio\\PinPrint";
        public const string PRINT_DATA_DIR = "PinPrintData";
        public const string MACRO_FILE_NAME = "PinFont.xls";
        public const string USERS_GUIDE = "usersguide.pdf";
        public const string WEB_PAGE = "http://www.vendor.example/pittari/";
        public const string SUPPORT_PAGE = "http://www.vendor.example/pittari/modules/inquirysp1/";
        public const string SD_PAGE = "http://www.vendor.example/pittari/modules/tinyd0/index.php?id=3";
        public const string REG_USER_PAGE = "http://www.vendor.example/pittari/modules/inquirysp2/";

        public const string OPT_MENU_OPTION = "mniOption";
        public const string OPT_MENU_HELP = "mniHelp";
        public const string OPT_MENU_HP = "mniHp";
        public const string OPT_MENU_SUPORT = "mniSuport";
        public const string OPT_MENU_REGUSER = "mniRegUser";
        public const string OPT_MENU_BUYSD = "mniBuySD";
        public const string OPT_MENU_VERSION = "mniVersion";
        public const string OPT_MENU_SHOWLOG = "mniShowLog";

        public const string PIN_PRINT = "Print";
        public const string PIN_PREVIEW = "Preview";
        public const string PIN_SHOW = "Show";

        public const string LOGFILE_FORMAT = "yyyyMMdd";
        public const string LOG_EXT = ".log";
        /// <summary>
        /// Excel本体へのインターフェイス
        /// </summary>
        public static IPinAddIn AddIn;
        /// <summary>
        /// カスタム倍率
        /// </summary>
        public static double[] CustomRate = { 0.95, 0.96, 0.97, 0.98, 0.99, 1.0, 1.01, 1.02, 1.03, 1.04, 1.05 };
        /// <summary>
        /// 2007からの拡張子
        /// </summary>
        public static string[] ExtXls2007 = { ".xlsx", ".xlsm", ".xltx", ".xltm", ".xlsb" };
    }
}
