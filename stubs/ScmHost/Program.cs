// Stand-in for the Windows Service Control Manager and `sc control`, for machines without one.
// Usage: ScmHost.exe <path of the service's .exe>
// Runs the service assembly's Main; Mono's ServiceBase.Run hands its services to the internal
// delegate ServiceBase.RunService, set here. The first service is started with OnStart, then each
// line of standard input is a command: a whole number n is sent as OnCustomCommand(n); "stop", or
// the end of input, calls OnStop and ends.
using System;
using System.IO;
using System.Reflection;
using System.ServiceProcess;

namespace ScmHost
{
    public static class Host
    {
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

        static void Main(string[] args)
        {
            Run(Assembly.LoadFrom(args[0]), Console.In);
        }

        public static void Run(Assembly service, TextReader commands)
        {
            var field = typeof(ServiceBase).GetField("RunService", Any);
            Action<ServiceBase[]> callback = services => Control(services[0], commands);
            field.SetValue(null, Delegate.CreateDelegate(field.FieldType, callback.Target, callback.Method));
            var main = service.EntryPoint;
            main.Invoke(null, new object[] { new string[0] });
        }

        static void Control(ServiceBase service, TextReader commands)
        {
            Call(service, "OnStart", (object)new string[0]);
            string line;
            while ((line = commands.ReadLine()) != null && line.Trim() != "stop")
            {
                int command;
                // Any whole number reaches OnCustomCommand here, while the Windows SCM only passes
                // custom codes 128 to 255.
                if (int.TryParse(line.Trim(), out command)) Call(service, "OnCustomCommand", command);
            }
            Call(service, "OnStop");
        }

        static void Call(ServiceBase service, string method, params object[] args)
        {
            typeof(ServiceBase).GetMethod(method, Any).Invoke(service, args);
        }
    }
}
