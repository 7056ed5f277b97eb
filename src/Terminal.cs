using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Text;
using Elmerex.FlashProgrammer;

namespace Elmerex.FlashProgrammer.Common
{
	/// <summary>
	///コンソールアプリの入出力を管理する
	/// </summary>
	public static class Terminal
	{
		/// <summary>
		/// クエリを使用して処理を続行するか否か
		/// </summary>
		public static bool NoQuery { get; set; } = false;

		/// <summary>
		/// プログレスバーを表示しない
		/// </summary>
		public static bool NoProgressBar { get; set; } = false;

		/// <summary>
		/// 色の有無について表す
		/// ※ UNIX系のシェルで色を設定すると意図しないエスケープシーケンスによって操作関連全てに影響を及ぼすため設定
		/// </summary>
		public static bool NoColor { get; set; } = false;

		/// <summary>
		/// トレースログの有無
		/// </summary>
		public static bool ShowTraceLog { get; set; } = false;

		/// <summary>
		/// トレースログ出力時の日時の表示の有無
		/// </summary>
		public static bool ShowTraceTime { get; set; } = false;

		/// <summary>
		/// コンソールへの入力の事前準備 (Queリクエストに使用)
		/// </summary>
		public static Queue<string> NextQueryInput = new Queue<string>();

		/// <summary>
		/// 結果ファイル
		/// </summary>
		public static Logger Log { get; } = new Logger();

		/// <summary>
		/// 通信ログファイル
		/// </summary>
		public static Logger TraceLog { get; } = new Logger();

		/// <summary>
		///プログレスバー
		/// </summary>
		public static Progress ProgressBar { get; } = new Progress();

		/// <summary>
		/// ログファイル作成クラス
		/// </summary>
		public class Logger
		{
			public void SetFile(string filePath)
			{
				// The directory is created only for a real path. An empty or blank path turns the
				// logger off.
				if (!filePath.IsNullOrWhiteSpace())
				{
					Elmerex.FlashProgrammer.Common.FilePath.CreateFileDirectory(filePath);
				}
				//フォルダのパス設定
				this.FilePath = filePath;
			}
			/// <summary>
			/// ファイルのパスを設定しているかを調べる
			/// </summary>
			/// <returns>true:パスを設定している false:パスを設定していない</returns>
			public bool IsActive => !this.FilePath.IsNullOrWhiteSpace();

			/// <summary>
			/// ファイルに指定の文字列を書き込む
			/// </summary>
			/// <param name="value">書き込みたい文字列</param>
			public void WriteLog(string value)
			{
				try
				{
					if (IsActive)
					{
						//ファイル書き込み
						File.AppendAllText(FilePath, value, Encoding.UTF8);
					}
				}
				catch
				{
					//書き込みに失敗する場合があるのでパスを一旦廃棄
					this.FilePath = "";
					// The path is emptied before rethrowing, so IsActive turns false and later
					// writes skip the file instead of failing again.
					throw;
				}
			}

			/// <summary>
			/// ファイルに指定の文字列を書き込む(改行あり)
			/// </summary>
			/// <param name="value">書き込みたい文字列</param>
			public void WriteLogLine(string value)
			{
				WriteLog(value + Environment.NewLine);
			}

			/// <summary>
			/// ファイルのパス
			/// </summary>
			public string FilePath { get; private set; } = "";
		}

		/// <summary>
		/// プログレスバーを表示させる処理
		/// </summary>
		public class Progress
		{
			int _currentProgress;
			int _total;
			int _current;
			const int BAR_SIZE = 60;
			string _cacheBarString;

			/// <summary>
			/// プログレスバーのアクティブ状態
			/// </summary>
			public bool IsActive { get; private set; }

			/// <summary>
			/// プログレスバーがキャンセルされているかどうか
			/// </summary>
			public bool IsCanceled { get; private set; } = false;

			/// <summary>
			/// プログレスバーが表示しているかどうか
			/// </summary>
			public bool VisibleProgressBar { get; private set; } = false;

			/// <summary>
			/// 現在の進捗状況(%、小数)
			/// </summary>
			double InternalProgress
			{
				get
				{
					// _total is 0 only if Start is called with 0; the double division then gives
					// NaN or infinity instead of throwing.
					return (((double)_current) * 100) / _total;
				}
			}

			/// <summary>
			/// 現在の進捗状況(x% 割合)
			/// </summary>
			public int CurrentProgress
			{
				get
				{
					return (int)Math.Round(InternalProgress);
				}
			}

			/// <summary>
			/// プログレスバーを表示するための文字列
			/// </summary>
			readonly string _barString = new string('=', BAR_SIZE) + ">" + new string(' ', BAR_SIZE);

			/// <summary>
			/// プログレスバーを表示する時に全体を覆う空白文字 
			/// </summary>
			readonly string _lineSpace = new string(' ', 80);

			/// <summary>
			/// Progress コンストラクタ
			/// </summary>
			public Progress()
			{
				Init(100); //プログレスバーのデフォルトは、パーセントでの表示
				//Ctrl-Cキーが押された時にCancelKeyPressイベントを発生させるようにする
				Console.CancelKeyPress += Console_CancelKeyPress;
			}

			/// <summary>
			/// Progress デストラクタ
			/// </summary>
			~Progress()
			{
				// The static Progress instance lives for the whole process, so this handler stays
				// attached until then.
				Console.CancelKeyPress -= Console_CancelKeyPress;
			}

			/// <summary>
			/// Ctrl-Cキーが押された時に呼ばれる
			/// </summary>
			/// <remarks>キャンセル値が設定されているときはキャンセルフラグを立てる</remarks>
			/// <param name="sender">送信者</param>
			/// <param name="e">イベント引数</param>
			void Console_CancelKeyPress(object sender, ConsoleCancelEventArgs e)
			{
				if (e.SpecialKey == ConsoleSpecialKey.ControlC)
				{
					// Stops the process from ending only while the bar is active. IsCanceled is
					// set either way, so callers poll it to abort.
					e.Cancel = IsActive; //アクティブならキャンセル
					IsCanceled = true;
				}
			}

			/// <summary>
			///プログレスバーを初期化する
			/// </summary>
			void Init(int total)
			{
				IsActive = false;
				IsCanceled = false;
				VisibleProgressBar = false;
				_total = total;
				_currentProgress = -1;
				_cacheBarString = "";
				_current = 0;
			}

			/// <summary>
			///プログレスバーの進捗を開始する
			/// </summary>
			public void Start(int total = 100)
			{
				// With NoProgressBar the state from the last Init is kept, IsActive stays false,
				// and all drawing calls return at once.
				if (Terminal.NoProgressBar)
				{
					return;
				}
				// Init clears IsCanceled, so a Ctrl-C from an earlier run does not cancel the new
				// one.
				Init(total);
				IsActive = true;
			}

			/// <summary>
			///プログレスバーの進捗を停止する
			/// </summary>
			public void Stop()
			{
				// Clears before deactivating, because ClearProgressBar does nothing once IsActive
				// is false.
				ClearProgressBar();
				IsActive = false;
			}

			/// <summary>
			///プログレスバーの表示をクリアする
			/// </summary>
			public void ClearProgressBar()
			{
				if (!IsActive)
				{
					return;
				}

				if (VisibleProgressBar)
				{
					// Overwrites the bar line with 80 spaces and returns the cursor, so the next
					// output starts at column 0. The bar is written with "\r" and no newline.
					Console.Error.Write("\r" + _lineSpace + "\r");
					VisibleProgressBar = false;
				}
			}

			/// <summary>
			///プログレスバーを再描画する (自動進捗)
			/// </summary>
			public void UpdateProgressBar()
			{
				if (!IsActive)
				{
					return; //アクティブでないなら何もしない
				}

				// Redraws only when the rounded percentage changes or the bar was cleared, which
				// keeps frequent calls from rewriting stderr each time.
				bool needUpdateFlag = _currentProgress != CurrentProgress;
				if (needUpdateFlag || !VisibleProgressBar)
				{
					// The cached string is rebuilt only on a new percentage. After a clear, the
					// same text is written again.
					if (needUpdateFlag || _cacheBarString.IsNullOrWhiteSpace())
					{
						_currentProgress = CurrentProgress;
						var firstBarLength = (int)Math.Floor((BAR_SIZE * _currentProgress) / 100.0);
						// Picks a 60-character window of _barString so that firstBarLength '='
						// signs end in '>'. Example: 50% gives firstBarLength 30 and start 31, so
						// the window is 29 '=', then '>', then 30 spaces. At 100% the start is 0
						// and the window is 60 '=' with no '>'.
						var startBarIndex = firstBarLength == BAR_SIZE ? 0 : (BAR_SIZE - firstBarLength + 1);
						_cacheBarString = $"\r{_currentProgress,4}% [{_barString.Substring(startBarIndex, BAR_SIZE)}]";
					}
					if (Terminal.NoColor)
					{
						Console.Error.Write(_cacheBarString);
					}
					else
					{
						Console.ForegroundColor = ConsoleColor.Cyan;
						Console.Error.Write(_cacheBarString);
						Console.ResetColor();
					}

					VisibleProgressBar = true;
				}
			}

			/// <summary>
			/// 進捗状況値を設定する (Tasksの実行などに使用)
			/// </summary>
			/// <remarks>進捗値は0からTotal値の間で収まるように調整する。</remarks>
			/// <param name="current">進捗値</param>
			public void SetProgress(int current)
			{
				// Keeps the percentage within 0..100, so the bar window never goes past
				// _barString.
				_current = Math.Clamp(current, 0, _total);
			}
		}

		/// <summary>
		/// コンソールに出力する
		/// </summary>
		/// <param name="value">文字列</param>
		static void ConsoleStandardWrite(string value)
		{
			// Write does not redraw the bar afterwards, so a partial line is not followed by a bar
			// on the same row. The next WriteLine redraws it.
			ProgressBar.ClearProgressBar();//プログレスバーをクリア
			Console.Write(value);
			Log.WriteLog(value);
		}

		/// <summary>
		///コンソールに改行付きの出力をする
		/// </summary>
		/// <param name="value"></param>
		static void ConsoleStandardWriteLine(string value)
		{
			ProgressBar.ClearProgressBar(); //プログレスバーをクリア
			Console.WriteLine(value);
			Log.WriteLogLine(value);
			// The bar goes to stderr after each full line, so stdout and the log file never
			// contain bar text.
			ProgressBar.UpdateProgressBar();//プログレスバーを再描画
		}

		/// <summary>
		/// 指定の文字を 色を指定せずに表示
		/// </summary>
		/// <param name="value">文字列</param>
		public static void Write(string value)
		{
			ConsoleStandardWrite(value);
		}

		/// <summary>
		/// 指定の文字を 指定の色で表示
		/// </summary>
		/// <param name="value">文字列</param>
		/// <param name="color">ConsoleColor (色)</param>
		public static void Write(string value, ConsoleColor color)
		{
			if (! NoColor)
			{
				Console.ForegroundColor = color;
			}

			ConsoleStandardWrite(value);
			if (! NoColor)
			{
				Console.ResetColor();
			}
		}

		/// <summary>
		/// 指定の文字を表示＋改行 色を指定せずに表示
		/// </summary>
		/// <param name="value">文字列</param>
		public static void WriteLine(string value)
		{
			ConsoleStandardWriteLine(value);
		}

		/// <summary>
		/// 改行のみ表示
		/// </summary>
		public static void WriteLine()
		{
			ConsoleStandardWriteLine("");
		}

		/// <summary>
		/// 指定の文字を表示＋改行　指定の色で表示
		/// </summary>
		/// <param name="value">文字列</param>
		/// <param name="color">ConsoleColor (色)</param>
		public static void WriteLine(string value, ConsoleColor color)
		{
			if (! NoColor)
			{
				Console.ForegroundColor = color;
			}

			ConsoleStandardWriteLine(value);
			if (! NoColor)
			{
				Console.ResetColor();
			}
		}

		/// <summary>
		///配列の文字列を改行を挟んで表示
		/// </summary>
		/// <param name="value">IEnumerable&lt;string&gt; 文字列のリスト</param>
		public static void WriteLines(IEnumerable<string> value)
		{
			foreach (string line in value)
			{
				WriteLine(line); //改行付きで出力
			}
		}

		/// <summary>
		///エラーメッセージ出力
		/// </summary>
		/// <param name="value">出力したいメッセージ</param>
		public static void WriteErrorMessage(string value)
		{
			Terminal.Write("[Error] ", ConsoleColor.Red);
			Terminal.WriteLine(value);
		}

		/// <summary>
		///警告メッセージ出力
		/// </summary>
		/// <param name="value">出力したいメッセージ</param>
		public static void WriteWarningMessage(string value)
		{
			Terminal.Write("[Warning] ", ConsoleColor.Yellow);
			Terminal.WriteLine(value);
		}

		/// <summary>
		///リクエストメッセージ
		/// </summary>
		/// <param name="message">リクエストメッセージ (...?)</param>
		/// <returns>入力した文字列</returns>
		public static string Query(string message)
		{
			Terminal.Write($"Enter {message}? ");
			if (NoQuery) //クエリ禁止なら処理を続行しない
			{
				// Prints "Cancel" so the log shows the prompt was not answered. Callers get an
				// empty string.
				Terminal.WriteLine("Cancel");
				return "";
			}
			else if (NextQueryInput.Any()) //キューがあるならバッファから引数を与える
			{
				// Queued answers are used before the console and echoed, so the log reads like
				// typed input.
				string r = NextQueryInput.Dequeue();
				Terminal.WriteLine(r);
				return r;
			}

			// Returns null when stdin has reached its end.
			return Console.ReadLine();
		}

		/// <summary>
		///通信ログ用のログ出力
		/// </summary>
		/// <param name="value">文字列</param> 
		public static void CommunicationLogWrite(string value)
		{
			// The trace file is written whether or not ShowTraceLog is set. ShowTraceLog only
			// controls the console echo, and that echo also lands in the result log.
			// ShowTraceTime prefixes the date and time to the file and the echo alike.
			if (ShowTraceTime)
			{
				value = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff ", CultureInfo.InvariantCulture) + value;
			}
			TraceLog.WriteLog(value); //ログファイルに文字列を書き込む
			if (ShowTraceLog)
			{
				Write(value, ConsoleColor.Magenta);
			}
		}

		/// <summary>
		///メモリ表示
		/// </summary>
		/// <param name="startAddress">開始アドレス</param>
		/// <param name="data">データ</param>
		/// <param name="viewSize">表示単位 (バイト数)</param>
		/// <param name="isBigEndian">表示する順番</param>
		public static void ViewMemory(uint startAddress, byte[] data, uint viewSize, bool isBigEndian)
		{
			// Empty data gives startAddress - 1, which wraps to 0xFFFFFFFF at startAddress 0, so
			// the loop below runs only when there is data.
			uint endAddress = (uint)(startAddress + data.Length - 1);//終了アドレス
			uint viewStartAddress = ((startAddress / 16) * 16);//表示開始アドレス アドレスを16の倍数で下丸める

			//ヘッダ表示
			if (viewSize == 4)
			{
				WriteLine("Address  | 00          04          08          0C         ");
			}
			else if (viewSize == 2)
			{
				WriteLine("Address  | 00    02    04    06    08    0A    0C    0E   ");
			}
			else
			{
				WriteLine("Address  | 00 01 02 03 04 05 06 07 08 09 0A 0B 0C 0D 0E 0F");
			}
			//区切り線
			WriteLine("---------+------------------------------------------------");
			//データ表示
			//バッファから1行ずつ配列を取り出して文を作る
			StringBuilder line = new StringBuilder();
			// Walks in steps of viewSize from the 16-aligned start, so addresses below
			// startAddress print as blank cells. Example: startAddress 0x1003, 3 bytes, viewSize 1
			// gives one row "00001000 | " with three blank cells, then 03 04 05; endAddress is
			// 0x1005.
			for (ulong addr = viewStartAddress; data.Length > 0 && addr <= endAddress; addr += viewSize)
			{
				if (line.Length == 0)
				{
					//行ヘッダ作成
					line.Append($"{((uint)addr).AlignDown(16):X8} | ");
				}
				// Negative for the leading padding cells; index is only used when addr >=
				// startAddress.
				int index = (int)(addr - startAddress);
				//行の中身作成
				if (viewSize == 4)
				{
					line.Append((addr < startAddress) ? "            " : $"{RfpConvert.ByteToUInt(data, isBigEndian, index):X8}    ");

				}
				else if (viewSize == 2)
				{
					line.Append((addr < startAddress) ? "      " : $"{RfpConvert.ByteToUShort(data, isBigEndian, index):X4}  ");

				}
				else
				{
					//Byte用
					line.Append((addr < startAddress) ? "   " : $"{data[index]:X2} ");
				}
				//コンソールへ出力
				if ((addr + viewSize) % 16 == 0)
				{
					WriteLine(line.ToString());
					line.Clear();
				}
			}
			//余りを表示
			if (line.Length > 0)
			{
				WriteLine(line.ToString());
			}
		}
	}
}
