/*
 * Decides whether a printed page id may still be used. It looks for a license .pad file that
 * covers the id and compares that file's expiry date with a local calendar day. GetLicenseFileName
 * reads a folder path from a local-machine registry value, lists the .pad files whose names match
 * the id's first part, and returns the first one that either contains the exact id or whose range
 * includes it. IsValidLicenseFromLocalDay reads the expiry date from that file, and IsValidLicense
 * supplies today's local date; a page with no matching file counts as valid. IsLicenseCheckNeed
 * separately reads a registry flag that defaults to true.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Resources;
using System.Runtime.InteropServices;

namespace DPTool
{
    /// <summary>
    /// ペンライセンス用ドットが創成回数を制限するかどうかのチェック実装クラス
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [GuidAttribute( "44810664-B726-4da1-9BED-22C97C233AD7" )]
    public class PadLicense:IPadLicense
	{
		#region 定数

		/// <summary>
		/// Subkey under HKEY_LOCAL_MACHINE; its value named by PADS_STRING_NAME holds the folder
		/// that is searched for .pad files.
		/// </summary>
		private const string PADS_KEY_NAME = @"SOFTWARE\Anoto\4.1";
		private const string PADS_STRING_NAME = "CommonPadFolder";

		private const int PAGE = 0;
		private const int BOOK = 1;
		private const int SHELF = 2;
		private const int SEGMENT = 3;

		#endregion
        #region publicクラス
        /// <summary>
        /// インスタンスを初期化
        /// </summary>
        public PadLicense()
        {
        }

        /// <summary>
        /// Selftest : Start
        /// </summary>
        public void SelfTest()
        {
            // Calls IsValidLicense on fixed ids and discards every result, so it only exercises
            // the lookup and date parsing; any exception reaches the caller.
            string[] tests = { 
								 "11.22.33.43", 
								 "11.22.33.44", 
								 "11.22.33.45", 
								 "11.22.50.50", 
								 "11.30.44.55", 
								 "11.22.33.89"
							};

            foreach (string test in tests)
            {
                IsValidLicense(test);
            }
        }

        /// <summary>
        /// 印刷ページのid を利用して、ライセンスpadファイルのpathを取得
        /// </summary>
        /// <param name="page">印刷ページのid（string)"11.23.33.144"で</param>
        /// <returns>"11.23.33"の対応したpadライセンスファイルないであれば、空文字列を返す</returns>
        public string GetLicenseFileName(string page)
        {
            // padsPath stays null when the registry read fails, which skips the search entirely
            // and returns the empty string.
            string padsPath = null;
            string licenseFile = "";

            // A missing subkey or value makes a call here throw; the catch swallows it and leaves
            // padsPath null.
            try
            {
                RegistryKey localKey = Registry.LocalMachine;
                RegistryKey key = localKey.OpenSubKey(PADS_KEY_NAME);
                padsPath = key.GetValue(PADS_STRING_NAME).ToString();
            }
            catch
            {

            }

            if (padsPath != null)
            {
                string regex = ".";
                char[] splitter = regex.ToCharArray();

                // The page id must have at least four dot-separated parts, each a number from 0 to
                // 65535, or the indexing or Convert below throws out of this method, since this
                // part is outside the try.
                string[] pageIdSplit = page.Split(splitter);

                // Check for respective license
                UInt16[] pagePosIn = new UInt16[]{
                                                    Convert.ToUInt16(pageIdSplit[PAGE]),
                                                    Convert.ToUInt16(pageIdSplit[BOOK]),
                                                    Convert.ToUInt16(pageIdSplit[SHELF]),
                                                    Convert.ToUInt16(pageIdSplit[SEGMENT])
                };
                
                string rangeRegex = "-";
                char[] splitterRange = rangeRegex.ToCharArray();
                UInt16[] pagePosMin = new UInt16[4];
                UInt16[] pagePosMax = new UInt16[4];
                bool isInRange = false;
                UInt32 pagePosInInt, pagePosMaxInt = 0, pagePosMinInt;
                uint posIt = 0;

                string regExpression = "*" + pageIdSplit[PAGE] + ".*.*.*.pad";

                string[] files = Directory.GetFileSystemEntries(padsPath, regExpression);

                // Scans candidates in the order GetFileSystemEntries returns them and keeps the
                // first match.
                for (int iCurrLicFile = 0; iCurrLicFile < files.Length; iCurrLicFile++)
                {
                    // Reset variables
                    isInRange = false;
                    pagePosMin[0] = 0;
                    pagePosMin[1] = 0;
                    pagePosMin[2] = 0;
                    pagePosMin[3] = 0;
                    pagePosMax[0] = 0;
                    pagePosMax[1] = 0;
                    pagePosMax[2] = 0;
                    pagePosMax[3] = 0;

                    string[] pathSplit = files[iCurrLicFile].Split(splitter);

                    // The first part comes from the page id rather than the file, because
                    // pathSplit[PAGE] still holds the folder path.
                    pagePosMin[PAGE] = Convert.ToUInt16(pageIdSplit[PAGE]);
                    pagePosMin[BOOK] = Convert.ToUInt16(pathSplit[BOOK]);
                    pagePosMin[SHELF] = Convert.ToUInt16(pathSplit[SHELF]);
                    
                    pagePosInInt = ((0xFFFFFFFF & pagePosIn[PAGE]) << 24) |
                                    ((0xFFFFFFFF & pagePosIn[BOOK]) << 16) |
                                    ((0xFFFFFFFF & pagePosIn[SHELF]) << 8) |
                                    (0xFFFFFFFF & pagePosIn[SEGMENT]);

                    // A "-" in the fourth part marks a range file; without one, the file names a
                    // single id.
                    int positionOfRange = pathSplit[SEGMENT].IndexOf("-");
                    posIt = 1;

                    if (positionOfRange == -1)
                    {
                        // No Range	

                        pagePosMin[SEGMENT] = Convert.ToUInt16(pathSplit[SEGMENT]);

                        pagePosMinInt = ((0xFFFFFFFF & pagePosMin[PAGE]) << 24) |
                                        ((0xFFFFFFFF & pagePosMin[BOOK]) << 16) |
                                        ((0xFFFFFFFF & pagePosMin[SHELF]) << 8) |
                                        (0xFFFFFFFF & pagePosMin[SEGMENT]);


                    }
                    else
                    {
                        isInRange = true;

                        // rangeSplit[0] is the first segment of the range and rangeSplit[1] the
                        // last field of the upper bound.
                        string[] rangeSplit = pathSplit[SEGMENT].Split(splitterRange);

                        pagePosMin[SEGMENT] = Convert.ToUInt16(rangeSplit[0]);

                        pagePosMinInt = ((0xFFFFFFFF & pagePosMin[PAGE]) << 24) |
                                        ((0xFFFFFFFF & pagePosMin[BOOK]) << 16) |
                                        ((0xFFFFFFFF & pagePosMin[SHELF]) << 8) |
                                        (0xFFFFFFFF & pagePosMin[SEGMENT]);

                        pagePosMax[0] = Convert.ToUInt16(rangeSplit[1]);
                        // Each extra dot-separated part before "pad" adds one more upper-bound
                        // field, and posIt counts them. "40-50.50" stores 50 and 50, leaving posIt
                        // at 2.
                        for (int i = 4; i < pathSplit.Length - 1; i++)
                        {
                            pagePosMax[posIt++] = (Convert.ToUInt16(pathSplit[i]));
                        }

                        switch (posIt)
                        {
                            case 1:
                                {
                                    pagePosMaxInt = ((0xFFFFFFFF & pagePosMin[PAGE]) << 24) |
                                                    ((0xFFFFFFFF & pagePosMin[BOOK]) << 16) |
                                                    ((0xFFFFFFFF & pagePosMin[SHELF]) << 8) |
                                                    (0xFFFFFFFF & pagePosMax[0]);
                                    break;
                                }
                            case 2:
                                {
                                    pagePosMaxInt = ((0xFFFFFFFF & pagePosMin[PAGE]) << 24) |
                                                    ((0xFFFFFFFF & pagePosMin[BOOK]) << 16) |
                                                    ((0xFFFFFFFF & pagePosMax[0]) << 8) |
                                                    (0xFFFFFFFF & pagePosMax[1]);
                                    break;
                                }
                            case 3:
                                {
                                    pagePosMaxInt = ((0xFFFFFFFF & pagePosMin[PAGE]) << 24) |
                                                    ((0xFFFFFFFF & pagePosMax[0]) << 16) |
                                                    ((0xFFFFFFFF & pagePosMax[1]) << 8) |
                                                    (0xFFFFFFFF & pagePosMax[2]);
                                    break;
                                }
                            default:
                                {
                                    break;
                                }
                        }
                    }

                    if (isInRange)
                    {
                        // Both range ends are inclusive.
                        if (pagePosMinInt <= pagePosInInt && pagePosInInt <= pagePosMaxInt)
                        {
                            licenseFile = files[iCurrLicFile];
                            // Moving the index to the end stops the loop, so later files are not
                            // examined.
                            iCurrLicFile = files.Length;
                        }
                    }
                    else
                    {
                        // A single-id file matches when the page id appears as text anywhere in
                        // its path.
                        if (files[iCurrLicFile].IndexOf(page) != -1)
                        {
                            licenseFile = files[iCurrLicFile];
                            iCurrLicFile = files.Length;
                        }
                    }
                }
            }

            return licenseFile;
        }

        /// <summary>
        /// 印刷ページのid を利用して、ライセンスpadファイルのpathを取得
        /// </summary>
        /// <param name="page">印刷ページのid（string)"11.23.33.144"で</param>
        /// <returns>"11.23.33"の対応したpadライセンスファイルないであれば、true返す</returns>
        public bool IsValidLicenseFromLocalDay(string page, int localYear, int localMonth, int localDay)
        {
            // if there is no license for the pen, it can print.
            bool result = true;
            string license;
            // An empty name means no covering license was found, so result stays true.
            string padsFileName = GetLicenseFileName(page);

            string strExpiryDate = null;
            if (padsFileName.Length > 0)
            {
                StreamReader sr = new StreamReader(padsFileName);
                license = sr.ReadToEnd();
                string parttern = "expiryDate=";
                int parttern_idx = license.IndexOf(parttern);
                if (parttern_idx >= 0)
                {
                    // Takes ten characters starting one past the "=", skipping one character such
                    // as a quote, so expiryDate="YYYY-MM-DD" yields YYYY-MM-DD. The file must
                    // contain this key; otherwise strExpiryDate stays null and the Split below
                    // throws.
                    strExpiryDate = license.Substring(parttern_idx + (parttern.Length) + 1, 10);
                }

                sr.Close();

                string regex = "-";
                char[] splitter = regex.ToCharArray();

                string[] expiryDateSplit = strExpiryDate.Split(splitter);

                // Expiry date defined in UTC
                int expDateYear = Convert.ToInt32(expiryDateSplit[0]);
                int expDateMonth = Convert.ToInt32(expiryDateSplit[1]);
                int expDateDay = Convert.ToInt32(expiryDateSplit[2]);

                // The date has Kind Unspecified, which ToLocalTime treats as UTC, so
                // licLocalExpiryDate is midnight UTC of the expiry day expressed in local time.
                DateTime licUTCExpiryDate = new DateTime(expDateYear, expDateMonth, expDateDay);
                DateTime licLocalExpiryDate = licUTCExpiryDate.ToLocalTime();

                // Current local day
                DateTime localCurrDate = new DateTime(localYear, localMonth, localDay);

                // localCurrDate is local midnight. At UTC+9 the expiry becomes 09:00 on expiry day
                // D, so D still passes and D+1 fails. At UTC-5 it becomes 19:00 on D-1, so D
                // itself already fails.
                if (localCurrDate > licLocalExpiryDate)
                {
                    result = false;
                }
                else
                {
                    result = true;
                }
            }

            return result;
        }

         /// <summary>
        /// 印刷ページのid を利用して、ライセンスpadファイルのpathを取得
        /// </summary>
        /// <param name="page">印刷ページのid（string)"11.23.33.144"で</param>
        /// <returns>"11.23.33"の対応したpadライセンスファイルないであれば、true返す</returns>
        public bool IsValidLicense(string page)
        {
            // Only the year, month and day of the local clock are passed on; the time of day is
            // dropped.
            DateTime curr = System.DateTime.Now;	

            return IsValidLicenseFromLocalDay(page, curr.Year, curr.Month, curr.Day);
        }
		
		/// <summary>
        /// ドットが創成回数を制限するかどうかのチェックする。
        /// </summary>
        public bool IsLicenseCheckNeed()
        {
            // Stays true when the key or value is missing or cannot be read.
            bool result = true;
            try
            {
                RegistryKey macCheckUserKey = Registry.LocalMachine;
                string keyName = @"SOFTWARE\Norverix\DP-201(R4.1)";
                string valueName = @"LWAR";
                RegistryKey rk269User = macCheckUserKey.OpenSubKey(keyName) ;
                object oRegist = null;
                // OpenSubKey returns null for a missing key, so GetValue then throws and the catch
                // keeps the default.
                oRegist = rk269User.GetValue(valueName);
                if (oRegist != null)
                {
                    // Convert.ToBoolean accepts "True" or "False" text, or a number, where nonzero
                    // means true; any other string throws, and the catch leaves the result true.
                    result = Convert.ToBoolean(oRegist);
                }
                else
                {
                    result = true;
                }
            }
            catch
            {
            	
            }

            return result;
        }

        #endregion

    }
}
