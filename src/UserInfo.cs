/*
 * Plain data holder for one account's name, password and comment.
 */
namespace ElriDor
{
	/// <summary>
	/// 用户基本信息：账户名、密码、备注
	/// </summary>
	public class UserInfo
	{
		public string name;
		public string pwd;
		public string msg;
	}
}
