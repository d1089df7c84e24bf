using System.Collections.Generic;

namespace TALNEVEX.Mobile.Core.Models
{
    public class BaseResponseModel
    {
        /// <summary>
        /// 出错消息
        /// </summary>
        public IList<string> Messages { set; get; }
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool? Success { set; get; }
        /// <summary>
        /// 处理返回结果
        /// </summary>
        public ReturnCodes ReturnCode { set; get; }

        public BaseResponseModel()
        {
            ReturnCode = ReturnCodes.Success;
            Messages = new List<string>();
        }

        public static BaseResponseModel Build(ReturnCodes? returnCode = null)
        {
            return new BaseResponseModel()
            {
                ReturnCode = returnCode ?? ReturnCodes.Success,
            };
        }
    }
}

namespace TALNEVEX.Mobile.Core
{
    public enum ReturnCodes
    {
        /// <summary>
        /// 通过了
        /// </summary>
        Success = -1,
        /// <summary>
        /// 数据库错误
        /// </summary>
        DatabaseError = -2,
        /// <summary>
        /// 服务器错误
        /// </summary>
        ServerError = -3,
        /// <summary>
        /// The sign-up case is ready and its access code was made; there is no mobile session to
        /// continue, so the user logs in again with the new code.
        /// </summary>
        NoMobileSession = -4,
    }
}
