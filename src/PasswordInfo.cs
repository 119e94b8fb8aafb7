namespace War3
{
    /// <summary>
    /// 密码类
    /// </summary>
    public class PasswordInfo
    {
        /// <summary>
        /// 密码
        /// </summary>
        public string Password
        {
            get;
            set;
        }
        /// <summary>
        /// 函数名
        /// </summary>
        public string functionNmae
        {
            get;
            set;
        }

    }
}
