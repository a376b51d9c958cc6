// Plain stand-in for the maker's NetSearch: input "file;text" finds the lines of a text file that
// contain text, case ignored, at once or on a background thread.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace LanriVo.NetClient
{
    public class NetSearch : MarshalByRefObject
    {
        private Task<int> search;
        private string returnResult = string.Empty;

        public string ReturnResult
        {
            get { return returnResult; }
        }

        public int Start(string input)
        {
            string[] inp = input.Split(new char[] { ';' });
            if (inp.Length < 2) return 0;
            string[] lines = File.ReadAllLines(inp[0]).Where(l => l.IndexOf(inp[1], StringComparison.OrdinalIgnoreCase) >= 0).ToArray();
            returnResult = string.Join("\r\n", lines);
            return lines.Length > 0 ? 1 : 0;
        }

        public int StartThread(string input)
        {
            search = Task.Run(() => Start(input));
            return 1;
        }

        /// <summary>
        /// Waits for the search started by StartThread; a failure in it is thrown here.
        /// </summary>
        public int Close()
        {
            Task<int> running = search;
            search = null;
            if (running != null) running.Wait();
            return 1;
        }
    }
}
