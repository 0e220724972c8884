using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.DirectoryServices;
using System.ServiceProcess;

namespace ElriDor
{
	public class Users
	{
		#region 枚举定义

		/// <summary>

        /// 参考
        /// http://www.pinvoke.net/default.aspx/netapi32.netlocalgroupgetinfo
        /// 这个参考是C++的，程序是在它的基础上改成C#方式的

        /// LSA_OBJECT_ATTRIBUTES结构体

        /// </summary>
        private struct LSA_OBJECT_ATTRIBUTES
        {
            public int Length;
            public IntPtr RootDirectory;
            public LSA_UNICODE_STRING ObjectName;
            public uint Attributes;
            public IntPtr SecurityDescriptor;
            public IntPtr SecurityQualityOfService;
        }

        /// <summary>
        /// LSA_UNICODE_STRING结构体
        /// </summary>
        private struct LSA_UNICODE_STRING
        {
            public UInt16 Length;
            public UInt16 MaximumLength;
            public IntPtr Buffer;
        }

        /// <summary>
        /// 权限常量
        /// </summary>
        public class LocalSecurityAuthorityRights
        {
            /// <summary>
            /// 本机服务登录
            /// </summary>
            public const string LogonAsService = "SeServiceLogonRight";

            /// <summary>
            /// 批处理作业登录
            /// </summary>
            public const string LogonAsBatchJob = "SeBatchLogonRight";

            /// <summary>
            /// 交互式登录(本地登录)
            /// </summary>
            public const string InteractiveLogon = "SeInteractiveLogonRight";

            /// <summary>
            /// 网络登录
            /// </summary>
            public const string NetworkLogon = "SeNetworkLogonRight";

            /// <summary>
            /// 产生安全性审核
            /// </summary>
            public const string GenerateSecurityAudits = "SeAuditPrivilege";
        }

		// 定义用户对lsa policy object的操作常量 获取全部权限用
		private const int Access = (int) (LSA_AccessPolicy.POLICY_AUDIT_LOG_ADMIN |
			LSA_AccessPolicy.POLICY_CREATE_ACCOUNT |
			LSA_AccessPolicy.POLICY_CREATE_PRIVILEGE |
			LSA_AccessPolicy.POLICY_CREATE_SECRET |
			LSA_AccessPolicy.POLICY_GET_PRIVATE_INFORMATION |
			LSA_AccessPolicy.POLICY_LOOKUP_NAMES |
			LSA_AccessPolicy.POLICY_NOTIFICATION |
			LSA_AccessPolicy.POLICY_SERVER_ADMIN |
			LSA_AccessPolicy.POLICY_SET_AUDIT_REQUIREMENTS |
			LSA_AccessPolicy.POLICY_SET_DEFAULT_QUOTA_LIMITS |
			LSA_AccessPolicy.POLICY_TRUST_ADMIN |
			LSA_AccessPolicy.POLICY_VIEW_AUDIT_INFORMATION |
			LSA_AccessPolicy.POLICY_VIEW_LOCAL_INFORMATION);

		// 普通用户特权级
		private const int USER_PRIV_USER = 1;

		// 用户不能更改密码
		private const int UF_PASSWD_CANT_CHANGE = 0x0040;

		// 密码永不过期
		private const int UF_DONT_EXPIRE_PASSWD = 0x10000;


		/// <summary>
		/// 该结构体定义本地组
		/// 对应的C类型是LOCALGROUP_USERS_INFO_0
		/// 该结构体包含用于本地组的组名和备注
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct LOCALGROUP_USERS_INFO_0
		{
			public string GroupName;
			public string Description;
		}

		/// <summary>
		/// LSA_AccessPolicy类型定义
		/// </summary>
		[Flags]
		private enum LSA_AccessPolicy : long
		{
			POLICY_VIEW_LOCAL_INFORMATION = 0x00000001L,
			POLICY_VIEW_AUDIT_INFORMATION = 0x00000002L,
			POLICY_GET_PRIVATE_INFORMATION = 0x00000004L,
			POLICY_TRUST_ADMIN = 0x00000008L,
			POLICY_CREATE_ACCOUNT = 0x00000010L,
			POLICY_CREATE_SECRET = 0x00000020L,
			POLICY_CREATE_PRIVILEGE = 0x00000040L,
			POLICY_SET_DEFAULT_QUOTA_LIMITS = 0x00000080L,
			POLICY_SET_AUDIT_REQUIREMENTS = 0x00000100L,
			POLICY_AUDIT_LOG_ADMIN = 0x00000200L,
			POLICY_SERVER_ADMIN = 0x00000400L,
			POLICY_LOOKUP_NAMES = 0x00000800L,
			POLICY_NOTIFICATION = 0x00001000L
		}

		/// <summary>
		/// 该方法创建一本地组
		/// </summary>
		/// <param name="servername">域名或计算机名（空字符串代表本地计算机）</param>
		/// <param name="level">结构体级别</param>
		/// <param name="buf">结构体</param>
		/// <param name="parm_err">返回错误参数</param>
		[DllImport("Netapi32.dll")]
		extern static int NetLocalGroupAdd(
			[MarshalAs(UnmanagedType.LPWStr)] string sName,
			int Level,
			ref LOCALGROUP_USERS_INFO_0 buf,
			int parm_err);

		/// <summary>
		/// 删除一本地组
		/// </summary>
		/// <param name="servername">域名或计算机名</param>
		/// <param name="GroupName">组名</param>
		[DllImport("Netapi32.dll")]
		extern static int NetLocalGroupDel(
			[MarshalAs(UnmanagedType.LPWStr)] string sName,
			[MarshalAs(UnmanagedType.LPWStr)] string GroupName);

		/// <summary>
		/// 获得一本地组属性
		/// </summary>
		/// <param name="sName">计算机名或域名</param>
		/// <param name="GroupName">本地组名</param>
		/// <param name="bufptr">返回的属性指针</param>
		[DllImport("Netapi32.dll")]
		extern static int NetLocalGroupGetInfo(
			[MarshalAs(UnmanagedType.LPWStr)] string sName,
			[MarshalAs(UnmanagedType.LPWStr)] string GroupName,
			int Level,
			out IntPtr bufptr);

		[DllImport("Netapi32.dll")]
		extern static int NetLocalGroupSetInfo(
			[MarshalAs(UnmanagedType.LPWStr)] string sName,
			[MarshalAs(UnmanagedType.LPWStr)] string GroupName,
			int Level,
			ref LOCALGROUP_USERS_INFO_0 buf,
			int parm_err);

		/// <summary>
		/// 该方法列举主域或工作组中的本地用户组
		/// </summary>
		/// <param name="sName">域名或计算机名，如果为 NULL，则假定使用本地计算机</param>
		/// <param name="Level">表示返回属性的个数和范围 0：返回LOCALGROUP_INFO_0 结构体（只包含组名） 1：返回LOCALGROUP_INFO_1 结构体（包含组名和备注）</param>
		/// <param name="bufPtr">缓冲区指针如果成功，则返回一个由变量level指定的结构列表</param>
		/// <param name="prefmaxlen">它在每次分配内存时，为被返回的数值指定的首选最大长度</param>
		/// <param name="entriesread">要返回的累积条目数</param>
		/// <param name="totalentries">局域组中条目的总数</param>
		/// <param name="resume_handle">返回/输入：值resume_handle用于搜索连续的局域用户组。首次调用这个方法时，resumehandle必须为零，在随后调用这个方法时，则不能为0</param>
		[DllImport("Netapi32.dll")]
		extern static int NetLocalGroupEnum(
			[MarshalAs(UnmanagedType.LPWStr)] string sName,
			int Level,
			out IntPtr bufPtr,
			int prefmaxlen,
			out int entriesread,
			out int totalentries,
			out int resume_handle);

		/// <summary>
		/// 该方法为指定的域服务器添加一个用户（该函数需要管理员权限）
		/// （详细信息请参考：http://msdn.microsoft.com/zh-cn/library/aa370649(VS.85).aspx）
		/// </summary>
		/// <param name="servername">域或服务器主机名</param>
		/// <param name="level">结构体的级别 1：返回USER_INFO_1 结构</param>
		/// <param name="buf">由Level指定的结构体指针</param>
		/// <param name="parm_err">参数错误指针</param>
		[DllImport("Netapi32.dll")]
		extern static int NetUserAdd(
			[MarshalAs(UnmanagedType.LPWStr)] string servername,
			int level,
			ref USER_INFO_1 buf,
			int parm_err);

		/// <summary>
		/// 将一个或多个现有的全局组的名字添加到一个局域组里
		/// </summary>
		/// <param name="sName">域名或计算机名，如果为 NULL，则假定使用本地计算机</param>
		/// <param name="level">信息级别 0：返回LOCALGROUP_MEMBERS_INFO_0 结构体（只含SID） 1：返回LOCALGROUP_MEMBERS_INFO_1 结构体（包含SID和账户类型） 2：返回LOCALGROUP_MEMBERS_INFO_2 结构体（包含SID和域名加用户名） 3：返回LOCALGROUP_MEMBERS_INFO_3 结构体（只包含域名加用户名）</param>
		/// <param name="buf">level 参数中所指定的级别，一个结构中包含要添加的组名</param>
		/// <param name="totalentries">条目数量</param>
		[DllImport("Netapi32.dll")]
		extern static int NetLocalGroupAddMembers(
			[MarshalAs(UnmanagedType.LPWStr)] string sName,
			[MarshalAs(UnmanagedType.LPWStr)] string GroupName,
			int Level,
			ref USER_INFO_1 buf,
			int totalentries);

		/// <summary>
		/// 该方法修改账户密码
		/// </summary>
		/// <param name="servername">域名或者服务器名</param>
		/// <param name="username">账户用户名</param>
		/// <param name="oldpassword">账户旧密码</param>
		/// <param name="newpassword">账户新密码</param>
		[DllImport("Netapi32.dll")]
		extern static int NetUserChangePassword(
			[MarshalAs(UnmanagedType.LPWStr)] string sName,
			[MarshalAs(UnmanagedType.LPWStr)] string UserName,
			[MarshalAs(UnmanagedType.LPWStr)] string OldPassword,
			[MarshalAs(UnmanagedType.LPWStr)] string NewPassword);

		/// <summary>
		/// 该方法删除一个用户账户
		/// </summary>
		/// <param name="sName">域名或者服务器名，如果没有域或服务器，使用该参数并且为选择登录的主机。</param>
		/// <param name="UserName">用户名</param>
		[DllImport("Netapi32.dll")]
		extern static int NetUserDel(
			[MarshalAs(UnmanagedType.LPWStr)] string sName,
			[MarshalAs(UnmanagedType.LPWStr)] string UserName);

		/// <summary>
		/// 获取用户列表
		/// </summary>
		/// <param name="sName">域名或计算机名（空字符串代表本地计算机）</param>
		/// <param name="Level">LV0（只有账户） LV1（账户，密码属性，特权级等，可用）</param>
		/// <param name="filter">过滤类型</param>
		/// <param name="bufPtr">缓冲区指针</param>
		/// <param name="Prefmaxlen">它在每次分配内存时，为被返回的数值指定的首选最大长度</param>
		/// <param name="Entriesread">要返回的累积条目数</param>
		/// <param name="Totalentries">局域组中条目的总数</param>
		/// <param name="Resume_Handle">返回/输入：值resume_handle用于搜索连续的局域用户组。首次调用这个方法时，resumehandle必须为零，在随后调用这个方法时，则不能为0</param>
		[DllImport("Netapi32.dll")]
		extern static int NetUserEnum(
			[MarshalAs(UnmanagedType.LPWStr)] string sName, 
			int Level, 
			int filter, 
			out IntPtr bufPtr, 
			int Prefmaxlen, 
			out int Entriesread, 
			out int Totalentries, 
			out int Resume_Handle);

		/// <summary>
		/// 该方法获取某用户的信息
		/// </summary>
		/// <param name="sName">提供请求的域名或服务器名，如果没有域或服务器，使用该参数并且为选择登录的主机。</param>
		/// <param name="UserName">请求的用户名</param>
		/// <param name="Level">这一级将指定返回信息的数量（返回的结构），
		///	如果 Level 为 0，则返回用户名属性；
		///	如果 Level 为 1，则返回 USER_INFO_1 的用户名以及登录和账户属性；
		///	如果 Level 为 2，则返回 USER_INFO_21 的包括在USER_INFO_1 结构，配置文件，家庭路径，路径，以及用户的工作站属性，
		///	另外，本地和全局组从GetUserGetLocalGroups返回；
		///	如果 Level 为 3，则返回 USER_INFO_31 结构以及在 USER_INFO_21 结构中添加了的身份验证标讯信息。
		///	除非 Level 是 3，否则用户的密码属性将被成null</param>
		/// <param name="intptr">返回指向缓冲区的指针。该信息缓冲区是只读的</param>
		[DllImport("Netapi32.dll")]
		extern static int NetUserGetInfo(
			[MarshalAs(UnmanagedType.LPWStr)] string sName, 
			[MarshalAs(UnmanagedType.LPWStr)] string UserName, 
			int Level, 
			out IntPtr intptr);

		/// <summary>
		/// 检索用户所在的局部用户组列表
		/// </summary>
		/// <param name="sName">提供请求的域名或服务器名，如果没有域或服务器，使用该参数并且为选择登录的主机。</param>
		/// <param name="UserName">请求的用户名</param>
		/// <param name="Level">0 返回LOCALGROUP_USERS_INFO_0 结构体（返回局部组名列表) 1返回LOCALGROUP_USERS_INFO_1 结构体（除返回局部组名列表外，还返回localgroup_name成员，这对那些访问指定局域组的用户是必需的）</param>
		/// <param name="Flags">仅对Windows 2000以上版本的Windows操作系统有效</param>
		/// <param name="intptr">返回指向缓冲区的指针。该信息缓冲区是只读的</param>
		/// <param name="Prefmaxlen">它在每次分配内存时，为被返回的数值指定的首选最大长度</param>
		/// <param name="Entriesread">返回所返回的实际条目数。有时，返回的值也会是空字符串</param>
		/// <param name="Totalentries">返回包含用户的总数</param>
		[DllImport("Netapi32.dll")]
		extern static int NetUserGetLocalGroups(
			[MarshalAs(UnmanagedType.LPWStr)] string sName,
			[MarshalAs(UnmanagedType.LPWStr)] string UserName,
			int Level,
			int Flags,
			out IntPtr intptr,
			int Prefmaxlen,
			out int Entriesread,
			out int Totalentries);

		/// <summary>
		/// 该方法设置用户基本信息
		/// </summary>
		/// <param name="sName">域名或者服务器名</param>
		/// <param name="UserName">账户用户名</param>
		/// <param name="Level">结构体的级别 1：返回USER_INFO_1 结构</param>
		/// <param name="bufptr">由level指定的缓冲区的指针</param>
		/// <param name="parm_err">如果ERROR_INVALID_PARAMETER错误时代表此参数，这个参数为一个可选的字段，指示那些参数包含坏数据。如果该参数为空，则不返回这样的索引。</param>
		[DllImport("Netapi32.dll")]
		extern static int NetUserSetInfo(
			[MarshalAs(UnmanagedType.LPWStr)] string sName,
			[MarshalAs(UnmanagedType.LPWStr)] string UserName,
			int Level,
			ref USER_INFO_1 bufptr,
			int parm_err);

		/// <summary>
		/// 释放由NetApiBufferAllocate函数分配的内存。
		/// 因其他netapi函数内容而分配的所有内存也都可以使用这个函数来释放。
		/// </summary>
		/// <param name="Buffer">由其他NetXXX函数返回的缓冲区指针。</param>
		[DllImport("Netapi32.dll")]
		extern static int NetApiBufferFree(IntPtr Buffer);

		/// <summary>
		/// The LsaClose function closes an open object handle. 
		/// </summary>
		/// <param name="policyHandle">
		/// [in] LSA_HANDLE to an open object to be closed. 
		/// </param>
		/// <remarks>
		/// 此方法用来关闭LSA打开的接口
		/// </remarks>
		/// <returns>
		/// Object handles that have been closed cannot be used after they have been closed.
		/// 
		/// Any object handles that have not been closed will be closed on process rundown. 
		/// 
		/// If LsaClose is used in a multithreaded application, do not close a handle in one thread that is being used in another thread. 
		/// 
		/// A thread must not close a handle more than once.
		/// 
		/// If the function succeeds, LsaClose returns STATUS_SUCCESS. If the function fails, it returns an NTSTATUS error code.
		/// </returns>
		//----------------------------------------------------------------------
		// LsaClose
		//----------------------------------------------------------------------
		[DllImport("advapi32.dll")]
		static extern int LsaClose(IntPtr ObjectHandle);

		/// <summary>
		/// The LsaAddAccountRights function grants one or more privileges or
		/// logon rights (or both) to an account.
		/// If the account does not exist, this function creates it.
		/// LsaAddAccountRights returns an NTSTATUS success code if it is successful.
		/// If it fails, it returns an NTSTATUS error code. 
		/// 
		/// </summary>
		//----------------------------------------------------------------------
		// LsaAddAccountRights
		//----------------------------------------------------------------------
		/// <param name="PolicyHandle">Open policy handle.</param>
		/// <param name="AccountSid">
		///		SID of the account to which you want to
		///		add the rights.
		/// </param>
		/// <param name="UserRights">
		///		Array of one or more privilege and/or logon
		///		UserRights strings to add to the account.
		/// </param>
		/// <param name="CountOfRights">The number of privileges or logon rights in the UserRight array.</param>
		/// <returns>
		///	LsaAddAccountRights returns an NTSTATUS success code if it is successful.
		///	如果成功 返回0
		/// </returns>
		[DllImport("advapi32.dll", SetLastError = true)]
		static extern uint LsaAddAccountRights(
			IntPtr PolicyHandle,
			IntPtr AccountSid,
			LSA_UNICODE_STRING[] UserRights,
			int CountOfRights);


		/// <summary>
		/// LsaRemoveAccountRights函数的用处
		/// </summary>
		//----------------------------------------------------------------------
		// LsaRemoveAccountRights
		//----------------------------------------------------------------------
		/// <param name="PolicyHandle">
		/// [in] LSA_HANDLE to the LSA_OBJECT_TYPE_POLICY object on which to remove account rights.
		/// policy对象 该对象通常是通过调用LsaOpenPolicy打开所返回的选项。此句柄必须有一个访问权限，POLICY_ LOOKUP_NAMES
		/// </param>
		/// <param name="AccountSid">
		/// [in] PSID of the account to which you want to remove the rights.
		/// 要从中删除指定权限或所有权限的账户的账户SID
		/// </param>
		/// <param name="AllRights">
		/// [in] Boolean value that determines the action to take.
		/// When TRUE UserRights is ignored and all rights are removed.
		/// When FALSE then one or more privilege and/or logon UserRights strings
		/// can be specified that are to be removed from the account. 
		/// If the account has no rights remaining, the account is removed from the Local Security Authority (LSA) database. 
		/// </param>
		/// <param name="UserRights">
		/// [in] Pointer to an array of one or more privilege and/or logon UserRights strings 
		/// to remove from the account if AllRights is FALSE.
		/// 如果AllRights设置为FALSE时，该参数将用于传递特权的数组
		/// 如果AllRights设置为TRUE时，不用理会
		/// </param>
		/// <param name="CountOfRights">
		/// [in] ULONG value used to supply the number of privilege and/or logon UserRights strings in the UserRights array whenever AllRights is FALSE.
		/// 当AllRights设置为FALSE时，该参数指明了UserRights结构中的权限数组
		/// 当AllRights设置为TRUE时，不会被使用
		/// </param>
		/// Remarks
		///		该方法删除特定账户的一个或多个权限。
		[DllImport("advapi32.dll", SetLastError = true)]
		static extern uint LsaRemoveAccountRights(
			IntPtr PolicyHandle,
			IntPtr AccountSid,
			bool AllRights,
			LSA_UNICODE_STRING[] UserRights,
			int CountOfRights);

		/// <summary>
		/// 该方法释放SID结构的资源
		/// </summary>
		/// <param name="pSid">要释放的SID结构的指针</param>
		[DllImport("advapi32")]
		public static extern void FreeSid(IntPtr pSid);

		//----------------------------------------------------------------------
		// LookupAccountName
		//----------------------------------------------------------------------
		//
		// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/security/security/lookupaccountname.asp
		// 
		/// <summary>
		/// This function returns a SID for a given account,
		/// as well as some account information.
		/// </summary>
		/// <param name="lpSystemName">
		/// Computer on which the function will look up the account.
		/// </param>
		/// <param name="lpAccountName">
		/// Account to be looked up on the computer.
		/// </param>
		/// <param name="psid">
		/// Pointer to a buffer that receives the security identifier (SID) structure for the account.
		/// This parameter can be NULL. In this case the function
		/// will not return a valid SID for the account.
		/// </param>
		/// <param name="cbsid">
		/// receives the size, in bytes, of the buffer pointed to by the Sid parameter. 
		/// If the function does not succeed, this value will be zero.
		/// </param>
		/// <param name="domainName">
		/// Pointer to a buffer that receives the name of the domain,
		/// or the computer if the computer is not a member of a domain,
		/// on which the account was found. The format of the returned string
		/// is specific to the platform. For Windows NT, Windows 2000,
		/// and Windows XP, the domain and account names are formatted as
		/// DomainName\AccountName.
		/// </param>
		/// <param name="cbdomainLength">
		/// Pointer to a variable that specifies the size, in TCHARs, of the buffer pointed to by the ReferencedDomainName parameter.
		/// If the buffer is too small, the function fails and GetLastError returns the ERROR_INSUFFICIENT_BUFFER
		/// error code and the function sets this variable to the required buffer size.
		///
		/// Ifthe function succeeds, a null-terminated string that identifies the domain in which the account name was found is returned.
		/// This parameter can be NULL if cchReferencedDomainName is zero.
		/// </param>
		/// <param name="use">Pointer to a variable that receives an
		/// enumeration value indicating the type of the account.</param>
		[DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		static extern bool LookupAccountName(
			string lpSystemName,
			string lpAccountName,
			IntPtr psid,
			ref int cbsid,
			StringBuilder domainName,
			ref int cbdomainLength,
			ref int use);

		/// <summary>
		/// This method the IsValidSid function validates the SID structure
		/// by verifying that the revision number is within the known range,
		/// and that the number of subauthorities is less than the maximum.
		/// </summary>
		/// <param name="pSid">Pointer to the structure to validate.</param>
		[DllImport("advapi32.dll")]
		static extern bool IsValidSid(IntPtr pSid);

		/// <summary>
		/// Retrieves the calling thread's last-error code value.
		/// The last-error code is maintained on a per-thread basis.
		/// Multiple threads do not overwrite each other's last-error code.
		/// </summary>
		//----------------------------------------------------------------------
		// GetLastError
		//----------------------------------------------------------------------
		[DllImport("kernel32.dll")]
		static extern int GetLastError();

		/// <summary>
		/// Converts the specified LsaNtStatusToWinError system error code to a corresponding Win32 error code.
		/// </summary>
		/// <param name="status">System-generated error code.</param>
		//----------------------------------------------------------------------
		// LsaNtStatusToWinError
		//----------------------------------------------------------------------
		[DllImport("advapi32.dll")]
		static extern int LsaNtStatusToWinError(uint status);

        /// <summary>

        /// 打开Policy对象

        /// </summary>
        /// <param name="SystemName">要打开的LSA所在的系统</param>

        /// <param name="ObjectAttributes">I/O 指针指向一个OBJECT_ATTRIBUTES结构体，用来指定policy对象的属性．</param>

        /// <param name="DesiredAccess">I/O 掩码指定policy对象的访问模式</param>

        /// <param name="PolicyHandle">O 指针指向一个指针，函数返回时这个指针一个打开的Policy对象的句柄</param>
        [DllImport("advapi32.dll")]
        static extern uint LsaOpenPolicy
            (
            ref LSA_UNICODE_STRING SystemName,
            ref LSA_OBJECT_ATTRIBUTES ObjectAttributes,
            int DesiredAccess,
            out IntPtr PolicyHandle
            );

        /// <summary>
        /// 该方法检索指定账户的权限
        /// 可通过查看msdn 中LsaEnumerateAccountRights的状态码，获更多详细信息
        ///
        /// The LsaEnumerateAccountRights function retrieves the privileges 
        /// and logon rights assigned to an account.
        /// 
        /// If the function succeeds, it returns STATUS_SUCCESS.
        /// If the function fails, it returns an NTSTATUS error code.
        /// Unlike other Win32 functions, LsaEnumerateAccountRights does not set GetLastError.
        /// To convert the returned NTSTATUS code to a Win32 error code (where possible),
        /// Win32-based applications can call the LsaNtStatusToWinError function.
        /// </summary>
        //----------------------------------------------------------------------
        // LsaEnumerateAccountRights
        //----------------------------------------------------------------------
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern uint LsaEnumerateAccountRights
            (
            IntPtr PolicyHandle,
            IntPtr AccountSid,
            out IntPtr UserRightsPtr, 
            out int CountOfRights
            );

		#endregion

		#region 用户管理

		/// <summary>
		/// 该类定义了用户的基本信息
		/// 对应的是USER_INFO_1 C类型
		/// 该结构体包含用户账户名 密码 特权级 主目录 备注 用户账户属性 以及登录脚本路径
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct USER_INFO_1
		{
			public string sName;        //　账户用户名
			public string sPass;        //  账户密码
			public int PasswordAge;     //  指定自从密码上次更改后的时间，从系统最后一次重新启动开始，用秒计
			public int sPriv;           //  指定账户特权级
			public string sHomeDir;     //  账户主目录路径
			public string sComment;     //  备注
			public int sFlags;          //  账户属性
			public string sScriptPath;  //  账户登录脚本路径
		}

		/// <summary>
		/// 该方法返回当前系统所有用户的列表
		/// </summary>
		public List<UserInfo> UserEnum()
		{
			List<UserInfo> users = new List<UserInfo>();

			int entriesread;
			int totalentries;
			int resumehandle;
			IntPtr bufptr;
			// With level 1 each entry is a USER_INFO_1, and a preferred length of -1 asks for all
			// entries in one buffer, so resumehandle is never used for a second call.
			if (NetUserEnum(null, 1, 0, out bufptr, -1, out entriesread, out totalentries, out resumehandle) != 0)
			{
				throw new Exception("枚举全部用户失败");
			}
			else
			{
				// When entriesread is 0 no entries are read, but the buffer is still freed.
				if (entriesread > 0)
				{
					USER_INFO_1[] infos = new USER_INFO_1[entriesread];
					IntPtr tempbuff = bufptr;
					for (int i = 0; i < entriesread; i++)
					{
						infos[i] = (USER_INFO_1)Marshal.PtrToStructure(tempbuff, typeof(USER_INFO_1));
						// Entries sit back to back in the returned buffer, so the pointer moves
						// forward by the marshalled size of USER_INFO_1 for each one.
						tempbuff = tempbuff + Marshal.SizeOf(typeof(USER_INFO_1));

						UserInfo info = new UserInfo();
						info.msg = infos[i].sComment;
						info.name = infos[i].sName;
						users.Add(info);
					}
				}
                // The buffer is freed after all strings have been copied into managed objects;
                // PtrToStructure copies the strings out, so reading them later would not touch
                // freed memory.
                NetApiBufferFree(bufptr);
			}

			return users;
		}

		/// <summary>
		/// 该方法获取用户的基本信息
		/// 返回一个XML字符串，结构为
		/// <INFO>
		///		<NAME></NAME>
		///		<PASS></PASS>
		///		<DESC></DESC>
		/// </INFO>
		/// </summary>
		/// <param name="UserName">用户名字。</param>
		public string UserGetInfo(string UserName)
		{
			// The declaration names gb2312, but the text is built as a .NET string; whatever
			// writes it out decides the real encoding.
			string XMLmsg = "<?xml version=\"1.0\" encoding=\"gb2312\" ?>\r\n";
			XMLmsg += "<INFO>\r\n";

			IntPtr bufptr;
			USER_INFO_1 infos = new USER_INFO_1();
			if (NetUserGetInfo(null, UserName.ToString(), 1, out bufptr) != 0)
			{
				throw new Exception("读取用户信息失败");
			}
			else
			{
				infos = (USER_INFO_1)Marshal.PtrToStructure(bufptr, typeof(USER_INFO_1));

                // SecurityElement.Escape keeps names or comments that contain characters such as <
                // or & from breaking the XML.
                XMLmsg += "<NAME>" + System.Security.SecurityElement.Escape(infos.sName) + "</NAME>\r\n";
                // Net user calls at level 1 leave the password field null, so PASS is normally
                // empty.
                XMLmsg += "<PASS>" + System.Security.SecurityElement.Escape(infos.sPass) + "</PASS>\r\n";
                XMLmsg += "<DESC>" + System.Security.SecurityElement.Escape(infos.sComment) + "</DESC>\r\n";
				XMLmsg += "</INFO>";

				NetApiBufferFree(bufptr);
			}

			return XMLmsg;
		}

		/// <summary>
		/// 该方法通过账户名字返回区分大小写的密码、备注等信息
		/// </summary>
		/// <param name="UserName">用户名字</param>
		public UserInfo GetUserInfo(string UserName)
		{
			UserInfo info = new UserInfo();

			IntPtr bufptr;
			USER_INFO_1 infos = new USER_INFO_1();
			if (NetUserGetInfo(null, UserName.ToString(), 1, out bufptr) != 0)
			{
				// Any failure, including an unknown user, gives null, unlike UserGetInfo, which
				// throws.
				return null;
			}
			else
			{
				infos = (USER_INFO_1)Marshal.PtrToStructure(bufptr, typeof(USER_INFO_1));
				info.name = infos.sName;
				info.pwd = infos.sPass;
				info.msg = infos.sComment;

				NetApiBufferFree(bufptr);

				return info;
			}
		}

		/// <summary>
		/// 该方法通过提供账户名删除一个用户(需要管理员权限)
		/// </summary>
		/// <param name="UserName">用户名</param>
		public bool UserDelete(string UserName)
		{
			if (NetUserDel(null, UserName.ToString()) != 0)
			return false;
			else return true;
		}

		/// <summary>
		/// 该方法设置用户基本信息（详细请参考：http://msdn.microsoft.com/zh-cn/library/aa370651(VS.85).aspx）
		/// </summary>
		/// <param name="UserName">由当前账户名中检索USER_INFO_1 用户</param>
		/// <param name="NewUserName">具体设置账户名</param>
		/// <param name="UserPass">具体设置密码</param>
		/// <param name="sDescription">具体设置备注</param>
		public bool UserSetInfo(string UserName, string NewUserName = null, string UserPass = null, string sDescription = null)
		{
			// An optional parameter left out keeps the account's name, or passes null so that the
			// API leaves that field as it is.
			USER_INFO_1 info = new USER_INFO_1();

			info.sName = NewUserName ?? UserName;
			info.sPass = UserPass;
			info.PasswordAge = 0;
			info.sPriv = USER_PRIV_USER;
			info.sHomeDir = null;
			info.sComment = sDescription;
			// These are the same flags as in UserAdd, so setting info also resets the account to a
			// normal user who cannot change the password and whose password never expires.
			info.sFlags = UF_PASSWD_CANT_CHANGE | UF_DONT_EXPIRE_PASSWD;
			info.sScriptPath = null;

			// Level 1 replaces the name, password, comment and flags all at once; UserName picks
			// the account and NewUserName becomes its name.
			if (NetUserSetInfo(null, UserName.ToString(), 1, ref info, 0) != 0)
				return false;
			else return true;
		}

		/// <summary>
		/// 该方法通过提供账户名字，密码，备注等信息创建一个账户用户
		/// </summary>
		/// <param name="UserName">用户名字</param>
		/// <param name="UserPass">账户密码</param>
		/// <param name="sDescription">账户备注</param>
		public bool UserAdd(string UserName, string UserPass, string sDescription)
		{
			USER_INFO_1 info = new USER_INFO_1();

			info.sName = UserName.ToString();
			info.sPass = UserPass.ToString();
			info.PasswordAge = 0;
			info.sPriv = USER_PRIV_USER;
			info.sHomeDir = null;
			info.sComment = sDescription.ToString();
			// New accounts are created with the normal user privilege level; the user cannot
			// change the password, and it never expires.
			info.sFlags = UF_PASSWD_CANT_CHANGE | UF_DONT_EXPIRE_PASSWD;
			info.sScriptPath = null;

			if (NetUserAdd(null, 1, ref info, 0) != 0)
			 return false;
			else return true;
		}

		/// <summary>
		/// 该方法修改账户用户的密码(需要管理员权限)
		/// </summary>
		/// <param name="UserName">账户用户名</param>
		/// <param name="OldPassword">账户旧密码</param>
		/// <param name="NewPassword">账户新密码</param>
		public bool UserChangePassword(string UserName, string OldPassword, string NewPassword)
		{
			// The old password has to be right; to set a password without knowing the old one, use
			// ResetUserPassword.
			if (NetUserChangePassword(null, UserName.ToString(), OldPassword.ToString(), NewPassword.ToString()) != 0)
				return false;
			else
				return true;
		}

		/// <summary>
		/// 直接重置用户密码
		/// </summary>
		/// <param name="userName">账户用户名</param>
		/// <param name="password">账户密码</param>
		public void ResetUserPassword(string userName, string password)
		{
			// The WinNT provider binds to the local machine's SAM by computer name, so this only
			// resets local accounts.
			string path = "WinNT://" + Environment.MachineName;
			DirectoryEntry machinedir = new DirectoryEntry(path);
			// Find throws when no such user exists rather than returning null, so the null check
			// does not catch a missing account.
			DirectoryEntry userobj = machinedir.Children.Find(userName, "User");
			if (userobj != null)
			{
				// SetPassword goes through ADSI and needs no old password, but it does need
				// administrator rights.
				userobj.Invoke("SetPassword", new object[] { password });
				userobj.CommitChanges();
			}
		}

		//----------------------------------------------------------------------
		// NetUserGetLocalGroups
		//----------------------------------------------------------------------

		/// <summary>
		/// 该方法列举计算机中用户所在的本地组
		/// </summary>
		/// <param name="UserName">用户名</param>
		public List<string> UserGetLocalGroups(string UserName)
		{
			int entriesread;
			int totalentries;
			IntPtr bufptr;

			List<string> groupNames = new List<string>();

			// -1 (MAX_PREFERRED_LENGTH) asks for a buffer that holds every group.
			int prefmaxlen = -1;

			// Flags is 0, so only groups the user belongs to directly are listed, not ones reached
			// through nested global groups.
			if (NetUserGetLocalGroups(null, UserName.ToString(), 0, 0, out bufptr, prefmaxlen, out entriesread, out totalentries) != 0)
			{
				throw new Exception("读取用户所在本地组失败");
			}
			else
			{
				if (entriesread > 0)
				{
					IntPtr tempbuff = bufptr;
					for (int i = 0; i < entriesread; i++)
					{
						// Level 0 entries hold only the group name pointer, so each is one pointer long.
						groupNames.Add(Marshal.PtrToStringUni(Marshal.ReadIntPtr(tempbuff)));
						tempbuff = tempbuff + IntPtr.Size;
					}
				}
				NetApiBufferFree(bufptr);
			}

			return groupNames;
		}
		#endregion

		#region 用户组管理

		/// <summary>
		/// 该方法将一个或多个现有的全局组的名字添加到一个局域组里√
		/// </summary>
		/// <param name="GroupName">局域组名</param>
		/// <param name="UserName">用户名字</param>
		public bool LocalGroupAddMembers(string GroupName, string UserName)
		{
			// Level 3 reads the first field as a LOCALGROUP_MEMBERS_INFO_3 name pointer; only
			// sName is set, so the rest of the struct is never read. UserName can be in
			// domain\name form.
			USER_INFO_1 Ui = new USER_INFO_1();
			Ui.sName = UserName.ToString();

			// The final argument is the member count; it is 1 because a single struct is passed by
			// ref.
			if (NetLocalGroupAddMembers(null, GroupName.ToString(), 3, ref Ui, 1) != 0)
				return false;
			else return true;
		}

		/// <summary>
		/// 该方法用于在本地计算机上创建一个新的局域用户组(需要用户管理员的权限)
		/// </summary>
		/// <param name="GroupName">局域组名</param>
		/// <param name="GroupDescription">局域组备注</param>
		public bool LocalGroupAdd(string GroupName, string GroupDescription)
		{
			LOCALGROUP_USERS_INFO_0 lg = new LOCALGROUP_USERS_INFO_0();

			lg.GroupName = GroupName.ToString();
			lg.Description = GroupDescription.ToString();

			// Level 1 matches the two-string layout of LOCALGROUP_USERS_INFO_0 (name, comment),
			// which is the same as LOCALGROUP_INFO_1.
			if (NetLocalGroupAdd(null, 1, ref lg, 0) != 0) 
				return false;
			else
				return true;
		}

		/// <summary>
		/// 该方法用于在本地计算机上删除一个局域用户组
		/// </summary>
		public bool LocalGroupDel(string GroupName)
		{
			if (NetLocalGroupDel(null, GroupName) != 0) return false;
			else 
				return true;
		}

		/// <summary>
		/// 该方法用于设置局域用户组最基本信息
		/// </summary>
		/// <param name="GroupName">局域组信息</param>
		/// <param name="GroupDescription">局域组备注</param>
		public bool LocalGroupSetInfo(string GroupName, string GroupDescription)
		{
			LOCALGROUP_USERS_INFO_0 lg = new LOCALGROUP_USERS_INFO_0();

			lg.GroupName = GroupName.ToString();
			lg.Description = GroupDescription.ToString();

			// The same name is passed as the key and as the new value, so only the comment really
			// changes.
			if (NetLocalGroupSetInfo(null, GroupName.ToString(), 1, ref lg, 0) != 0)
				return false;
			else return true;
		}

		/// <summary>
		/// 该方法列举局域组的基本信息
		/// </summary>
		public GroupInfo LocalGroupGetInfo(string GroupName)
		{
			IntPtr buf;
			LOCALGROUP_USERS_INFO_0 infos = new LOCALGROUP_USERS_INFO_0();

			// Level 1 returns a name and comment pair, which lines up with the two string fields
			// of LOCALGROUP_USERS_INFO_0.
			if (NetLocalGroupGetInfo(null, GroupName.ToString(), 1, out buf) == 0)
			{
				infos = (LOCALGROUP_USERS_INFO_0)Marshal.PtrToStructure(buf, typeof(LOCALGROUP_USERS_INFO_0));

				GroupInfo info = new GroupInfo();
				info.name = infos.GroupName;
				info.msg = infos.Description;

				NetApiBufferFree(buf);

				return info;
			}
			else return null;
		}

		/// <summary>
		/// 该方法列举某台电脑上的本地用户组(工作站或服务器)
		/// </summary>
		public List<GroupInfo> LocalGroupEnum()
		{
			List<GroupInfo> groups = new List<GroupInfo>();

			int entriesread;
			int totalentries;
			int resumehandle;
			IntPtr bufptr;

			if (NetLocalGroupEnum(null, 1, out bufptr, -1, out entriesread, out totalentries, out resumehandle) != 0)
				throw new Exception("列举本地组失败");

			if (entriesread > 0)
			{
				LOCALGROUP_USERS_INFO_0[] infos = new LOCALGROUP_USERS_INFO_0[entriesread];
				IntPtr tempbuff = bufptr;
				for (int i = 0; i < entriesread; i++)
				{
					infos[i] = (LOCALGROUP_USERS_INFO_0)Marshal.PtrToStructure(tempbuff, typeof(LOCALGROUP_USERS_INFO_0));
					tempbuff = tempbuff + Marshal.SizeOf(typeof(LOCALGROUP_USERS_INFO_0));

					// Each entry holds the group name and its comment, read at level 1.
					groups.Add(new GroupInfo { name = infos[i].GroupName, msg = infos[i].Description });
				}

			}
			NetApiBufferFree(bufptr);

			return groups;
		}

		#endregion

		#region 权限相关
		/// <summary>
		/// 该方法检索指定账户的权
		/// </summary>
		/// <param name="accountName">用户名</param>
		public IList<string> GetRights(string accountName)
		{
			IList<string> privileges = new List<string>();

			Int64 error = 0;
			IntPtr sid = IntPtr.Zero;
			int sidLength = 0;
			StringBuilder domainName = new StringBuilder();
			int domainNameLength = 0;
			int use = 0;

			// 先检查SID结构的长度并分配内存
			LookupAccountName(string.Empty, accountName, sid, ref sidLength, domainName, ref domainNameLength, ref use);

			// 构建账户域名
			domainName = new StringBuilder(domainNameLength);

			// 给账户SID结构分配内存
			sid = Marshal.AllocHGlobal(sidLength);

			// The second call uses the buffers sized by the first call; if the account name does
			// not resolve, an empty list is returned instead of throwing.
			if (!LookupAccountName(string.Empty, accountName, sid, ref sidLength, domainName,    ref    domainNameLength, ref use))
			{
				return new List<string>();
			}
			else
			{
				LSA_UNICODE_STRING lsaSystemName = new LSA_UNICODE_STRING();
				// 使用特权的内部名称（例如 "SeDenyServiceLogonRight"）来查询和赋予权限
				IntPtr policyHandle = IntPtr.Zero;

				IntPtr userRightsPtr = IntPtr.Zero;
				int countOfRights = 0;

				LSA_OBJECT_ATTRIBUTES objectAttributes = CreateLSAObject();
				// An all-default LSA_UNICODE_STRING with a null Buffer selects the local machine's
				// policy object.
				uint ReturnCode = LsaOpenPolicy(ref lsaSystemName, ref objectAttributes, Access, out policyHandle);
				// LSA calls return NTSTATUS, which is converted to a Win32 code so that 0 can be
				// read as success in the same way as the Net* calls.
				error = LsaNtStatusToWinError(ReturnCode);
				if (error != 0)
				{
					return new List<string>();
				}
				else
				{
					try
					{
						// On success userRightsPtr points to countOfRights consecutive
						// LSA_UNICODE_STRING entries allocated by LSA.
						uint ret = LsaEnumerateAccountRights(policyHandle, sid, out userRightsPtr, out countOfRights);
						error = LsaNtStatusToWinError(ret);
						if (error != 0)
						{
							// Win32 error 2 from this call means the account holds no rights in
							// the LSA database; both branches return an empty list, so callers
							// cannot tell "no rights" from other failures.
							if (error == 2)
							{
								return new List<string>();
							}
							else
							{
								return new List<string>();
							}
						}
						else
						{
							// The enumerated array is walked through a 64-bit offset taken from
							// the pointer, so any address fits.
							long rightsOffset = userRightsPtr.ToInt64();
							
							for (int i = 0; i < countOfRights; i++)
							{
								// Each array element is an LSA_UNICODE_STRING whose Buffer points
								// at UTF-16 text; the loop steps by the struct's marshalled size,
								// not by string length.
								LSA_UNICODE_STRING lsaUniStringRight = (LSA_UNICODE_STRING)Marshal.PtrToStructure(new IntPtr(rightsOffset), typeof(LSA_UNICODE_STRING));
								string tempRight = Marshal.PtrToStringUni(lsaUniStringRight.Buffer);

								privileges.Add(tempRight);
								rightsOffset += Marshal.SizeOf(lsaUniStringRight);
							} 
						}
					}
					finally
					{
						// The policy handle is closed in finally so that every return inside the
						// try still releases it.
						LsaClose(policyHandle);
					}
					// The SID came from AllocHGlobal; the early returns above skip this release.
					Marshal.FreeHGlobal(sid);

					return privileges;
				}
			}
		}

		/// <summary>
		/// 该方法为特定账户设置一个或多个权限
		/// </summary>
		/// <param name="accountName">账户名</param>
		/// <param name="privilegeName">要指定的权限</param>
		public bool SetRight(string accountName, string privilegeName)
		{
			Int64 error = 0;
			IntPtr sid = IntPtr.Zero;
			int sidLength = 0;
			StringBuilder domainName = new StringBuilder();
			int domainNameLength = 0;
			int use = 0;
			// This is the same two-step lookup as in GetRights: the first call only reports the
			// buffer sizes that are needed.
			LookupAccountName(string.Empty, accountName, sid, ref sidLength, domainName, ref domainNameLength, ref use);

			domainName = new StringBuilder(domainNameLength);
			sid = Marshal.AllocHGlobal(sidLength);

			if (!LookupAccountName(string.Empty, accountName, sid, ref sidLength, domainName, ref domainNameLength, ref use))
			{
				return false;
			}
			else
			{
				LSA_UNICODE_STRING lsaSystemName = new LSA_UNICODE_STRING();
				IntPtr policyHandle = IntPtr.Zero;

				LSA_OBJECT_ATTRIBUTES objectAttributes = CreateLSAObject();
				uint ReturnCode = LsaOpenPolicy(ref lsaSystemName, ref objectAttributes, Access, out policyHandle);
				error = LsaNtStatusToWinError(ReturnCode);
				if (error != 0)
				{
					return false;
				}
				else
				{
					try
					{
						LSA_UNICODE_STRING[] privileges = new LSA_UNICODE_STRING[1];
						privileges[0] = new LSA_UNICODE_STRING();

						// Unicode
						privileges[0].Buffer = Marshal.StringToHGlobalUni(privilegeName);
						// Length is a byte count without the terminating null: "SeBatchLogonRight"
						// has 17 characters, so Length is 34 and MaximumLength is 36.
						privileges[0].Length = (UInt16)(privilegeName.Length * 2);
						// The UInt16 casts cap the right name at 32767 characters; longer names
						// would wrap around.
						privileges[0].MaximumLength = (UInt16)((privilegeName.Length + 1) * 2);

						// The count of 1 must match the size of the privileges array; LSA creates
						// the account entry if the SID had no rights yet.
						uint ret = LsaAddAccountRights(policyHandle, sid, privileges, 1);
						Marshal.FreeHGlobal(privileges[0].Buffer);
						error = LsaNtStatusToWinError(ret);
						if (error != 0)
						{
							return false;
						}
					}
					finally
					{
						LsaClose(policyHandle);
					}
					Marshal.FreeHGlobal(sid);
					return true;
				}
			}
		}

		/// <summary>
		/// 该方法从特定的账户移除一个或多个权限
		/// </summary>
		/// <param name="accountName">账户名</param>
		/// <param name="privilegeName">要指定的权限</param>
		public bool DelRight(string accountName, string privilegeName)
		{
			Int64 error = 0;
			IntPtr sid = IntPtr.Zero;
			int sidLength = 0;
			StringBuilder domainName = new StringBuilder();
			int domainNameLength = 0;
			int use = 0;
			// This is the two-step lookup again: size first, then fill.
			LookupAccountName(string.Empty, accountName, sid, ref sidLength, domainName, ref domainNameLength, ref use);

			domainName = new StringBuilder(domainNameLength);
			sid = Marshal.AllocHGlobal(sidLength);

			if (!LookupAccountName(string.Empty, accountName, sid, ref sidLength, domainName, ref domainNameLength, ref use))
			{
				return false;
			}
			else
			{
				LSA_UNICODE_STRING lsaSystemName = new LSA_UNICODE_STRING();
				IntPtr policyHandle = IntPtr.Zero;

				LSA_OBJECT_ATTRIBUTES objectAttributes = CreateLSAObject();
				uint ReturnCode = LsaOpenPolicy(ref lsaSystemName, ref objectAttributes, Access, out policyHandle);
				error = LsaNtStatusToWinError(ReturnCode);
				if (error == 0)
				{
					try
					{
						LSA_UNICODE_STRING[] privileges = new LSA_UNICODE_STRING[1];
						privileges[0] = new LSA_UNICODE_STRING();

						privileges[0].Buffer = Marshal.StringToHGlobalUni(privilegeName);
						privileges[0].Length = (UInt16)(privilegeName.Length * 2);
						privileges[0].MaximumLength = (UInt16)((privilegeName.Length + 1) * 2);

						// With AllRights set to false, only the single named right is removed; if
						// none remain, LSA removes the account from its database.
						uint ret = LsaRemoveAccountRights(policyHandle, sid, false, privileges, 1);
						Marshal.FreeHGlobal(privileges[0].Buffer);
						error = LsaNtStatusToWinError(ret);

						if (error != 0)
						{
							return false;
						}
					}
					finally
					{
						LsaClose(policyHandle);
					}
				}
				else
				{
					return false;
				}
				Marshal.FreeHGlobal(sid);
				return true;
			}
		}

		/// <summary>
		/// 该方法创建一个LSA_OBJECT_ATTRIBUTES结构体
		/// </summary>
		private LSA_OBJECT_ATTRIBUTES CreateLSAObject()
		{
			// This passes a zeroed structure; LsaOpenPolicy does not use the object attributes,
			// but it still needs a valid reference to one.
			return new LSA_OBJECT_ATTRIBUTES
			{
				Length = 0,
				RootDirectory = IntPtr.Zero,
				Attributes = 0,
				SecurityDescriptor = IntPtr.Zero,
				SecurityQualityOfService = IntPtr.Zero
			};
		}
		#endregion

	}
}
