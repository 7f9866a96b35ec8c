using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace DPTool
{
    /// <summary>
    /// ペンライセンス用ドットが創成回数を制限するかどうかのチェック実装クラス
    /// </summary>
    [GuidAttribute( "EF8B77C6-5391-4cf0-B4B5-94610AC497E8" )]
    public interface IPadLicense
	{

        #region ライセンスapi群

        /// <summary>
        /// 印刷ページのid を利用して、ライセンスpadファイルのpathを取得
        /// </summary>
        /// <param name="page">印刷ページのid（string)"11.23.33.144"で</param>
        /// <param name="localYear">現在使われているローカルの年</param>
        /// <param name="localMonth">現在使われているローカルの月</param>
        /// <param name="localDay">現在使われているローカルの日</param>
        /// <returns>"11.23.33"の対応したpadライセンスファイルがないであれば、true返す</returns>
        bool IsValidLicenseFromLocalDay(string page, int localYear, int localMonth, int localDay);

        /// <summary>
        /// 印刷ページのid を利用して、ライセンスpadファイルのpathを取得
        /// </summary>
        /// <param name="page">印刷ページのid（string)"11.23.33.144"で</param>
        /// <returns>"11.23.33"の対応したpadライセンスファイルないであれば、true返す</returns>
        bool IsValidLicense(string page);



        /// <summary>
        /// 印刷ページのid を利用して、ライセンスpadファイルのpathを取得
        /// </summary>
        /// <param name="page">印刷ページのid（string)"11.23.33.144"</param>
        /// <returns>"11.23.33"の対応したpadライセンスファイルあるであれば、ライセンスファイルのパス。ないであれば、空文字列を返す</returns>
        string GetLicenseFileName(string page);

        /// <summary>
        /// ドットが創成回数を制限するかどうかのチェックする。
        /// </summary>
        bool IsLicenseCheckNeed();
        #endregion

    }
}
