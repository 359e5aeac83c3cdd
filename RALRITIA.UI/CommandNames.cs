namespace RALRITIA.UI
{
    /// <summary>
    /// Command名称
    /// </summary>
    public class CommandNames
    {
        /// <summary>
        /// 登录
        /// </summary>
        public const string CMD_Login = "NB_DL";
        /// <summary>
        /// 用户信息
        /// </summary>
        public const string CMD_UserInfo = "NB_YHXX";
        /// <summary>
        /// 注销
        /// </summary>
        public const string CMD_Logout = "NB_ZX";
        /// <summary>
        /// 创建图幅
        /// </summary>
        public const string CMD_InsertFrame = "NB_CRTF";
        /// <summary>
        /// 题名块
        /// </summary>
        public const string CMD_SetFrameName = "NB_KXTMTH";
        /// <summary>
        /// 批量打印
        /// </summary>
        public const string CMD_BatchPrint = "NB_PLDY";
        /// <summary>
        /// 直接打印
        /// </summary>
        public const string CMD_RunPrintDialog = "NB_PLDYDHK";
        /// <summary>
        /// 批量预览
        /// </summary>
        public const string CMD_BatchPreview = "NB_PLYL";
        /// <summary>
        /// 全图预览
        /// </summary>
        public const string CMD_ZoomAll = "Zoom\nA\n";
        /// <summary>
        /// 插入批注
        /// </summary>
        public const string CMD_InsertComment = "NB_CLPZ";
        /// <summary>
        /// 下载最近批注
        /// </summary>
        public const string CMD_DownloadLastComment = "NB_XZZXPZ";
        /// <summary>
        /// 查看和处理批注
        /// </summary>
        public const string CMD_ShowAllComments = "NB_CKSYPZ";
        /// <summary>
        /// 显示待处理图纸
        /// </summary>
        public const string CMD_ShowPendingComments = "NB_XSDCLPZ";
        /// <summary>
        /// 审查记录单
        /// </summary>
        public const string CMD_GenReviewForm = "NB_SCJSD";
        /// <summary>
        /// 关于
        /// </summary>
        public const string CMD_About = "NB_GY";
        /// <summary>
        /// 意见反馈
        /// </summary>
        public const string CMD_Feedback = "NB_YJFK";

        /// <summary>
        /// Returns the command with one trailing space, e.g. "NB_DL" becomes "NB_DL ". Nothing is
        /// trimmed or escaped, so a name that already ends in a space gets a second one.
        /// </summary>
        public static string GetCommandExecScript(string command)
        {
            return string.Format("{0} ", command);
        }

    }
}
