/*
 * Reads text from a network stream through a NetworkStreamBuffer and writes ASCII text back to it.
 * Text can be read one line per call, or until the collected text ends with a delimiter, and is
 * decoded with code page 50220. Consumed bytes are removed with Shrink, so later reads append
 * after whatever remains in the buffer.
 */
using System;
using System.Net.Sockets;
using System.Text;


namespace lorvoFen.io {
    public static class NetworkStreamUtil {

        public static string ReceiveSingleLineString(NetworkStream stream, ref NetworkStreamBuffer buffer) {
            // Only one ReadFrom call is made per line. When it returns zero bytes, nothing is
            // scanned and an empty string is returned, even if the buffer still holds earlier
            // data.
            if (0 < buffer.ReadFrom(stream)) {
                var src = buffer.Data;
                int i;
                var isCRLF = false;
                // Stops at the first line break: a lone LF, a lone CR, or CR followed by LF. If
                // there is none, i ends at src.Length and all the buffered data is taken as the
                // line.
                for (i = 0; i < src.Length; i++) {
                    if (src[i] == '\n') {
                        break;
                    } else if (src[i] == '\r') {
                        if (i + 1 < src.Length && src[i+1] == '\n') {
                            isCRLF = true;
                        }
                        break;
                    }
                }
                var encoding = Encoding.GetEncoding(50220);
                var result = ((i==0) ? "" : encoding.GetString(src, 0, i));
                // Drops the line and its terminator. For example, data "AB\r\nC" gives i=2 with
                // isCRLF true, so 4 bytes are shrunk and "C" stays for the next call.
                buffer.Shrink(i + ((isCRLF) ? 2 : 1));
                return result;
            }
            return "";
        }

        public static string ReceiveMultiLineString(NetworkStream stream, ref NetworkStreamBuffer buffer, string delimiter) {
            var sb = new StringBuilder(1024*10);
            var encoding = Encoding.GetEncoding(50220);

            // Each pass decodes and appends everything buffered, then empties the buffer. The loop
            // ends when the text ends with delimiter, or when a read returns zero bytes; in that
            // case whatever was collected is returned.
            while (0 < buffer.ReadFrom(stream)) {
                sb.Append(encoding.GetString(buffer.Data, 0, buffer.DataSize));
                buffer.Shrink(buffer.DataSize);
                if (sb.ToString().EndsWith(delimiter)) {
                    return sb.ToString();
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 文字列をASCIIで送信する
        /// </summary>
        /// <param name="stream">送信先のストリーム</param>
        /// <param name="msg">送信する文字列</param>
        public static void SendAsciiString(NetworkStream stream, string msg) {
            var encoding = System.Text.Encoding.ASCII;
            var data = encoding.GetBytes(msg);
            stream.Write(data, 0, data.Length);
        }
    }
}
