// Working replacement for the maker's NetMail: input "smtpHost;port;from;to;subject;body" sends
// the mail through that SMTP server.
using System;
using System.Net.Mail;

namespace LanriVo.NetClient
{
    public class NetMail : MarshalByRefObject
    {
        private string returnResult = string.Empty;

        public string ReturnResult
        {
            get { return returnResult; }
        }

        public int Start(string input)
        {
            string[] inp = input.Split(new char[] { ';' });
            if (inp.Length < 6) return 0;
            using (SmtpClient client = new SmtpClient(inp[0], Convert.ToInt32(inp[1])))
            {
                client.Send(inp[2], inp[3], inp[4], inp[5]);
            }
            returnResult = inp[3];
            return 1;
        }
    }
}
