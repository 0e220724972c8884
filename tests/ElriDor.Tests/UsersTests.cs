/*
 * Exercises the account, local group and logon-right operations of Users, checking both success
 * results and the false, null, empty or thrown results for missing or duplicate names. Most tests
 * leave their accounts and groups behind, and a duplicate add returns false, so reusing a name in
 * another test would break its first assertion.
 */
using System;
using System.Linq;
using Xunit;

namespace ElriDor.Tests
{
	/// <summary>
	/// Users 的各项操作；所有测试共用 stubs/winapi.c 中的账户，故放在同一个类里，各用自己的账户名
	/// </summary>
	public class UsersTests
	{
		/// <summary>
		/// xUnit creates a new test class instance for each test, so account state shared between
		/// tests cannot live in this field.
		/// </summary>
		private readonly Users users = new Users();

		[Fact]
		public void UserAddAndUserEnum()
		{
			Assert.True(users.UserAdd("enum1", "pw", "first"));
			Assert.True(users.UserAdd("enum2", "pw", "second"));
			// A duplicate add must fail rather than overwrite; the listing below confirms that the
			// comment "first" survived.
			Assert.False(users.UserAdd("enum1", "pw", "again"));

			var listed = users.UserEnum();
			// Single throws if the name is missing or listed twice, so this also rules out
			// duplicate entries.
			Assert.Equal("first", listed.Single(u => u.name == "enum1").msg);
			Assert.Equal("second", listed.Single(u => u.name == "enum2").msg);
		}

		[Fact]
		public void UserGetInfoAndGetUserInfo()
		{
			// The comment holds XML-special characters to check escaping below.
			Assert.True(users.UserAdd("reader", "secret", "a<b & c"));

			string xml = users.UserGetInfo("reader");
			Assert.Contains("<NAME>reader</NAME>", xml);
			// The password is never echoed back: PASS is expected to be empty although the account
			// was created with "secret".
			Assert.Contains("<PASS></PASS>", xml);
			// The XML escapes < and &, while GetUserInfo returns the raw text.
			Assert.Contains("<DESC>a&lt;b &amp; c</DESC>", xml);

			UserInfo info = users.GetUserInfo("reader");
			Assert.Equal("reader", info.name);
			Assert.Equal("a<b & c", info.msg);
			Assert.Null(users.GetUserInfo("nobody"));
			// A missing account gives null from GetUserInfo but an exception from UserGetInfo.
			Assert.ThrowsAny<Exception>(() => users.UserGetInfo("nobody"));
		}

		[Fact]
		public void UserSetInfoRenamesAndChangesTheComment()
		{
			Assert.True(users.UserAdd("before", "pw", "old"));
			Assert.True(users.UserSetInfo("before", "after", "pw2", "new"));

			Assert.Null(users.GetUserInfo("before"));
			Assert.Equal("new", users.GetUserInfo("after").msg);
			Assert.False(users.UserSetInfo("nobody", "x", "pw", "c"));

			// 省略的可选参数保持原值
			Assert.True(users.UserSetInfo("after"));
			Assert.Equal("new", users.GetUserInfo("after").msg);
			// pw2 still works as the old password, so the call with omitted arguments kept the
			// password as well.
			Assert.True(users.UserChangePassword("after", "pw2", "pw3"));
		}

		[Fact]
		public void UserChangePasswordNeedsTheOldPassword()
		{
			Assert.True(users.UserAdd("changer", "old", ""));
			Assert.True(users.UserChangePassword("changer", "old", "new"));
			// After the change, "old" is rejected.
			Assert.False(users.UserChangePassword("changer", "old", "other"));
		}

		[Fact]
		public void UserDeleteOnlyOnce()
		{
			Assert.True(users.UserAdd("leaver", "pw", ""));
			Assert.True(users.UserDelete("leaver"));
			// A second delete reports false instead of throwing.
			Assert.False(users.UserDelete("leaver"));
			Assert.Null(users.GetUserInfo("leaver"));
		}

		[Fact]
		public void LocalGroups()
		{
			Assert.True(users.LocalGroupAdd("team", "old"));
			Assert.False(users.LocalGroupAdd("team", "again"));
			Assert.True(users.LocalGroupSetInfo("team", "new"));

			GroupInfo info = users.LocalGroupGetInfo("team");
			Assert.Equal("team", info.name);
			Assert.Equal("new", info.msg);
			Assert.Null(users.LocalGroupGetInfo("noteam"));
			Assert.Equal("new", users.LocalGroupEnum().Single(g => g.name == "team").msg);

			Assert.True(users.LocalGroupDel("team"));
			Assert.False(users.LocalGroupDel("team"));
		}

		[Fact]
		public void LocalGroupAddMembersTakesNameOrDomainName()
		{
			Assert.True(users.UserAdd("member1", "pw", ""));
			Assert.True(users.UserAdd("member2", "pw", ""));
			Assert.True(users.LocalGroupAdd("crew", ""));

			Assert.True(users.LocalGroupAddMembers("crew", "member1"));
			// A machine-qualified name is accepted as well as the bare one.
			Assert.True(users.LocalGroupAddMembers("crew", Environment.MachineName + "\\member2"));
			Assert.False(users.LocalGroupAddMembers("nocrew", "member1"));
		}

		[Fact]
		public void UserGetLocalGroupsListsTheUsersGroups()
		{
			Assert.True(users.UserAdd("joiner", "pw", ""));
			Assert.True(users.UserAdd("loner", "pw", ""));
			Assert.True(users.LocalGroupAdd("first", ""));
			Assert.True(users.LocalGroupAdd("second", ""));
			Assert.True(users.LocalGroupAddMembers("first", "joiner"));
			Assert.True(users.LocalGroupAddMembers("second", "joiner"));

			// Group order is not relied on, so the result is sorted before comparing.
			Assert.Equal(new[] { "first", "second" }, users.UserGetLocalGroups("joiner").OrderBy(g => g));
			Assert.Empty(users.UserGetLocalGroups("loner"));
			// A user in no group gives an empty list, while an unknown user throws.
			Assert.ThrowsAny<Exception>(() => users.UserGetLocalGroups("nobody"));
		}

		[Fact]
		public void SetRightGetRightsAndDelRight()
		{
			Assert.True(users.UserAdd("runner", "pw", ""));
			Assert.True(users.SetRight("runner", Users.LocalSecurityAuthorityRights.LogonAsService));
			Assert.True(users.SetRight("runner", Users.LocalSecurityAuthorityRights.LogonAsBatchJob));
			// Rights come back as their Se…Right names and are sorted before comparing.
			Assert.Equal(new[] { "SeBatchLogonRight", "SeServiceLogonRight" }, users.GetRights("runner").OrderBy(r => r));

			Assert.True(users.DelRight("runner", Users.LocalSecurityAuthorityRights.LogonAsService));
			Assert.Equal(new[] { "SeBatchLogonRight" }, users.GetRights("runner"));
			// Removing a right that is not held returns false.
			Assert.False(users.DelRight("runner", Users.LocalSecurityAuthorityRights.LogonAsService));

			// For an unknown account, GetRights returns empty and SetRight returns false.
			Assert.Empty(users.GetRights("nobody"));
			Assert.False(users.SetRight("nobody", Users.LocalSecurityAuthorityRights.LogonAsService));
		}
	}
}
