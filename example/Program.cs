/*
 * Creates two accounts and a local group, adds one account to the group, prints the listed users
 * and groups and one account's info, then deletes all three.
 */
using System;

namespace ElriDor.Example
{
	/// <summary>
	/// 示例：创建用户和本地组，列举它们，再删除
	/// </summary>
	class Program
	{
		static void Main()
		{
			Users users = new Users();
			Console.WriteLine("UserAdd alice: " + users.UserAdd("alice", "Pass1", "运维"));
			Console.WriteLine("UserAdd bob: " + users.UserAdd("bob", "Pass2", "开发"));
			Console.WriteLine("LocalGroupAdd ops: " + users.LocalGroupAdd("ops", "运维组"));
			Console.WriteLine("LocalGroupAddMembers ops alice: " + users.LocalGroupAddMembers("ops", "alice"));

			foreach (UserInfo user in users.UserEnum())
				Console.WriteLine("user " + user.name + ": " + user.msg);
			foreach (GroupInfo group in users.LocalGroupEnum())
				Console.WriteLine("group " + group.name + ": " + group.msg);
			Console.WriteLine(users.UserGetInfo("alice"));

			// Each result is only printed, so a false result here does not stop the later
			// deletions.
			Console.WriteLine("UserDelete alice: " + users.UserDelete("alice"));
			Console.WriteLine("UserDelete bob: " + users.UserDelete("bob"));
			Console.WriteLine("LocalGroupDel ops: " + users.LocalGroupDel("ops"));
		}
	}
}
