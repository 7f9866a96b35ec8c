/*
 * Holds the application's Japanese user-facing text as public static members of TR, grouped into
 * mailbox server errors, progress dialog labels, result messages, error texts and forwarding
 * messages. Callers read the members directly, and nothing here does more than build strings.
 */
using System;

using System.Windows.Forms;


using Microsoft.Win32;


namespace PGCWatcher
{
	public class TR
	{
		/// <summary>
		/// These are static fields rather than const because they concatenate Environment.NewLine,
		/// which is not a compile-time constant. Each one ends with the same line saying the
		/// mailbox function is stopped temporarily.
		/// </summary>
		public static string Box_Err_NoURL
				= "私書箱サーバーのURLが指定されていません。" + Environment.NewLine +
				  "私書箱機能を一時的に停止します。";

		public static string Box_Err_InvalidURL
				= "私書箱サーバーのURLが不正です。" + Environment.NewLine +
				  "私書箱機能を一時的に停止します。";

		public static string Box_Err_NoUserID
				= "私書箱ユーザーIDが指定されていません。" + Environment.NewLine +
				  "私書箱機能を一時的に停止します。";

		public static string Box_Err_InvalidUserID
				= "この私書箱ユーザーIDは登録されていません。" + Environment.NewLine +
				  "私書箱機能を一時的に停止します。";

		public static string Box_Err_WrongPassword
				= "私書箱パスワードが一致しません。パスワードを確認してください。" + Environment.NewLine +
			      "私書箱機能を一時的に停止します。";

		/// <summary>
		/// The first two string pieces are joined with no separator, so both sentences show on one
		/// line, followed by a line break.
		/// </summary>
		public static string Box_Err_UnknownMessage
				= "私書箱から認識できない応答を受信しました。" +
				  "詳しくは私書箱サーバー管理者に連絡してください。" + Environment.NewLine +
				  "私書箱機能を一時的に停止します。";

		/// <summary>
		/// Built the same way as the one above: two sentences on the first line, then the stop
		/// notice.
		/// </summary>
		public static string Box_Err_NetworkErr
				= "私書箱サーバーにアクセスできませんでした。" +
				  "ネットワークの状態を確認してください。" + Environment.NewLine +
				  "私書箱機能を一時的に停止します。";

		public static string Box_Err_UnkownErr
				= "私書箱サーバーで原因不明のエラーが発生しました。" + Environment.NewLine +
				  "私書箱機能を一時的に停止します。";

		public static string Box_Err_NoResponse
				= "私書箱サーバーから応答がありません。URLを確認してください。" + Environment.NewLine +
				  "私書箱機能を一時的に停止します。";

		// ProgressDialogで使用
		public const string PrgrsDlgTitle = "受信ファイル処理";
		public const string PrgrsDlgCloseBtn = "閉じる";
		/// <summary>
		/// The On and Off pair gives the two labels for one results toggle button, with arrows
		/// pointing in opposite directions.
		/// </summary>
		public const string PrgrsDlgResultsBtnOn = "<< 結果";
		public const string PrgrsDlgResultsBtnOff = "結果 >>";
		public const string PrgrsDlgCopyBtn = "コピー";
		public const string PrgrsDlgDataList = "データ";
		public const string PrgrsDlgMessageList = "メッセージ";

		public const string Txt_Post = "転送";

		public const string Txt_Unknown = "不明";

		public const string Txt_LeavePgcDirName = "未処理PGC";

		// 結果
		public const string Msg_Null = "";
		public const string Msg_Start = "受信ファイルを処理中";
		public const string Msg_Finish = "処理完了";

		// 処理済みPGCファイルに記録するエラーメッセージ
		public const string Err_GuestUser = "PGCWatcherはゲストユーザーでは利用できません。";
		/// <summary>
		/// Plain const strings with no line breaks, so each can be used anywhere a compile-time
		/// constant is needed.
		/// </summary>
		public const string Err_Common = "エラーが発生しました。";
		public const string Err_Net = "ネットワークエラーが発生しました。URLを確認してください。";
		public const string Err_NoFile = "ファイルが存在しません。";
		public const string Err_NotPGC = "PGCファイルではありません。";
		public const string Err_InvalidPGC = "PGCファイルが不正です。";
		public const string Err_Unknown = "原因不明のエラーが発生しました。";
		public const string Err_Notify = "アプリケーションの起動に失敗しました。";
		public const string Err_NoApp = "対応するアプリケーションが見つかりません。";
		public const string Err_InvalidPen = "このデジタルペンは利用できません。";
		public const string Err_EmptyPGC = "PGCファイルにデータが含まれていません。";

		// アンケート回答送信 処理済みPGCファイルに記録するメッセージ
		public const string Ash_OK = "";
		/// <summary>
		/// These share the Ash_ prefix and upper-case names, unlike the Err_ group above.
		/// </summary>
		public const string Ash_APPLICATION_ERROR = "転送先でアプリケーションエラーが発生しました。";
		public const string Ash_NO_APPLICATION = "転送先に対応するアプリケーションが存在しません。";
		public const string Ash_INVALID_PEN = "転送先はこのペンには対応していません。";
		public const string Ash_INVALID_PGC = "転送先でファイルを認識できませんでした。";
		public const string Ash_NO_MESSAGE = "転送先から応答がありません。";
		public const string Ash_UNKNOWN_ERROR = "転送先で原因不明のエラーが発生しました。";
		public const string Ash_UNKNOWN_MESSAGE = "転送先から認識できない応答を受信しました。";

		// PadMsgTips用
		public const string PadMsg_Title	  = "PGCWatcher";
		/// <summary>
		/// The only message for the PadMsg title above, about an expired license.
		/// </summary>
		public const string PadMsg_InvalidDate = "ライセンスの有効期限が過ぎています。プロバイダーに連絡してください。";

	}
}
