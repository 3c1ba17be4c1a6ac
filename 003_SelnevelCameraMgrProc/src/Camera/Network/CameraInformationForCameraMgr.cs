/*
 * Reads camera operation info from loginfo.cgi on a BackgroundWorker and stores the latest
 * timestamp and info text in lastContents, which the GetLast methods then parse.
 * StartCameraInformation copies the request into a RequestInfo, and the worker builds the query
 * with GetCommandString. In Stream mode the worker reads multipart parts until the closing
 * boundary or cancellation, firing callbacks for each date part. In the other mode it reads one
 * response. Completion, cancellation or error is then reported by
 * CameraInformationWorkerCompleted. Info lines have the form name==value when this client set the
 * value and name:=value when another client did.
 */
using System;
using System.Threading;
using System.Windows;
using System.ComponentModel;
using System.Collections;
using System.Net;
using System.Reflection;
using Selnevel.Common.NetWork;

using VBAdminTools = Selnevel.Common.Tools.DoubleForVBAdminTools;
using Selnevel.Common.Tools;


namespace Selnevel.CameraMgrProc.Camera.Network
{
	/// <summary>
	/// カメラの動作状態を取得します。
	/// </summary>
	public class CameraInformationForCameraMgr : HttpProtocol
	{
		/// <summary>
		/// カメラ動作タイプです。
		/// </summary>
		public enum CameraInformationType : int
		{
			/// <summary>
			/// 未設定
			/// </summary>
			None = 0x00,

			/// <summary>
			/// カメラ動作を動的に取得します。
			/// </summary>
			Stream = 0x01,
		}

		/// <summary>
		/// 時刻設定操作者情報タイプです。
		/// </summary>
		public enum CameraOperator : int
		{
			/// <summary>
			/// 操作者不明
			/// </summary>
			Unknown = 0x00,

			/// <summary>
			/// 操作者は自分
			/// </summary>
			Me = 0x01,

			/// <summary>
			/// 操作者は他のクライアント
			/// </summary>
			AnotherClient = 0x02
		}

		/// <summary>
		/// 動作取得開始の処理完了後に呼び出すデリゲートの宣言です。
		/// </summary>
		/// <param name="cameraInfo">動作取得処理後のインスタンスを設定します。</param>
		public delegate void InfoCompletedDelegate(CameraInformationForCameraMgr cameraInfo);
		/// <summary>
		/// カメラの動作取得開始の処理完了後に呼び出すデリゲートです。
		/// </summary>
		public InfoCompletedDelegate CameraInformationCompleted;

		/// <summary>
		/// Gets the lines read for one stream part, joined with CRLF. It is called only from the
		/// Stream loop.
		/// </summary>
		public delegate void InfoForRawStreamCompletedDelegate(string cameraInfo);

		public InfoForRawStreamCompletedDelegate CameraInformationForRawStreamCompleted;

		/// <summary>
		/// カメラ動作の取得に渡される情報を保持するクラスです。
		/// </summary>
		private class RequestInfo
		{
			/// <summary>
			/// セッションIDを取得します。
			/// </summary>
			public string SessionID { get; set; }
			/// <summary>
			/// 動作取得の動作を取得します。
			/// </summary>
			public string[] Item { get; set; }
			/// <summary>
			/// カメラの動作タイプを取得します。
			/// </summary>
			public CameraInformationType Type { get; set; }
			/// <summary>
			/// タイムアウト時間（ms単位）を取得します。
			/// </summary>
			public int Timeout { get; set; }

			/// <summary>
			/// 指定した情報を使用して<see cref="RequestInfo"/>クラスの新しいインスタンスを初期化します。
			/// </summary>
			/// <param name="sessionID">カメラ動作取得のセッションIDを設定します。</param>
			/// <param name="item">動作取得の動作を設定します。</param>
			/// <param name="type">カメラの動作タイプを設定します。</param>
			/// <param name="timeout">カメラの動作の取得タイムアウト時間（ms単位）を設定します。</param>
			public RequestInfo(string sessionID, string[] item, CameraInformationType type, int timeout)
			{
				// The session ID and item array are copied, so changes the caller makes to its
				// array after the start do not reach the worker.
				this.SessionID = sessionID == null ? null : string.Copy(sessionID);
				if (item == null)
				{
					this.Item = null;
				}
				else
				{
					this.Item = new string[item.Length];
					item.CopyTo(this.Item, 0);
				}
				this.Type = type;
				this.Timeout = timeout;
			}
		}
		/// <summary>
		/// カメラ動作の取得結果に渡される情報を保持するクラスです。
		/// </summary>
		private class Contents : ICloneable
		{
			/// <summary>
			/// カメラ動作を取得した時刻を取得または設定する値です。
			/// </summary>
			public string Timestamp { get; set; }
			/// <summary>
			/// カメラ動作情報を取得または設定する値です。
			/// </summary>
			public string Information { get; set; }
			/// <summary>
			/// 操作者を指定出来る場合に'true'を返すプロパティです。
			/// </summary>
			public bool CanSpecifyOperator { get; set; }

			/// <summary>
			/// <see cref="Contents"/>クラスの新しいインスタンスを初期化します。
			/// </summary>
			public Contents()
			{
				this.Timestamp = string.Empty;
				this.Information = string.Empty;
				this.CanSpecifyOperator = false;
			}

			#region ICloneable メンバ

			public object Clone()
			{
				return new Contents()
				{
					Timestamp = this.Timestamp,
					Information = this.Information,
					CanSpecifyOperator = this.CanSpecifyOperator
				};
			}

			#endregion
		}
		/// <summary>
		/// Worker and query methods share this instance. Each stream part overwrites its fields,
		/// and CanSpecifyOperator stays true once set.
		/// </summary>
		private Contents lastContents;

		/// <summary>
		/// <see cref="CameraInformationForCameraMgr"/>クラスの新しいインスタンスを初期化します。
		/// </summary>
		public CameraInformationForCameraMgr(ConnectionData connectionData)
			: base(connectionData)
		{
			this.lastContents = new Contents();
		}

		/// <summary>
		/// カメラの動作取得を開始します。
		/// </summary>
		/// <param name="sessionID">カメラ動作の取得セッションIDを指定します。省略した場合はnullを指定します。</param>
		/// <param name="item">カメラ動作の取得内容を指定します。</param>
		/// <param name="type">カメラの動作タイプを指定します。</param>
		/// <param name="timeout">カメラ動作の取得タイムアウト時間（ms単位）を指定します。</param>
		/// <returns>カメラの動作の取得が開始された場合は'True'を返します。</returns>
		public bool StartCameraInformation(string sessionID, string[] item, CameraInformationType type, int timeout)
		{
			return StartCameraInformation(sessionID, item, type, timeout, null);
		}

		/// <summary>
		/// カメラの動作取得を開始します。
		/// </summary>
		/// <param name="sessionID">カメラ動作の取得セッションIDを指定します。省略した場合はnullを指定します。</param>
		/// <param name="item">カメラ動作の取得内容を指定します。</param>
		/// <param name="type">カメラの動作タイプを指定します。</param>
		/// <param name="timeout">カメラ動作の取得タイムアウト時間（ms単位）を指定します。</param>
		/// <param name="requestSetting"><see cref="RequestSettings"/>クラスのインスタンスを指定します。</param>
		/// <returns>カメラの動作の取得が開始された場合は'True'を返します。</returns>
		public bool StartCameraInformation(string sessionID, string[] item, CameraInformationType type, int timeout, RequestSettings requestSetting)
		{
			// Only one worker runs at a time, so a second start while the first is busy returns
			// false and sends no request.
			if (this.backgroundWorker != null && this.backgroundWorker.IsBusy)
			{
				return false;
			}

			try
			{
				this.backgroundWorker = new BackgroundWorker();
				this.backgroundWorker.WorkerSupportsCancellation = true;
				this.backgroundWorker.DoWork += new DoWorkEventHandler(this.CameraInformationWorker);
				this.backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.CameraInformationWorkerCompleted);
				// The argument is packed as {RequestInfo, RequestSettings}, and
				// CameraInformationWorker unpacks it by those indexes.
				this.backgroundWorker.RunWorkerAsync(new object[] { new RequestInfo(sessionID, item, type, timeout), requestSetting });
			}
			catch
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// カメラの動作取得を行います。
		/// </summary>
		/// <param name="sender">送信元オブジェクトを指定します。</param>
		/// <param name="args">イベントハンドラ引数を指定します。</param>
		private void CameraInformationWorker(object sender, DoWorkEventArgs args)
		{
			object[] ar = args.Argument as object[];
			RequestInfo info = ar[0] as RequestInfo;
			RequestSettings requestSetting = ar[1] as RequestSettings;
			BackgroundWorker worker = (BackgroundWorker)sender;

			try
			{
				if (requestSetting == null)
				{
					// RequestSettingsクラスのインスタンスが指定されなかった場合は既定の設定を使用する
					requestSetting = new RequestSettings();
				}

				// Digest is forced for both camera and proxy, and this overwrites the values on
				// the caller's RequestSettings instance.
				requestSetting.AuthenticMethodForCamera = RequestSettings.AuthenticMethodType.Digest;
				requestSetting.AuthenticMethodForProxy = RequestSettings.AuthenticMethodType.Digest;

				// A stream connection stays open between parts, so a read timeout would end it
				// while it is waiting for the next part.
				if (info.Type == CameraInformationType.Stream)
				{
					// タイムアウトを解除する
					requestSetting.ReadTimeout = -1;
				}

				if (base.Connect(GetCommandString(info), requestSetting))
				{
					if (info.Type == CameraInformationType.Stream)
					{
						// The value is null before any boundary, true at the first and false at
						// each later one. A second boundary with a session ID set makes the
						// operator distinguishable.
						bool? boundary = null;
						ArrayList raw = new ArrayList();
						while (!worker.CancellationPending)
						{
							string line;
							int length = -1;
							// Header lines are read up to the blank line. "--boundary--" returns
							// normally, so the completion handler then fires
							// CameraInformationCompleted.
							while (!string.IsNullOrEmpty(line = base.ReadLine()))
							{
								raw.Add(line);
								if (line.StartsWith("--boundary--"))
								{
									return;
								}
								else if (line.StartsWith("--boundary"))
								{
									boundary = boundary.HasValue ? false : true;
									length = -1;
									if (boundary.Value == false && this.lastContents.CanSpecifyOperator == false && string.IsNullOrEmpty(info.SessionID) == false)
									{
										this.lastContents.CanSpecifyOperator = true;
									}
								}
								else if (line.StartsWith("Content-Length: "))
								{
									// A non-numeric length makes int.Parse throw, and the catch
									// block rethrows it unless cancellation is pending.
									length = int.Parse(line.Replace("Content-Length: ", ""));
								}
							}
							// A part without a Content-Length header, or a stream that ends before
							// one, is reported as a ReceiveFailure WebException.
							if (length < 0)
							{
								Exception ex = new WebException("info.cgi read error", WebExceptionStatus.ReceiveFailure);
								throw ex;
							}

							// read description
							raw.Add(line = base.ReadLine());
							// A timestamp part only updates Timestamp. For example, with a length
							// of 30 and the 19-character line "timestamp=12345.678", 30-20=10
							// leftover characters are read and discarded.
							if (line.StartsWith("timestamp="))
							{
								this.lastContents.Timestamp = line.Substring("timestamp=".Length);

								int point = length - (line.Length + "\n".Length);
								if (0 < point)
								{
									base.ReadString(point);
								}
							}
							else if (line.StartsWith("date="))
							{
								// A date part is three lines, date=, code= and a message, combined
								// as "<date>    (<code>) :  <message>". Each line subtracts its
								// length plus 2 for CRLF from point. For example, lines of 15, 7
								// and 10 characters in a length of 40 leave 40-17-9-12=2.
								int point = length;

								string str = line.Substring("date=".Length);
								str += "    ";
								point -= line.Length + 2;
								line = base.ReadLine();
								str += "(" + line.Substring("code=".Length);
								str += ") :  ";
								point -= line.Length + 2;
								line = base.ReadLine();
								str += line;
								point -= line.Length + 2;
								raw.Add(this.lastContents.Information = str);

								// More three-line entries are read only while more than 5
								// characters, the length of "date=", remain. Each entry is
								// appended to Information after a newline.
								if (point > "date=".Length)
								{
									while (!string.IsNullOrEmpty(line = base.ReadLine()))
									{
										str = line.Substring("date=".Length);
										str += "    ";
										point -= line.Length + 2;
										line = base.ReadLine();
										str += "(" + line.Substring("code=".Length);
										str += ") :  ";
										point -= line.Length + 2;
										line = base.ReadLine();
										str += line;
										point -= line.Length + 2;
										raw.Add(this.lastContents.Information = this.lastContents.Information + "\n" + str);

										if (point <= "date=".Length)
										{
											break;
										}
									}
								}

								// In Stream mode this fires on the worker thread once per date
								// part, not through RunWorkerCompleted. Timestamp parts fire
								// nothing.
								if (this.CameraInformationCompleted != null)
								{
									this.CameraInformationCompleted(this);
								}
								if (raw.Count > 0 && this.CameraInformationForRawStreamCompleted != null)
								{
									this.CameraInformationForRawStreamCompleted(string.Join("\r\n", (string[])raw.ToArray(typeof(string))));
								}
							}

							// Clearing raw makes each raw callback carry only its own part, while
							// lastContents keeps the accumulated values.
							raw.Clear();
						}

						// キャンセル
						args.Cancel = true;
					}
					else
					{
						// The single response has a timestamp line followed by the info text. If
						// the first line is not a timestamp, lastContents keeps its previous
						// values.
						string line = base.ReadLine();
						if (line.StartsWith("timestamp="))
						{
							this.lastContents.Timestamp = line.Substring("timestamp=".Length);
							this.lastContents.Information = base.ReadAllString();
						}
					}
				}
			}
			catch
			{
				// A failure caused by cancelling, such as an aborted read, is reported as a
				// cancel. Any other failure is rethrown so that args.Error carries it to Except.
				if (worker.CancellationPending)
				{
					// キャンセル
					args.Cancel = true;
				}
				else
				{
					throw;
				}
			}
			finally
			{
				// The connection is closed on every path, including the return at the closing
				// boundary.
				base.Disconnect();
			}

			return;	// 取得処理完了
		}

		/// <summary>
		/// カメラ動作の取得完了処理を行います。
		/// 'CameraInformationCompleted'デリゲートを実行します。
		/// 'CameraInformationCompleted'デリゲートの変わりに'Cancelled'デリゲート/'Except'デリゲートが実行された場合は、
		/// 'CameraInformationCompleted'デリゲートの実行は行わず、'Cancelled'デリゲート/'Except'デリゲートに置き換えます。
		/// <see cref="HttpProtocol.Cancelled"/>
		/// <see cref="HttpProtocol.Except"/>
		/// </summary>
		/// <param name="sender">送信元オブジェクトを指定します。</param>
		/// <param name="args">イベントハンドラ引数を指定します。</param>
		private void CameraInformationWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
		{
			// Cancellation is checked first, then error, then success, so exactly one of
			// Cancelled, Except or CameraInformationCompleted runs, if it is set.
			if (args.Cancelled)
			{
				if (Cancelled != null)
				{
					Cancelled();
				}
			}
			else if (args.Error != null)
			{
				if (Except != null)
				{
					Except(args.Error);
				}
			}
			else
			{
				if (this.CameraInformationCompleted != null)
				{
					this.CameraInformationCompleted(this);
				}
			}
		}

		/// <summary>
		/// connectメソッドで渡すコマンドを作成して返します。
		/// </summary>
		/// <param name="info">カメラ動作の取得内容を渡します。</param>
		/// <returns>connectメソッドに渡すコマンドを文字列で返します。</returns>
		private string GetCommandString(RequestInfo info)
		{
			// For example, session "abc", items {"x","y"}, Stream and a timeout of 5000 give
			// "-wvlog-/loginfo.cgi?level=345&s=abc&item=x&item=y&type=stream&timeout=5000" once
			// the trailing "&" is removed.
			string str = "-wvlog-/loginfo.cgi?level=345&";
			if (info != null)
			{
				if (!string.IsNullOrEmpty(info.SessionID))
				{
					str += "s=" + info.SessionID;
					str += "&";
				}
				if (info.Item != null && info.Item.Length != 0)
				{
					foreach (string i in info.Item)
					{
						str += "item=" + i;
						str += "&";
					}
				}
				if (info.Type == CameraInformationType.Stream)
				{
					str += "type=stream";
					str += "&";
				}
				// A negative timeout leaves the parameter out, while 0 is sent as timeout=0.
				if (info.Timeout >= 0)
				{
					str += "timeout=" + info.Timeout;
					str += "&";
				}
				if (str.EndsWith("?"))
				{
					// ?が最後に入っている場合は削除
					str = str.Remove(str.Length - "?".Length);
				}
				else if (str.EndsWith("&"))
				{
					// &が最後に入っている場合は削除
					str = str.Remove(str.Length - "&".Length);
				}
			}
			return str;
		}

		/// <summary>
		/// カメラ動作の取得結果のタイムスタンプをdoubleで返します。
		/// タイムスタンプが取得できない場合は-1で返します。
		/// </summary>
		/// <returns>タイムスタンプをdoubleで返します。取得できない場合は-1で返します。</returns>
		public double GetLastTimestampDouble()
		{
			double result = -1;

			// The parse uses the current culture. An empty timestamp, as before any read, or text
			// that does not parse returns -1.
			if (!double.TryParse(this.lastContents.Timestamp, out result))
			{
				result = -1;
			}

			return result;
		}

		/// <summary>
		/// カメラ動作情報をパラメータ内容で問い合わせます。
		/// </summary>
		/// <param name="parameter">カメラ動作情報のパラメータ内容を指定します。</param>
		/// <param name="type">変換するオブジェクトの型を指定します。</param>
		/// <param name="camOperator">操作者情報が返されます。</param>
		/// <returns>カメラ動作情報の値が返されます。情報が見つからなかった場合はnullが返されます。</returns>
		public object GetLastCameraInformation(string parameter, Type type, out CameraOperator camOperator)
		{
			// The first line that starts with parameter and has a known operator wins. For
			// parameter "ab", "abc==1" gives the operator "c=" and is skipped, "ab==on" gives Me
			// with "on", and "ab:=5" gives AnotherClient only when CanSpecifyOperator is set,
			// otherwise Unknown.
			string[] splits = this.lastContents.Information.Split(
				new string[] { "\n" },
				StringSplitOptions.RemoveEmptyEntries);
			camOperator = CameraOperator.Unknown;

			foreach (string split in splits)
			{
				if (split.StartsWith(parameter))
				{
					// 取得結果内の操作者情報確認
					string ope = split.Substring(parameter.Length, "==".Length);
					string value = null;
					if (ope.CompareTo("==") == 0)
					{
						// 自身
						camOperator = CameraOperator.Me;
						value = split.Substring(parameter.Length + "==".Length);
					}
					else if (ope.CompareTo(":=") == 0)
					{
						// 他クライアント
						camOperator = this.lastContents.CanSpecifyOperator ? CameraOperator.AnotherClient : CameraOperator.Unknown;
						value = split.Substring(parameter.Length + ":=".Length);
					}
					if (value != null)
					{
						// 指定の型に変換
						return ChangeTypeFromString(value, type);
					}
				}
			}
			return null;	// 見つからなかった
		}

		/// <summary>
		/// カメラ動作情報の各行を配列で返します。
		/// </summary>
		/// <param name="parameters">カメラ動作情報のパラメータＩＤリストを指定します。</param>
		/// <param name="types">変換するオブジェクトの型リストを指定します。</param>
		/// <param name="camOperators">操作者情報が返されます。</param>
		/// <returns>カメラ動作情報の各行が返されます。情報が無い場合はnullが返されます。</returns>
		public object[] GetLastCameraInformationArray(string[] parameters, Type[] types, out CameraOperator[] camOperators)
		{
			// Null arrays, or parameters and types of different lengths, return null with
			// camOperators null.
			if (parameters == null || types == null || parameters.Length != types.Length)
			{
				camOperators = null;
				return null;
			}
			string[] splits = this.lastContents.Information.Split(
				new string[] { "\n" },
				StringSplitOptions.RemoveEmptyEntries);
			object[] result = null;

			camOperators = null;

			try
			{
				// The result holds every raw info line in order. types is used only for the length
				// check, and camOperators is sized to parameters and left at Unknown. An empty
				// info text returns null.
				if (splits.Length != 0)
				{
					result = new object[splits.Length];
				}
				camOperators = new CameraOperator[parameters.Length];

				int index = 0;
				foreach (string split in splits)
				{
					result[index] = split;
					index++;
				}
			}
			catch
			{
			}
			splits = null;

			return result;
		}

		/// <summary>
		/// 指定した型に指定した文字列を変換します。
		/// </summary>
		/// <param name="str">変換する文字列を指定します。</param>
		/// <param name="type">変換する型を指定します。</param>
		/// <returns>指定した型に変換できない場合はnullが返されます。</returns>
		private object ChangeTypeFromString(string str, Type type)
		{
			try
			{
				// Only the words enabled/on and disabled/off map to a bool, and any other text
				// returns null.
				if (type.Equals(typeof(bool)))
				{
					switch (str)
					{
						case "enabled":
						case "on":
							return true;
						case "disabled":
						case "off":
							return false;
						default:
							return null;
					}
				}
				else if (type.Equals(typeof(int[])))
				{
					// At least two comma-separated values are needed, so "3" returns null and
					// "1,2" returns {1,2}.
					string[] splits = str.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
					if (splits.Length <= 1)
					{
						return null;
					}
					int[] result = new int[splits.Length];
					for (int i = 0; i < splits.Length; i++)
					{
						result[i] = int.Parse(splits[i]);
					}
					return result;
				}
				else if (type.Equals(typeof(Rect)))
				{
					// A Rect needs exactly four colon-separated fields in the order
					// x:y:width:height.
					string[] splits = str.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
					if (splits.Length != 4)
					{
						return null;
					}
					// カメラ側からの情報はローカル依存
					double x = VBAdminTools.Parse(splits[0]);
					double y = VBAdminTools.Parse(splits[1]);
					double width = VBAdminTools.Parse(splits[2]);
					double height = VBAdminTools.Parse(splits[3]);
					return new Rect(x, y, width, height);
				}
				else
				{
					// Other types use a public static Parse(string) found by reflection, such as
					// on int or double. Types without one fall to Convert.ChangeType, and any
					// exception returns null.
					MethodInfo method = type.GetMethod("Parse", new Type[] { typeof(string) });
					if (method != null)
					{
						object[] arguments = new object[] { str };
						return method.Invoke(null, arguments);	// staticなメソッドの為、objectにnullを指定
					}
				}
				return Convert.ChangeType(str, type);
			}
			catch
			{
				return null;
			}
		}
	}
}
