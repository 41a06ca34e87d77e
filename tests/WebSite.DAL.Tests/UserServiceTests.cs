/*
 * Checks UserService over a database seeded with four organisations and three users. A user_id is
 * an org_id, an 'x' and a four-digit number; in these rows a three-digit org_id is level 1 and a
 * six-digit one level 2. The tests cover login, name checks, numbering of new users, updates,
 * removal, organisation lookup by level and the join from users to organisations, and check that
 * users written by the service do not keep their plain password.
 */
using System.Linq;
using WebSite.Model;
using Xunit;

namespace WebSite.DAL.Tests
{
    public class UserServiceTests : DbTest
    {
        private readonly UserService _service = new UserService();

        public UserServiceTests()
        {
            Insert("user_org", "org_id,org_name", "130", "河北省气象局");
            Insert("user_org", "org_id,org_name", "130200", "唐山市气象局");
            Insert("user_org", "org_id,org_name", "130201", "丰南区气象局");
            Insert("user_org", "org_id,org_name", "131200", "其他市气象局");
            // Seeded passwords are stored as typed; users written through the service are not, as
            // the tests below check.
            Insert("user_info", "user_id,user_name,user_password,user_real_name,system", "130200x0001", "zhang", "pw1", "张三", SysSetting.SystemName);
            Insert("user_info", "user_id,user_name,user_password,user_real_name,system", "130200x0007", "li", "pw2", "李四", SysSetting.SystemName);
            Insert("user_info", "user_id,user_name,user_password,user_real_name,system", "130x0003", "wang", "pw3", "王五", SysSetting.SystemName);
        }

        /// <summary>
        /// Fixed real name and mobile; only name and password vary.
        /// </summary>
        private static UserInfo User(string name, string password)
        {
            return new UserInfo { UserName = name, UserPassword = password, UserRealName = "赵六", UserMobile = "13800000000" };
        }

        [Fact]
        public void LogInGivesTheUserWithTheLevelOfItsOrganisation()
        {
            var dt = _service.GetUserInfo("zhang", "pw1");
            Assert.Equal("130200x0001", dt.Rows.Cast<System.Data.DataRow>().Single()["user_id"]);
            // 130200x0001 belongs to 130200, level 2, and 130x0003 to 130, level 1.
            Assert.Equal("2", dt.Rows[0]["org"]);
            Assert.Equal("1", _service.GetUserInfo("wang", "pw3").Rows[0]["org"]);
            // Name and password must both match; a wrong password gives an empty table.
            Assert.Equal(0, _service.GetUserInfo("zhang", "pw2").Rows.Count);
        }

        [Fact]
        public void UserIsExistTellsWhetherTheNameIsTaken()
        {
            Assert.True(_service.UserIsExist("li"));
            Assert.False(_service.UserIsExist("nobody"));
        }

        [Fact]
        public void AddUserInfoNumbersOnePastTheHighestOfTheOrganisation()
        {
            // New numbers go one past the highest in the organisation: 130200 holds 0001 and 0007,
            // so zhao gets 0008, not 0002; 131200 has none and starts at 0001.
            Assert.True(_service.AddUserInfo("130200", User("zhao", "pw4")));
            Assert.True(_service.AddUserInfo("131200", User("qian", "pw5")));
            Assert.Equal("130200x0008", _service.GetUserInfo("zhao", "pw4").Rows[0]["user_id"]);
            Assert.Equal("131200x0001", _service.GetUserInfo("qian", "pw5").Rows[0]["user_id"]);
            // The stored password differs from pw4, while logging in with pw4 still works.
            Assert.NotEqual("pw4", Select("select user_password from user_info where user_name=@p0", "zhao").Rows[0][0]);
            Assert.Equal(0, _service.GetUserInfo("zhao", "pw5").Rows.Count);
        }

        [Fact]
        public void UpdateUserInfoChangesTheUser()
        {
            var user = User("li2", "new");
            // The update is keyed by UserId; name, password and real name are all replaced, so li
            // no longer exists.
            user.UserId = "130200x0007";
            Assert.True(_service.UpdateUserInfo(user));
            Assert.Equal("赵六", _service.GetUserInfo("li2", "new").Rows[0]["user_real_name"]);
            Assert.NotEqual("new", Select("select user_password from user_info where user_name=@p0", "li2").Rows[0][0]);
            Assert.False(_service.UserIsExist("li"));
        }

        [Fact]
        public void RemoveUserInfoDeletesOnlyThatUser()
        {
            Assert.True(_service.RemoveUserInfo("130200x0001"));
            Assert.False(_service.UserIsExist("zhang"));
            Assert.True(_service.UserIsExist("li"));
        }

        [Fact]
        public void GetOrgGivesTheOrganisationsOfOneLevelUnderTheParent()
        {
            // Sorted here because the service's order is not asserted; 131200 is not under 130 and
            // 130 itself is not level 2, so both are left out.
            var ids = _service.GetOrg("130", "2").Rows.Cast<System.Data.DataRow>().Select(r => r["org_id"]).OrderBy(s => s);
            Assert.Equal(new object[] { "130200", "130201" }, ids);
            Assert.Equal("130", _service.GetOrg("13", "1").Rows.Cast<System.Data.DataRow>().Single()["org_id"]);
        }

        [Fact]
        public void QueryUserInfoJoinsEachUserToItsOrganisation()
        {
            // Keyed by user_id; each org_name is that of the org_id before the x.
            var rows = _service.QueryUserInfo().Rows.Cast<System.Data.DataRow>().ToDictionary(r => (string)r["user_id"], r => (string)r["org_name"]);
            Assert.Equal(3, rows.Count);
            Assert.Equal("唐山市气象局", rows["130200x0007"]);
            Assert.Equal("河北省气象局", rows["130x0003"]);
        }
    }
}
