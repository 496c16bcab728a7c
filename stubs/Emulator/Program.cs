// The stand-in phone's console (not part of any SDK): a new phone with the app launched on it, driven by
// one user action a line from standard input, printing the screen after each. It goes on reading after
// the app closes (launch starts it again on the same phone). End of input closes an app in the
// foreground; one in the background is ended without any event. Options: --culture NAME (the phone's
// region, default en-US), --theme dark|light.
using System;
using System.Globalization;
using PhoneStandIn;

namespace Emulator
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string culture = "en-US";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--culture") culture = args[i + 1];
                else if (args[i] == "--theme") Theme.Light = args[i + 1] == "light";
                else
                {
                    Console.Error.WriteLine("usage: Emulator [--culture NAME] [--theme dark|light]");
                    return 2;
                }
            }
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo(culture);

            Device.Wipe();
            if (!Do(() => Device.Launch(typeof(Expenser.App).Assembly))) return 1;
            Console.Write(Device.Screen());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0) continue;
                Console.WriteLine("> " + line);
                Do(() => Act(line));
                Console.Write(Device.Screen());
            }
            if (Device.Running)
            {
                Do(Device.Close);
                Console.Write(Device.Screen());
            }
            return 0;
        }

        private static void Act(string line)
        {
            string[] words = line.Split(new[] { ' ' }, 2);
            string rest = words.Length > 1 ? words[1] : "";
            string[] parts = rest.Split(new[] { ' ' }, 2);
            switch (words[0])
            {
                case "tap": Device.Tap(rest); break;
                case "pick": Device.Pick(parts[0], int.Parse(parts[1], CultureInfo.InvariantCulture)); break;
                case "type": Device.Type(parts[0], parts.Length > 1 ? parts[1] : ""); break;
                case "set": Device.Set(parts[0], parts[1]); break;
                case "answer": Device.Answer(rest == "ok"); break;
                case "back": Device.Back(); break;
                case "deactivate": Device.Deactivate(); break;
                case "activate": Device.Activate(); break;
                case "agent": Device.RunAgent(); break;
                case "launch": Device.Launch(typeof(Expenser.App).Assembly); break;
                case "show": break;
                default: throw new ArgumentException("unknown action: " + words[0]);
            }
        }

        private static bool Do(Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (AppEndedException ex)
            {
                Console.WriteLine("! " + ex.Message);
                Console.WriteLine(ex.InnerException);
                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine("! " + ex.Message);
                return false;
            }
        }
    }
}
