/*
 * Holds one login for a server entry, which ConfigManager reads from and writes to the name,
 * password and saved attributes of a user element.
 */
namespace LatticeFrameworkStudio
{
    /// <summary>
    /// 用户
    /// </summary>
    public class User
    {
        string _userName;
        /// <summary>
        /// Kept exactly as given; ConfigManager writes it unchanged into the password attribute.
        /// </summary>
        string _password;
        bool _saved;

        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        /// <summary>
        /// 密码缓存
        /// </summary>
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        /// <summary>
        /// 是否保存
        /// </summary>
        public bool Saved
        {
            get { return _saved; }
            set { _saved = value; }
        }
    }
}
