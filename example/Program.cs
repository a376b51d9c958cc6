using System;

namespace LanriVo.NetInterface.Example
{
    /// <summary>
    /// Does the host application's part: for each pair of arguments "Function InputParameter" it
    /// sets both on one NetInterface, calls StartFunction and prints the status and ReturnResult.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            NetInterface netInterface = new NetInterface();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                netInterface.Function = args[i];
                netInterface.InputParameter = args[i + 1];
                int status = netInterface.StartFunction();
                Console.WriteLine("{0}: {1} {2}", args[i], status, netInterface.ReturnResult);
            }
        }
    }
}
