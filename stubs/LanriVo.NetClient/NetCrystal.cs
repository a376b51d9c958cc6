// Plain stand-in for the maker's NetCrystal, the Crystal Reports renderer (not rebuilt here): it
// checks the report file, and "Export" writes a text line naming the report instead of a rendering.
using System;
using System.IO;

namespace LanriVo.NetClient
{
    public class NetCrystal : MarshalByRefObject
    {
        private string returnResult = string.Empty;

        public string ReturnResult
        {
            get { return returnResult; }
        }

        public int Start(string mode, string input)
        {
            string[] inp = input.Split(new char[] { ';' });
            if (!File.Exists(inp[0])) return 0;
            switch (mode)
            {
                case "Preview":
                case "Print":
                    returnResult = inp[0];
                    break;

                case "Export":
                    if (inp.Length < 2 || inp[1].Length == 0) return 0;
                    File.WriteAllText(inp[1], "Rapport: " + inp[0] + Environment.NewLine);
                    returnResult = inp[1];
                    break;

                default:
                    return 0;
            }
            return 1;
        }

        public int Close()
        {
            return 1;
        }
    }
}
