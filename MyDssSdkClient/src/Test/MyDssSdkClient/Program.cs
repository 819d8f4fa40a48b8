/*
 * Runs the SDK emulator on the command-line arguments; any exception it throws is printed through
 * Utils.PrintError instead of escaping Main.
 */
using System;


namespace NortaVio.DSS.Test.MyDssSdkClient
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                MyDssSDKEmulator test = new MyDssSDKEmulator();
                test.Run(args);
            }
            catch (Exception e)
            {
                Utils.PrintError(e);
            }
            
        }
    }
}
