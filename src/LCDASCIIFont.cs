/*
 * Loads a bitmap font from a text file into a 256-entry table indexed by character code and
 * returns each character's pattern bytes. The first line gives the width and height. Each later
 * line adds the hex bytes before its ';' to a pending pattern. A line containing a double quote
 * stores that pattern under the character two positions after the ';' and starts a new pattern.
 */
using System;
using System.Linq;
using System.IO;
using VELNONIA.OzData;


namespace VELNONIA.OzDCU
{
    public class LCDASCIIFont
    {
        byte[][] ascii = new byte[256][];

        int _charWidth = 0;
        int _charHeight = 0;

        public string Name
        {
            get;
            set;
        }

        public bool LoadFromFile(string fileName)
        {
            bool bRet = true;
            try
            {
                using (StreamReader reader = new StreamReader(fileName))
                {
                    string line = reader.ReadLine();

                    string[] attributes = line.Split(',');
                    _charWidth = int.Parse(attributes[0]);
                    _charHeight = int.Parse(attributes[1]);

                    byte[] dataBuf = null;
                    while (!reader.EndOfStream)
                    {
                        // Malformed lines, such as ones without ';' or with a token that is not
                        // hex, throw and are skipped, and loading still reports success.
                        try
                        {
                            line = reader.ReadLine();
                            int pos = line.IndexOf(";");
                            string data = line.Substring(0, pos);

                            var hexBytes = data.Split(new char[] { ' ', ',' });

                            byte[] buf = new byte[hexBytes.Length];

                            for (int i = 0; i < hexBytes.Length; i++)
                            {
                                buf[i] = Convert.ToByte(hexBytes[i], 16);
                            }

                            if (dataBuf == null)
                                dataBuf = buf;
                            else
                                dataBuf = dataBuf.Concat(buf).ToArray();

                            if (line.IndexOf('"') != -1)
                            {
                                ascii[line[pos + 2]] = dataBuf;
                                dataBuf = null;
                            }

                        }
                        catch
                        {
                        }

                    }
                }
            }
            catch
            {
                // Only a missing or unreadable file, or a bad first line, makes this return false;
                // a width or height parsed before the failure keeps its value.
                bRet = false;
            }
            return bRet;
        }

        public int CharWidth { get { return _charWidth; } }
        public int CharHeight { get { return _charHeight; } }

        /// <summary>
        /// get buf for a character
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public byte[] GetCharPattern(char c)
        {
            // Returns null for a character that no line defined, and throws
            // IndexOutOfRangeException for character codes of 256 and above.
            return ascii[(int)c];
        }
    }
}
