// Stand-in for the setup's install tooling, which loads an installer class library and calls Install with the
// setup's parameters in the installer's Context. Mono's installutil runs installers but passes no parameters
// (/targ=... is refused), so this host does that one thing: InstallHost.exe /name=value ... ASSEMBLY
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Reflection;

namespace InstallHost
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: InstallHost.exe /name=value ... ASSEMBLY");
                return 1;
            }
            // The assembly comes last; each parameter before it loses its leading '/' or '-', as the tooling does.
            string assembly = args[args.Length - 1];
            List<string> parameters = new List<string>();
            for (int i = 0; i < args.Length - 1; i++)
                parameters.Add(args[i].TrimStart('/', '-'));

            foreach (Type type in Assembly.LoadFrom(assembly).GetTypes())
            {
                RunInstallerAttribute run = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
                if (run == null || !run.RunInstaller || !typeof(Installer).IsAssignableFrom(type))
                    continue;

                Installer installer = (Installer)Activator.CreateInstance(type);
                installer.Context = new InstallContext(null, parameters.ToArray());
                IDictionary state = new Hashtable();
                installer.Install(state);
                installer.Commit(state);
                Console.WriteLine("Installed " + type.FullName);
            }
            return 0;
        }
    }
}
