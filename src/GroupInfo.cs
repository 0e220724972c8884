namespace ElriDor
{
	/// <summary>
	/// 本地组基本信息：组名、备注
	/// </summary>
	public class GroupInfo
	{
		public string name;
		public string msg;
	}
}
