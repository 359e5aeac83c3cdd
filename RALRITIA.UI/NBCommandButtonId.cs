/*
 * Identifiers for menu command buttons, as INBCommandButton.ButtonId reports them. The values are
 * numbered implicitly in declaration order, so inserting a member shifts every later value.
 */
namespace RALRITIA.UI
{
    public enum NBCommandButtonId
    {
        MenuButton_Login,
        MenuButton_UserInfo,
        MenuButton_InsertFrame,
        MenuButton_SetFrameName,
        MenuButton_BatchPrint,
        MenuButton_InsertComment,
        MenuButton_DownloadLastComment,
        MenuButton_ShowAllComments,
        MenuButton_ShowPendingComments,
        
        MenuButton_GenReviewForm,

        // 菜单按钮: 关于我们 / 意见反馈
        MenuButton_About,
        MenuButton_Feedback,

        // 菜单按钮: 智能识图 / 选择打印 / 加入QQ群 / 分享
        MenuButton_SmartInsertFrame,
        MenuButton_SelectPrint,
        MenuButton_JoinQQGroup,
        MenuButton_Share
    };
}
