using System;
using System.Reflection;

/// <summary>
/// Runs one test scenario as a program: ProgramHost.exe assembly type method. Exits 0 when the
/// static method returns, 1 with the failure printed when it throws.
/// </summary>
static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        try
        {
            Assembly.LoadFrom(args[0]).GetType(args[1], true).GetMethod(args[2]).Invoke(null, null);
            return 0;
        }
        catch (TargetInvocationException ex)
        {
            Console.WriteLine(ex.InnerException);
            return 1;
        }
    }
}
