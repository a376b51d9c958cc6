// Plain stand-in for the maker's NetCash, the cash drawer (a device, not rebuilt here): it adds
// each amount to the drawer and answers with the drawer's total.
using System;
using System.Globalization;

namespace LanriVo.NetClient
{
    public class NetCash : MarshalByRefObject
    {
        private decimal drawer = 0;
        private string returnResult = string.Empty;

        public string ReturnResult
        {
            get { return returnResult; }
        }

        public int Start(string input)
        {
            decimal amount;
            if (!decimal.TryParse(input, NumberStyles.Number, CultureInfo.InvariantCulture, out amount))
                return -1;
            drawer += amount;
            returnResult = drawer.ToString("F2", CultureInfo.InvariantCulture);
            return 0;
        }
    }
}
