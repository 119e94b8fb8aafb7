namespace War3
{
    /// <summary>
    /// 地图配置
    /// </summary>
    public struct W3iInfo
    {
        /// <summary>
        /// 地图名
        /// </summary>
        public string Name
        {
            get;
            set;
        }
        /// <summary>
        /// 建议玩家
        /// </summary>
        public string SuggestedPlayer
        {
            get;
            set;
        }
        /// <summary>
        /// 地图简介
        /// </summary>
        public string Description
        {
            get;
            set;
        }
        /// <summary>
        /// 地图作者
        /// </summary>
        public string Author
        {
            get;
            set;
        }

        /// <summary>
        /// 加载界面简介
        /// </summary>
        public string LoadingDescription
        {
            set;
            get;
        }
        /// <summary>
        /// 加载界面主标题
        /// </summary>
        public string LoadingMainTitle
        {
            set;
            get;
        }
        /// <summary>
        /// 加载界面副标题
        /// </summary>
        public string LoadingSubTitle
        {
            set;
            get;
        }

        public override string ToString()
        {
            string str = string.Format("建图时地图名：{0}\r\n", Name);
            str += string.Format("建议玩家：{0}\r\n", SuggestedPlayer);
            str += string.Format("作者：{0}\r\n", Author);
            str += string.Format("说明：{0}\r\n", Description);
            return str;
        }
    }
}
