/*
 * Turns a camera's admin-settings HTTP failure into an AdminSetManager.Code and reports it, and
 * starts the HWID query with a fixed parameter list. The constructor routes the inner adminSet's
 * exception callback to AdminExceptionForCCMT, so every request failure passes through that
 * mapping before it reaches the Except or OpenExcept handler.
 */
using System;
using Selnevel.Common.NetWork.AdminSet;
using Selnevel.Common.NetWork;
using System.Net;

namespace Selnevel.CameraMgrProc.Camera.Network
{
	/// <summary>
	/// HWID取得用のAdminSetManagerクラスです。
	/// </summary>
	public class AdminSetManagerForHWID : AdminSetManager
	{
		/// <summary>
		/// HWID取得で取得するパラメータ名リストです。
		/// 'hwid,ra02,ra00,aa05,ra01,ra13,ra12'をCSV形式で指定します。
		/// </summary>
		public static readonly string ADMIN_HWID_PARAM = "hwid,ra02,ra00,aa05,ra01,ra13,ra12";

		/// <summary>
		/// コンストラクターです。
		/// </summary>
		/// <param name="connectData">接続情報（ユーザー名/パスワード含む）</param>
		public AdminSetManagerForHWID(ConnectionData connectData)
			: base(connectData, true)
		{
			// Replacing the inner Except delegate means errors from Get reach
			// AdminExceptionForCCMT rather than any handler the base class set for adminSet.
			this.adminSet.Except = new HttpProtocol.ExceptionDelegate(this.AdminExceptionForCCMT);
		}

		/// <summary>
		/// HWID取得を開始します。
		/// </summary>
		public void GetHWID()
		{
			// The CSV constant is split on commas, so the base Get receives the seven names
			// "hwid", "ra02" and so on as separate items.
			Get(ADMIN_HWID_PARAM.Split(new char[] { ',' }));
		}

		/// <summary>
		/// 例外ハンドリング
		/// </summary>
		/// <param name="exception">発生した例外情報</param>
		public void AdminExceptionForCCMT(Exception exception)
		{
			if (Except != null)
			{
				// The default is Error, so a non-web exception, or a status code outside the four
				// listed, is reported as Error.
				AdminSetManager.Code code = AdminSetManager.Code.Error;

				if (exception is WebException)
				{
					WebException ex = (WebException)exception;

					if (ex.Response is HttpWebResponse)
					{
						switch (((HttpWebResponse)ex.Response).StatusCode)
						{
							case HttpStatusCode.Unauthorized:
							case HttpStatusCode.ProxyAuthenticationRequired:
								code = AdminSetManager.Code.ErrAuth;
								break;
							case HttpStatusCode.Forbidden:
								code = AdminSetManager.Code.ErrForbidden;
								break;
							case HttpStatusCode.NotFound:
								code = AdminSetManager.Code.NotFound;
								break;
						}
					}

					// A timeout is reported as Error even when the response carried a status that
					// mapped to another code.
					if (ex.Status == WebExceptionStatus.Timeout)
					{
						code = AdminSetManager.Code.Error;
					}
				}

				// If isOpen is false, OpenExcept is called when it is set, and Except otherwise.
				if (isOpen)
				{
					Except.Invoke(code);
				}
				else
				{
					(OpenExcept ?? Except).Invoke(code);
				}
			}
		}
	}
}
