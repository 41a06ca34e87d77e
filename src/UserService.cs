/*
 * Reads and writes user_info rows for the configured SystemName, and every query is scoped to that
 * system. Passwords are stored as salted PBKDF2-SHA256 strings that carry their own iteration
 * count and salt, so CheckPassword re-derives the hash from the stored string alone. New user ids
 * take the form "<registration prefix>x<4-digit sequence>". The prefix is joined to
 * user_org.org_id in QueryUserInfo, and GetUserInfo reports its length divided by 3 as the org
 * level.
 */
using System;
using System.Linq;
using System.Data;
using ZHWYKJ.Database;
using System.Data.SqlClient;
using System.Security.Cryptography;
using WebSite.Model;

namespace WebSite.DAL
{
    public class UserService
    {
        /// <summary>
        /// One database helper per instance, shared by all methods.
        /// </summary>
        DBHelperSqlServer _dbHelper = new DBHelperSqlServer(SysSetting.DbConnectionString, true);
        public DataTable GetUserInfo(string userName, string password)
        {
            // The password is not in the WHERE because the stored value is salted. The blank org
            // column is a slot filled in after verification.
            string sql = @"select user_id, user_password, user_password_tip, user_real_name, user_mobile, user_phone, register_date, check_user_id, check_date,'' as org from user_info where user_name=@user_name and system=@system";
            SqlParameter[] paras = new SqlParameter[]
            {
                new SqlParameter("@user_name",userName),
                new SqlParameter("@system",SysSetting.SystemName)
            };
            DataTable dt = _dbHelper.ExecuteSelectCommand(sql, paras);
            // Only the first matching row is checked. A failed check returns an empty table, the
            // same result as an unknown user name.
            if (dt.Rows.Count > 0)
            {
                string user_password = dt.Rows[0]["user_password"].ToString();
                if (!CheckPassword(user_password, password))
                {
                    dt = new DataTable();
                }
            }
            if (dt.Rows.Count > 0)
            {
                string user_id = dt.Rows[0]["user_id"].ToString();
                // The org level comes from the part of the id before 'x', e.g. "001002x0003" gives
                // "001002", length 6, so org "2". An id without 'x' is used whole.
                user_id = user_id.Split('x')[0];
                dt.Rows[0]["org"] = (user_id.Length / 3).ToString();
            }

            return dt;
        }

        public bool UserIsExist(string userName)
        {
            // A name counts as existing only within this system.
            bool result=true;
            string sql = @"select 1 from user_info where user_name=@user_name and system=@system";
            SqlParameter[] paras = new SqlParameter[]
            {
                new SqlParameter("@user_name",userName),
                new SqlParameter("@system",SysSetting.SystemName ?? string.Empty)
            };
            DataTable dt = _dbHelper.ExecuteSelectCommand(sql, paras);
            if (dt.Rows.Count == 0)
            {
                result = false;
            }
            return result;
        }
        /// <summary>
        /// 添加用户
        /// </summary>
        /// <param name="regId"></param>
        /// <param name="uf"></param>
        /// <returns></returns>
        public bool AddUserInfo(string regId, UserInfo uf)
        {
            // Next id under regId: the highest last-4-characters among ids starting with regId,
            // plus 1, left-padded to 4 digits. For example, regId "001" with highest "0007" gives
            // "001x0008", and no match gives "001x0001". RIGHT keeps only 4 digits, so 9999 + 1
            // becomes "0000".
            string sql = @"select @reg_id+'x'+right('000'+convert(varchar(8),isnull(MAX(RIGHT(user_id,4)),0)+1),4)
                                        from user_info
                                        where left(user_id,@reg_len) = @reg_id ";
            SqlParameter[] paras = new SqlParameter[]
            {
                new SqlParameter("@reg_id",regId),
                new SqlParameter("@reg_len",regId.Length)
            };
            string userId = _dbHelper.ExecuteScalar(sql, paras);
            sql = @"insert into user_info(user_id, user_name, user_password, user_password_tip, user_real_name, user_mobile, user_phone, register_date,system )
                                   values(@user_id,@user_name,@user_password,@user_password_tip,@user_real_name,@user_mobile,@user_phone,@register_date,@system) ";
            paras = new SqlParameter[]
            {
                new SqlParameter("@user_id",userId ?? string.Empty),
                new SqlParameter("@user_name",uf.UserName ?? string.Empty),
                new SqlParameter("@user_password",HashPassword(uf.UserPassword)),
                new SqlParameter("@user_password_tip",uf.UserPasswordTip ?? string.Empty),
                new SqlParameter("@user_real_name",uf.UserRealName ?? string.Empty),
                new SqlParameter("@user_mobile",uf.UserMobile ?? string.Empty),
                new SqlParameter("@user_phone",uf.UserPhone ?? string.Empty),
                new SqlParameter("@register_date",DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")),
                new SqlParameter("@system",SysSetting.SystemName ?? string.Empty)
            };

            bool result = _dbHelper.ExecuteNonQuery(sql, paras);

            return result;
        }
        /// <summary>
        /// 修改用户信息
        /// </summary>
        /// <param name="uf"></param>
        /// <returns></returns>
        public bool UpdateUserInfo(UserInfo uf)
        {
            // The password is always re-hashed from uf.UserPassword, so callers must pass the
            // plain password, not the stored hash.
            string sql = @"update user_info
                        set user_name =@user_name, user_password =@user_password, user_password_tip =@user_password_tip, user_real_name =@user_real_name, user_mobile =@user_mobile, user_phone =@user_phone
                        where user_id =@user_id and system=@system";
            SqlParameter[] paras = new SqlParameter[]
            {
                new SqlParameter("@user_id",uf.UserId),
                new SqlParameter("@user_name",uf.UserName),
                new SqlParameter("@user_password",HashPassword(uf.UserPassword)),
                new SqlParameter("@user_password_tip",uf.UserPasswordTip),
                new SqlParameter("@user_real_name",uf.UserRealName),
                new SqlParameter("@user_mobile",uf.UserMobile),
                new SqlParameter("@user_phone",uf.UserPhone),
                new SqlParameter("@system",SysSetting.SystemName)
            };
            bool result = _dbHelper.ExecuteNonQuery(sql, paras);
            return result;
        }
        /// <summary>
        /// 删除用户
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public bool RemoveUserInfo(string userId)
        {
            string sql = "delete user_info where user_id=@user_id and system=@system";
            SqlParameter[] paras = new SqlParameter[]
            {
                new SqlParameter("@user_id",userId),
                new SqlParameter("@system",SysSetting.SystemName)
            };
            bool result = _dbHelper.ExecuteNonQuery(sql, paras);
            return result;
        }
        /// <summary>
        /// 获取组织信息
        /// </summary>
        /// <param name="orgId"></param>
        /// <param name="level"></param>
        /// <returns></returns>
        public DataTable GetOrg(string orgId, string level)
        {
            // Org ids are read as 3-character segments. Level is len(org_id)/3 with integer
            // division, so orgId "001" and level "2" returns ids of 6 to 8 characters that start
            // with "001".
            string sql = @"select org_id,org_name from user_org where org_id like @org_id+'%' and len(org_id)/3=@level";
            SqlParameter[] paras = new SqlParameter[]
            {
                new SqlParameter("@org_id",orgId ?? string.Empty),
                new SqlParameter("@level",level ?? string.Empty)
            };
            DataTable dt = _dbHelper.ExecuteSelectCommand(sql, paras);
            return dt;
        }
        /// <summary>
        /// 查询用户信息
        /// </summary>
        /// <returns></returns>
        public DataTable QueryUserInfo()
        {
            // Joins each user to the org named by the id's prefix before 'x'. This requires every
            // user_id to contain 'x'.
            string sql = @"select user_id, user_name, user_password, user_password_tip, user_real_name, user_mobile, user_phone, a.register_date, a.check_user_id, a.check_date
                        ,b.org_id, org_name, org_admin_id, province, city, county, address
                        from user_info a,user_org b
                        where left(a.user_id,charindex('x',a.user_id,0)-1) = b.org_id and system=@system";
            SqlParameter[] paras = new SqlParameter[]
            {
                new SqlParameter("@system",SysSetting.SystemName ?? string.Empty)
            };
            DataTable dt = _dbHelper.ExecuteSelectCommand(sql, paras);
            return Utilities.CopyDt(dt);

        }

        /// <summary>
        /// First segment of the stored hash string, which marks it as hashed.
        /// </summary>
        private const string PasswordHashName = "pbkdf2_sha256";
        /// <summary>
        /// 密码加盐哈希后保存：pbkdf2_sha256$迭代次数$盐$哈希
        /// </summary>
        private static string HashPassword(string password)
        {
            // 16 random bytes from a cryptographic generator, with 100000 iterations.
            byte[] salt = new byte[16];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(salt);
            }
            return HashPassword(password, salt, 100000);
        }

        private static string HashPassword(string password, byte[] salt, int iterations)
        {
            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password ?? string.Empty, salt, iterations, HashAlgorithmName.SHA256))
            {
                // Produces "pbkdf2_sha256$100000$<salt base64>$<32-byte hash base64>", which is
                // exactly the 4-part shape CheckPassword parses.
                return PasswordHashName + "$" + iterations + "$" + Convert.ToBase64String(salt) + "$" + Convert.ToBase64String(pbkdf2.GetBytes(32));
            }
        }

        /// <summary>
        /// 校验密码；哈希之前保存的明文密码按原文比较
        /// </summary>
        private static bool CheckPassword(string stored, string password)
        {
            // A stored value that does not split into 4 parts beginning with the tag is treated as
            // unhashed.
            string[] parts = stored.Split('$');
            if (parts.Length != 4 || parts[0] != PasswordHashName)
            {
                return stored == password;
            }
            // Re-derives with the stored salt and iteration count and compares the whole encoded
            // string, so a changed default iteration count still verifies older hashes.
            return HashPassword(password, Convert.FromBase64String(parts[2]), int.Parse(parts[1])) == stored;
        }
    }
}
