// Plain stand-in for the maker's NetRapport, the report tool (not rebuilt here): it opens an
// existing report file and names it, and Close forgets it.
using System;
using System.IO;

namespace LanriVo.NetClient
{
    public class NetRapport : MarshalByRefObject
    {
        private string report = string.Empty;
        private string returnResult = string.Empty;

        public string ReturnResult
        {
            get { return returnResult; }
        }

        public int Start(string input)
        {
            if (!File.Exists(input)) return 0;
            report = Path.GetFileName(input);
            returnResult = report;
            return 1;
        }

        public int Close()
        {
            returnResult = report;
            report = string.Empty;
            return 1;
        }
    }
}
