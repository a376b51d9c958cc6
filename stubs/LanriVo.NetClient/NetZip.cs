// Working replacement for the maker's NetZip: input "archive.zip;file1;file2;..." writes a new zip
// archive holding each file under its own name.
using System;
using System.IO;
using System.IO.Compression;

namespace LanriVo.NetClient
{
    public class NetZip : MarshalByRefObject
    {
        public int Start(string input)
        {
            string[] inp = input.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (inp.Length < 2) return 0;
            using (ZipArchive zip = new ZipArchive(new FileStream(inp[0], FileMode.Create), ZipArchiveMode.Create))
            {
                for (int i = 1; i < inp.Length; i++)
                {
                    zip.CreateEntryFromFile(inp[i], Path.GetFileName(inp[i]));
                }
            }
            return 1;
        }
    }
}
