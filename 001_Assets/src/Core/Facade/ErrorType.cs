/*
 * Groups error codes as string constants: fatal codes in the 100s, network and engine codes at 500
 * and 501, payment at 1000, chat at 10100 and 10101, and patch loading at 2000.
 */
namespace ZENLANIX
{
    public class ErrorType
    {
        public const string FATAL_ERROR = "100";
        public const string FATAL_ERROR_RECEIVE_DATA_HANDLE = "102";
        public const string FATAL_ERROR_BAD_JSON = "101";
        public const string FATAL_ERROR_BEFORE_DATA_HANDLE = "103";
        public const string FATAL_DECODE_FAILED = "104";
        public const string FATAL_ERROR_EMPTY_REPLY = "105";
        public const string NET_ERROR = "500";
        public const string UNITY_ERROR = "501";

        //支付相关
        public const string PAY_TYPE_GETLIST_ERROR = "1000";        //请求支付列表失败（网络异常）
        public const string PAY_TYPE_PRDLIST_EMPTY = "1000";         //支付列表为空   
        public const string PAY_VERIFY_EXCEPTION = "1000";          //校验异常

		//Chat
		public const string CHAT_INFO_NULL = "10100"; //获取所有聊天数据为空
		public const string CHAT_EXCEPTION = "10101"; //聊天数据解析异常

        #region 补丁相关
        
        /// <summary>
        /// Code reported when an over-the-air patch fails to load, kept in the patch region apart
        /// from the other groups.
        /// </summary>
        public const string OTA_LOADFAILED = "2000";
        #endregion
    }
}
