// Stand-in for the dictation workstation program (VocalDirect) and its site's dating proxy, started
// from the command line:
// Usage : VocalDirect [--proxy-port N] [--command-port N] [--audio-port N] [--version 8.5.0.0]
//         [--push-to-talk] [--dictations DOSSIER] [--workflow] [--correction] nom,login[,adresse] [nom,login[,adresse] ...]
// Ports 0 (the default) take a free port; the address defaults to 127.0.0.1.
// --workflow: its dictations are workflow dictations (titled, with instructions); --correction: correction recognition.
using System;
using System.Collections.Generic;
using System.Threading;

namespace VocalDirect
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int proxyPort = 0, commandPort = 0, audioPort = 0;
            string version = "8.5.0.0", dictations = "dictations";
            bool pushToTalk = false, workFlow = false, correction = false;
            List<string[]> postes = new List<string[]>();
            for (int index = 0; index < args.Length; index++)
            {
                switch (args[index])
                {
                    case "--proxy-port": proxyPort = int.Parse(args[++index]); break;
                    case "--command-port": commandPort = int.Parse(args[++index]); break;
                    case "--audio-port": audioPort = int.Parse(args[++index]); break;
                    case "--version": version = args[++index]; break;
                    case "--push-to-talk": pushToTalk = true; break;
                    case "--dictations": dictations = args[++index]; break;
                    case "--workflow": workFlow = true; break;
                    case "--correction": correction = true; break;
                    default: postes.Add(args[index].Split(',')); break;
                }
            }
            if (postes.Count == 0 || postes.Exists(poste => poste.Length < 2))
            {
                Console.WriteLine("Usage : VocalDirect [--proxy-port N] [--command-port N] [--audio-port N] [--version 8.5.0.0] [--push-to-talk] [--dictations DOSSIER] [--workflow] [--correction] nom,login[,adresse] ...");
                return 1;
            }

            List<Workstation> workstations = new List<Workstation>();
            foreach (string[] poste in postes)
                workstations.Add(new Workstation(poste[0], poste[1], poste.Length > 2 ? poste[2] : "127.0.0.1", version, pushToTalk, dictations,
                    workFlow, correction ? BridaLor.PelteMexActionsObj.RecognitionTypes.Correction : BridaLor.PelteMexActionsObj.RecognitionTypes.Online));
            VocalDirectServer server = new VocalDirectServer(proxyPort, commandPort, audioPort, workstations.ToArray());
            server.Start();

            Console.WriteLine("Proxy : 127.0.0.1:" + server.ProxyPort);
            foreach (Workstation workstation in server.Workstations)
                Console.WriteLine("Poste de travail " + workstation.Name + " (utilisateur " + workstation.Login + ") : " + workstation.Address + ", commandes " + workstation.CommandPort + ", audio " + workstation.AudioPort);
            Console.WriteLine("Ports : proxy=" + server.ProxyPort + " commandes=" + server.CommandPort + " audio=" + server.AudioPort);
            Console.WriteLine("Dictées : " + System.IO.Path.GetFullPath(dictations) + (pushToTalk ? " (push-to-talk)" : ""));
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
