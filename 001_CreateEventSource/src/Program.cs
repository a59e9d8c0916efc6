/*
 * Registers an event log source under the Application log if it is missing, and leaves an existing
 * source untouched.
 */
using System;
using System.Diagnostics;

namespace CreateEventSource
{
    class Program
    {
        static void Main(string[] args)
        {
            string sSource = "ShinkenService.EventLog";
            
            try
            {
                // Checking first stops CreateEventSource from throwing when the source already
                // exists, so repeated runs succeed and keep exit code 0.
                if (!EventLog.SourceExists(sSource))
                {

                    EventLog.CreateEventSource(sSource, "Application");
                    EventLog ev = new EventLog();
                    ev.Source = sSource;

                }
            }  
            catch (Exception ex)
            {
                // Errors are printed, and the exit code 1 tells callers the source isn't registered.
                Console.WriteLine(ex.Message);
                Environment.ExitCode = 1;
            }
        }
    }
}
