/*
 * Starts external programs for a selected camera: browser pages for administration and settings,
 * and two installed desktop tools. The three browser launchers make the same choice. They use
 * iexplore.exe under Program Files when it exists and the camera does not prefer the standard
 * browser. Otherwise they pass the URI to Process.Start, unless the camera reports IsWPF, which
 * counts as a failure. The two tool launchers find an install folder in the registry, append the
 * executable name and pass connection details on the command line, with QuoteArgument escaping the
 * address and user name. Every launcher returns true on success; otherwise it shows an error box,
 * logs and returns false.
 */
using Selnevel.CameraMgrProc.Camera.Base;
using Selnevel.CameraMgrProc.Utilities;
using Selnevel.CameraMgrProc.Utilities.Log;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Selnevel.CameraMgrProc.Utilities.Msg;

namespace Selnevel.CameraMgrProc.LaunchTools.Tools
{
	/// <summary>
	/// Every method is static and catches its own exceptions, so callers only ever see the boolean
	/// result.
	/// </summary>
	public class LaunchTools
	{
		private const string ANGLE_TOOL_NAME = "angle.exe";

		private const string RV_TOOL_NAME = "record.exe";

		private const string RV_TOOL_PATH = "C:\\Program Files\\Selnevel\\WebView\\RecordedVideoUtility\\";

		/// <summary>
		/// Built once when the type is first used, from the Program Files folder of the running
		/// process; a 32-bit process on 64-bit Windows gets the x86 Program Files folder.
		/// </summary>
		public static string IEXPLORE_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Internet Explorer\\iexplore.exe");

		private const string REG_SUB_KEY_UNINSTALL = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\";

		private const string REG_SUB_KEY_INST_TOOLS = "SOFTWARE\\Selnevel\\Webview\\InstalledTools\\";

		private const string REG_SUB_KEY_RECORDED_VIDEO_UTILITY = "SOFTWARE\\Selnevel\\Webview\\RecordedVideoUtility\\";

		private const string REG_KEY_INSTALL_LOCATION = "InstallLocation";

		private const string REG_KEY_RECORD_GUID = "Record";

		private const string REG_KEY_RECORD_DISPLAY_VERSION = "DisplayVersion";

		/// <summary>
		/// Uninstall subkey names that LaunchAngleSettingTools tries in array order; the first one
		/// with a non-empty InstallLocation wins.
		/// </summary>
		private static string[] agRegKeyList = new string[6] { "{B78A53FA-AB68-4127-A4AA-3841AA88143A}", "{CCBC3FC3-72F5-4ADD-840A-3354FB1DD54E}", "{3CE9FB34-3868-4019-8F08-7CD15B73359E}", "{572E3F25-7B8A-4110-8C2B-18363492AE56}", "{0265CF27-0142-4877-9D67-0EF2DC800BBC}", "{31993FC3-E55E-42F2-B9B8-BA14EFA5893A}" };

		/// <summary>
		/// Uninstall subkey names that LaunchRVUtility searches the same way, but only when the
		/// InstalledTools key has no Record value.
		/// </summary>
		private static string[] rvRegKeyList = new string[3] { "{FC1D8966-86DB-4081-98B8-8AADF6C9AD28}", "{B9FB9825-3D15-40F4-A4D9-C4B2D37AB404}", "{FAAE4C3A-E5BD-45C6-B0A7-A497FE6E8D41}" };

		/// <summary>Starts the standard browser that enters the URI added to camera admin pages.</summary>
		/// <returns>Boolean : result</returns>
		/// <param name="targetCamera">CameraBase : Camera information</param>
		public static bool LaunchAdminViewer(CameraBase targetCamera)
		{
			try
			{
				// Connection data is written to the registry only when the JavaScript viewer URI
				// differs from the plain one, so the registry is left untouched when the two URIs
				// match.
				if (!targetCamera.GetJSAdminViewerUri().Equals(targetCamera.GetAdminViewerUri()))
				{
					targetCamera.WriteConnectionDataToRegistory();
				}
				string adminViewerUri = targetCamera.GetAdminViewerUri();
				// Both conditions must hold to use iexplore.exe; a missing executable, or a camera
				// that prefers the standard browser, sends the URI down the else branch.
				if (File.Exists(IEXPLORE_PATH) && !targetCamera.IsStandardBrowserPriority())
				{
					new Process
					{
						StartInfo = new ProcessStartInfo(IEXPLORE_PATH)
						{
							Arguments = adminViewerUri
						}
					}.Start();
				}
				else
				{
					// A WPF camera has no standard-browser fallback here, so this path reports
					// failure without starting anything.
					if (targetCamera.IsWPF())
					{
						CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Error_ApplicationStartFailed, Utils.GetResourceString("Other_AdminViewer"), false);
						Log.PutLog(Log.LogLevel.ERROR, 0, "ADV", targetCamera.CamData.IPv4Address, "AdminViewer Start Falied.");
						return false;
					}
					Process.Start(adminViewerUri);
				}
				Log.PutLog(Log.LogLevel.INFO, 0, "ADV", targetCamera.CamData.IPv4Address, "AdminViewer Start : " + adminViewerUri);
				return true;
			}
			catch (Exception)
			{
				// Any exception from the URI getters, the registry write or the process start
				// lands here, and the user sees the same message as in the WPF case.
				CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Error_ApplicationStartFailed, Utils.GetResourceString("Other_AdminViewer"), false);
				Log.PutLog(Log.LogLevel.ERROR, 0, "ADV", targetCamera.CamData.IPv4Address, "AdminViewer Start Falied.");
				return false;
			}
		}

		/// <summary>Starts the standard browser that enters the URI added to camera setting pages.</summary>
		/// <returns>Boolean : result</returns>
		/// <param name="targetCamera">CameraBase : Camera information</param>
		/// <param name="toolType">CameraBase.SettingStatusType : Setting Status</param>
		public static bool LaunchAdminTools(CameraBase targetCamera, CameraBase.SettingStatusType toolType)
		{
			try
			{
				// Unlike LaunchAdminViewer, this always writes connection data and language mode
				// before the URI is built, so those registry values are current when the page
				// opens.
				targetCamera.WriteConnectionDataToRegistory();
				targetCamera.WriteLangModeToRegistory();
				// The settings page name is the enum member's name in lower case; GetAdminToolsUri
				// receives this string, not the enum.
				string toolName = toolType.ToString().ToLower();
				if (toolType == CameraBase.SettingStatusType.Intelligent)
				{
					toolName = "intelligent";
				}
				string adminToolsUri = targetCamera.GetAdminToolsUri(toolName);
				if (File.Exists(IEXPLORE_PATH) && !targetCamera.IsStandardBrowserPriority())
				{
					new Process
					{
						StartInfo = new ProcessStartInfo(IEXPLORE_PATH)
						{
							Arguments = adminToolsUri
						}
					}.Start();
				}
				else
				{
					if (targetCamera.IsWPF())
					{
						// Resource keys and the failure log use the enum name with its original
						// casing ("Other_" plus the member name), while the success log below uses
						// the lower-cased name.
						CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Error_ApplicationStartFailed, Utils.GetResourceString("Other_" + toolType), false);
						Log.PutLog(Log.LogLevel.ERROR, 0, "ADT", targetCamera.CamData.IPv4Address, "AdminTools(" + toolType.ToString() + ") Start Falied.");
						return false;
					}
					Process.Start(adminToolsUri);
				}
				Log.PutLog(Log.LogLevel.INFO, 0, "ADT", targetCamera.CamData.IPv4Address, "AdminTools(" + toolName + ") Start : " + adminToolsUri);
				return true;
			}
			catch (Exception)
			{
				CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Error_ApplicationStartFailed, Utils.GetResourceString("Other_" + toolType), false);
				Log.PutLog(Log.LogLevel.ERROR, 0, "ADT", targetCamera.CamData.IPv4Address, "AdminTools(" + toolType.ToString() + ") Start Falied.");
				return false;
			}
		}

		/// <summary>Starts the standard browser that enters the URI added to camera setting pages.</summary>
		/// <returns>Boolean : result</returns>
		/// <param name="targetCamera">CameraBase : Camera information</param>
		/// <param name="toolType">CameraBase.SettingStatusType : Tool type</param>
		public static bool LaunchJavascriptAdminTools(CameraBase targetCamera, CameraBase.SettingStatusType toolType)
		{
			try
			{
				// No registry writes come before this launch; the URI is built directly from the
				// enum value.
				string javascriptAdminToolsUri = targetCamera.GetJavascriptAdminToolsUri(toolType);
				if (File.Exists(IEXPLORE_PATH) && !targetCamera.IsStandardBrowserPriority())
				{
					new Process
					{
						StartInfo = new ProcessStartInfo(IEXPLORE_PATH)
						{
							Arguments = javascriptAdminToolsUri
						}
					}.Start();
				}
				else
				{
					if (targetCamera.IsWPF())
					{
						CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Error_ApplicationStartFailed, Utils.GetResourceString("Other_" + toolType), false);
						Log.PutLog(Log.LogLevel.ERROR, 0, "ADT", targetCamera.CamData.IPv4Address, "AdminTools(" + toolType.ToString() + ") Start Falied.");
						return false;
					}
					Process.Start(javascriptAdminToolsUri);
				}
				Log.PutLog(Log.LogLevel.INFO, 0, "ADT", targetCamera.CamData.IPv4Address, "AdminTools(" + toolType.ToString() + ") Start : " + javascriptAdminToolsUri);
				return true;
			}
			catch (Exception)
			{
				CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Error_ApplicationStartFailed, Utils.GetResourceString("Other_" + toolType), false);
				Log.PutLog(Log.LogLevel.ERROR, 0, "ADT", targetCamera.CamData.IPv4Address, "AdminTools(" + toolType.ToString() + ") Start Falied.");
				return false;
			}
		}

		/// <summary>Starts the AngleSetting tool.</summary>
		/// <returns>Boolean : result</returns>
		/// <param name="targetCamera">CameraBase : Camera information</param>
		public static bool LaunchAngleSettingTools(CameraBase targetCamera)
		{
			try
			{
				// regValue keeps the chosen install folder, and regValue2 holds each candidate as
				// it is read.
				string regValue = string.Empty;
				string regValue2 = string.Empty;
				string[] keyList = agRegKeyList;
				foreach (string regKey in keyList)
				{
					// ReadRegistryValueForAngle returns an object; "as string" turns a non-string
					// or missing value into null, and the empty check then skips it.
					regValue2 = RegistryControl.ReadRegistryValueForAngle("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\\\" + regKey, "InstallLocation") as string;
					if (!string.IsNullOrEmpty(regValue2))
					{
						regValue = regValue2;
						break;
					}
				}
				// An empty value here means none of the listed uninstall keys gave a location.
				if (string.IsNullOrEmpty(regValue))
				{
					CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Error_ApplicationStartFailed, Utils.GetResourceString("Other_Angle"), false);
					Log.PutLog(Log.LogLevel.ERROR, 0, "ANGL", targetCamera.CamData.IPv4Address, "AngleSettingTool is not found.");
					return false;
				}
				// The folder and file name are joined with no separator, so the InstallLocation
				// value must end with a backslash for the path to resolve.
				string toolPath = regValue + "angle.exe";
				// Square brackets are trimmed from the address before quoting, as around an IPv6
				// literal: [fe80::1] becomes fe80::1 wrapped in double quotes.
				string validIPAddress = QuoteArgument(targetCamera.CamData.GetValidIPAddress().Trim('[', ']'));
				new Process
				{
					// The arguments read "-connect address user password port ssl". The password
					// is sent as Base64 of its UTF-8 bytes, so abc becomes YWJj, which needs no
					// quoting. SSL is sent as 1 or 0. A null password makes GetBytes throw, and
					// the catch turns that into a failure.
					StartInfo = new ProcessStartInfo(toolPath)
					{
						Arguments = string.Format("-connect {0} {1} {2} {3} {4}", validIPAddress, QuoteArgument(targetCamera.CamData.User), Convert.ToBase64String(Encoding.UTF8.GetBytes(targetCamera.CamData.Password)), targetCamera.CamData.PortNum, targetCamera.CamData.IsUseSSL ? "1" : "0")
					}
				}.Start();
				// The success log records the quoted address, quotes included, while the failure
				// logs record the raw IPv4 address.
				Log.PutLog(Log.LogLevel.INFO, 0, "ANGL", validIPAddress, "AngleSettingTool Start : " + toolPath);
				return true;
			}
			catch (Exception)
			{
				CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Error_ApplicationStartFailed, Utils.GetResourceString("Other_Angle"), false);
				Log.PutLog(Log.LogLevel.ERROR, 0, "ANGL", targetCamera.CamData.IPv4Address, "AngleSettingTool Start Falied.");
				return false;
			}
		}

		/// <summary>Starts the RV utility.</summary>
		/// <returns>Boolean : result</returns>
		/// <param name="targetCamera">CameraBase : Camera information</param>
		public static bool LaunchRVUtility(CameraBase targetCamera)
		{
			try
			{
				string regValue = string.Empty;
				// The lookup has three stages. A DisplayVersion value under the utility's own key
				// selects the fixed install folder. Otherwise, the Record value under
				// InstalledTools names an uninstall subkey whose InstallLocation is used. Only
				// when Record is absent are the listed uninstall keys tried.
				string regValue2 = RegistryControl.ReadRegistryValueForAngle("SOFTWARE\\Selnevel\\Webview\\RecordedVideoUtility\\", "DisplayVersion") as string;
				if (!string.IsNullOrEmpty(regValue2))
				{
					regValue = "C:\\Program Files\\Selnevel\\WebView\\RecordedVideoUtility\\";
				}
				else
				{
					// If Record exists but its uninstall entry has no InstallLocation, regValue
					// stays empty and the listed keys are never tried.
					regValue2 = RegistryControl.ReadRegistryValueForAngle("SOFTWARE\\Selnevel\\Webview\\InstalledTools\\", "Record") as string;
					if (!string.IsNullOrEmpty(regValue2))
					{
						regValue2 = RegistryControl.ReadRegistryValueForAngle("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\\\" + regValue2, "InstallLocation") as string;
						if (!string.IsNullOrEmpty(regValue2))
						{
							regValue = regValue2;
						}
					}
					else
					{
						string[] keyList = rvRegKeyList;
						foreach (string regKey in keyList)
						{
							regValue2 = RegistryControl.ReadRegistryValueForAngle("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\\\" + regKey, "InstallLocation") as string;
							if (!string.IsNullOrEmpty(regValue2))
							{
								regValue = regValue2;
								break;
							}
						}
					}
				}
				// An empty value here means none of the three stages found a folder.
				if (string.IsNullOrEmpty(regValue))
				{
					CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Error_ApplicationStartFailed, Utils.GetResourceString("Other_Record"), false);
					Log.PutLog(Log.LogLevel.ERROR, 0, "ADT", targetCamera.CamData.IPv4Address, "RV-Utility is not found.");
					return false;
				}
				// Uses the same command-line layout and quoting as the angle tool.
				string toolPath = regValue + "record.exe";
				string validIPAddress = QuoteArgument(targetCamera.CamData.GetValidIPAddress().Trim('[', ']'));
				new Process
				{
					StartInfo = new ProcessStartInfo(toolPath)
					{
						Arguments = string.Format("-connect {0} {1} {2} {3} {4}", validIPAddress, QuoteArgument(targetCamera.CamData.User), Convert.ToBase64String(Encoding.UTF8.GetBytes(targetCamera.CamData.Password)), targetCamera.CamData.PortNum, targetCamera.CamData.IsUseSSL ? "1" : "0")
					}
				}.Start();
				Log.PutLog(Log.LogLevel.INFO, 0, "ADT", validIPAddress, "RV-Utility Start : " + toolPath);
				return true;
			}
			catch (Exception)
			{
				CameraMgrProc.MessageBox.Show(CameraMgrMessageBox.MessageCode.Error_ApplicationStartFailed, Utils.GetResourceString("Other_Record"), false);
				Log.PutLog(Log.LogLevel.ERROR, 0, "ADT", targetCamera.CamData.IPv4Address, "RV-Utility Start Falied.");
				return false;
			}
		}

		/// <summary>Quotes a value as a single command line argument.</summary>
		/// <returns>String : quoted argument</returns>
		/// <param name="value">String : argument value</param>
		private static string QuoteArgument(string value)
		{
			// Follows the Windows command-line rule that backslashes are literal unless they come
			// before a double quote. A run of n backslashes before an embedded quote becomes 2n+1,
			// and before the closing quote it becomes 2n.
			StringBuilder builder = new StringBuilder("\"");
			int backslashCount = 0;
			// A null value produces an empty quoted argument.
			foreach (char ch in value ?? string.Empty)
			{
				if (ch == '\\')
				{
					backslashCount++;
					continue;
				}
				// Pending backslashes are flushed here: doubled plus one when escaping a quote,
				// unchanged before any other character. For example, a\"b becomes "a\\\"b".
				builder.Append('\\', (ch == '"') ? (backslashCount * 2 + 1) : backslashCount);
				backslashCount = 0;
				builder.Append(ch);
			}
			// Trailing backslashes are doubled so the closing quote is not escaped; for example,
			// C:\dir\ becomes "C:\dir\\".
			builder.Append('\\', backslashCount * 2);
			builder.Append('"');
			return builder.ToString();
		}
	}
}
