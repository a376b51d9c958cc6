// Plain stand-in for the maker's NetBpti, the Babs card terminal (a device, not rebuilt here):
// it approves amounts and keeps the terminal's total until the day is settled.
using System;
using System.Globalization;

namespace LanriVo.NetClient
{
    public class NetBpti : MarshalByRefObject
    {
        private decimal total = 0;
        private string returnResult = string.Empty;

        public string ReturnResult
        {
            get { return returnResult; }
        }

        public int Start(string input)
        {
            decimal amount;
            if (!decimal.TryParse(input, NumberStyles.Number, CultureInfo.InvariantCulture, out amount) || amount <= 0)
                return 0;
            total += amount;
            returnResult = amount.ToString("F2", CultureInfo.InvariantCulture);
            return 1;
        }

        public int Batch(string input)
        {
            returnResult = total.ToString("F2", CultureInfo.InvariantCulture);
            total = 0;
            return 1;
        }

        public int Close()
        {
            return 1;
        }

        public void Terminate()
        {
            total = 0;
        }
    }
}
