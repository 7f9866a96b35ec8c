/*
 * Sends a file's bytes to a URL as an HTTP POST and turns the outcome into a Japanese message for
 * the user. The whole file is read into memory, posted as application/octet-stream, and the
 * server's reply body is read as UTF-8. The reply is matched against fixed status tokens. An empty
 * string means success, and any other result is text to show. Exceptions from the file, the URL or
 * the network are caught and returned as messages, so callers get a string and no exception.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace PGCWatcher {
    public class PGCPost {
        public PGCPost() {}

        /// <summary>
        /// Returns "" only when the server answers exactly "PGC_OK". Every other outcome, including
        /// every caught exception, comes back as non-empty text.
        /// </summary>
        public string PostPGC(string url, string filePath) {
            try {
                // An empty URL returns the network message before the file is opened. A null URL
                // throws NullReferenceException here, which falls to the last catch and gives the
                // generic message.
                if (url.Length == 0) {
                    return "ネットワークエラーが発生しました。URLを確認してください。";
                }
                FileStream fs  = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                // The buffer is sized from the file length, and that same length is sent as
                // ContentLength.
                byte[]     buf = new byte[fs.Length];

                fs.Read(buf, 0, buf.Length);
                fs.Close();

                // A malformed URL throws UriFormatException here. An unsupported scheme throws
                // NotSupportedException, which reaches the generic catch. HTTP error statuses
                // surface as WebException from GetResponse.
                WebRequest webreq = WebRequest.Create(url);

                webreq.Method        = "POST";
                webreq.ContentType   = "application/octet-stream";
                webreq.ContentLength = buf.Length;

                using (Stream stm = webreq.GetRequestStream()) {
                    stm.Write(buf, 0, buf.Length);
                }

                WebResponse webres     = webreq.GetResponse();
                Stream      resStream  = webres.GetResponseStream();
                StreamReader strmReader = new StreamReader(resStream, Encoding.UTF8);
                string       responseStr = strmReader.ReadToEnd();

                strmReader.Close();

                string message;
                // Exact tokens are checked before the prefixed forms in default, so a bare
                // "PGC_OK" gives "" but "PGC_OK:x" does not.
                switch (responseStr) {
                    case "PGC_OK" :
                        message = "";
                        break;
                    case "PGC_APPLICATION_ERROR" :
                        message = "転送先でアプリケーションエラーが発生しました。";
                        break;
                    case "PGC_NO_APPLICATION" :
                        message = "転送先に対応するアプリケーションが存在しません。";
                        break;
                    case "PGC_INVALID_PGC" :
                        message = "転送先でファイルを認識できませんでした。";
                        break;
                    case "PGC_INVALID_PEN" :
                        message = "転送先はこのペンには対応していません。";
                        break;
                    case "PGC_UNKNOWN_ERROR" :
                        message = "転送先で原因不明のエラーが発生しました。";
                        break;
                    // An empty reply body is reported as no response from the server.
                    case "" :
                        message = "転送先から応答がありません。";
                        break;
                    default :
                        // The three prefixed forms are returned whole, prefix included; for
                        // example "PGC_OKMSG:done" comes back unchanged, so the caller has to
                        // strip and interpret the prefix.
                        if (responseStr.StartsWith("PGC_OK:")) {
                            message = responseStr;
                        }
                        else if (responseStr.StartsWith("PGC_OKMSG:")) {
                            message = responseStr;
                        }
                        else if (responseStr.StartsWith("PGC_NGMSG:")) {
                            message = responseStr;
                        }
                        else {
                            message = "転送先から認識できない応答を受信しました。";
                        }
                        break;
                }
                return message;
            }
            catch (WebException) {
                return "ネットワークエラーが発生しました。URLを確認してください。";
            }
            catch (FileNotFoundException) {
                return "ファイルが存在しません。";
            }
            catch (ArgumentException) {
                return "PGCファイルではありません。";
            }
            catch (UriFormatException) {
                return "ネットワークエラーが発生しました。URLを確認してください。";
            }
            catch (Exception) {
                return "エラーが発生しました。";
            }
        }
    }
}
