/*
 * A plain holder for one user's details, all settable strings, which the example fills to register
 * a user.
 */
namespace WebSite.Model
{
    /// <summary>
    /// 用户信息
    /// </summary>
    public class UserInfo
    {
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string UserPassword { get; set; }
        public string UserPasswordTip { get; set; }
        public string UserRealName { get; set; }
        public string UserMobile { get; set; }
        public string UserPhone { get; set; }
    }
}
