using System.Runtime.InteropServices;

namespace DPTool
{
    /// <summary>
    /// libusb_interfaceが利用する暗号化/複号化必要となるinterface
    /// </summary>
    [GuidAttribute( "4ADB797E-0BAE-406e-AF20-CB610E2C425A" )]
    public interface ISymmetricEncrypt
	{
		#region プロパティ
		/// <summary>
		/// libusbinterfaceｌから利用するときに、区切る文字を取得（Delimiter）
		/// </summary>
        string DelimiterStr
		{
			// The implementation returns ",". EncryptDataForCom and WriteEncryptDataToHKCU join
			// encrypted bytes with it, and IsValidKey and DecryptDataForCom split on it, so the
			// writer and the reader must use the same value. It must stay exactly one character,
			// because the implementation passes it to Convert.ToChar. It must not be a hex digit,
			// because each byte is written as unpadded uppercase hex between delimiters.
			get;
		}
		#endregion

		#region メソッド

        /// <summary>
        /// バイト型配列を暗号化する
        /// </summary>
        /// <param name="source">元のバイト配列</param>
        /// <param name="dest">暗号化したバイト配列</param>
        void EncryptData(byte[] source, ref byte[] dest); 
        

		/// <summary>
		/// 文字列を暗号化する
		/// </summary>
		/// <param name="source">元の文字列</param>
		/// <param name="dest">暗号化した文字列</param>
		void  EncryptData(string source, ref string dest); 
        

        
		/// <summary>
		/// 文字列を暗号化する
		/// </summary>
		/// <param name="source">元の文字列</param>
		/// <param name="dest">暗号化したバイト配列</param>
		void   EncryptData(string source, ref byte[] dest); 
        
        

        
		/// <summary>
		/// バイト配列を複合す
		/// </summary>
		/// <param name="source">元のバイト配列</param>
		/// <param name="dest">複合したバイト配列</param>
		void DecryptData(byte[] source, ref byte[] dest); 
        
        	


		/// <summary>
		/// 文字列を複合す
		/// </summary>
		/// <param name="source">元の文字列</param>
		/// <param name="dest">複合した文字列</param>
		void DecryptData(string source, ref string dest); 
	
		

		/// <summary>
		/// バイト配列を複合する
		/// </summary>
		/// <param name="source">元のバイト配列</param>
		/// <param name="dest">複合した文字列</param>
		void DecryptData(byte[] source, ref string dest); 
        


        /// <summary>
        /// 暗号化したデータを利用して、レジスト値を比較し、一致するのであれば、trueを返す
        /// </summary>
        /// <param name="pensKey">friendryName</param>
        /// <param name="regKey">friendryName</param>
        /// <returns>一致するのであれば、true返す</returns>
        bool IsValidKey( string pensKey, string regKey);

        /// <summary>
        /// 暗号化したデータを利用して、ユーザーレジスト値書き込む
        /// </summary>
        /// <param name="source">暗号化したい文字列</param>
        void WriteEncryptDataToHKCU(string source,string keyname, string valuename);

        /// <summary>
        /// libusbInterfaceから利用する暗号化Methodを呼びこす
        /// </summary>
        /// <param name="source">暗号化したい文字列</param>
        /// <returns>icrxで変換した一つの文字列</returns>
        string EncryptDataForCom(string source);

        /// <summary>
        /// libusbInterfaceから利用する複合化のMethodを呼びこす
        /// </summary>
        /// <param name="source">icrxで変換した一つの文字列</param>
        /// <returns>複合化した文字列</returns>
        string DecryptDataForCom(string source);


        /// <summary>
        /// ドットが作成する回数を制限するかどうかよう暗号化される認証回数を取得する
        /// </summary>
        /// <returns>認証デデータ（trueで暗号化する、falseで暗号化しないで使用)</returns>
        bool IsAuthenticationNeed();
        #endregion

	}




}
