using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using KSoMatrlBD;
using Xunit;

namespace KSoMatrlBD.Tests
{
    /// <summary>Starts the built stand-in server under Mono on a free port and kills it at the end.</summary>
    public sealed class Servidor : IDisposable
    {
        public readonly string Direccion;
        private Process proceso;

        public Servidor()
        {
            Direccion = "127.0.0.1:" + PuertoLibre();
            Iniciar();
        }

        public static int PuertoLibre()
        {
            // Port 0 lets the operating system pick a free port. The listener is stopped at once
            // so the server can bind that port.
            var escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            int puerto = ((IPEndPoint)escucha.LocalEndpoint).Port;
            escucha.Stop();
            return puerto;
        }

        public void Iniciar()
        {
            string raiz = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(raiz, "KSoMatrlBD.slnx"))) raiz = Path.GetDirectoryName(raiz);
            var inicio = new ProcessStartInfo("mono") { RedirectStandardOutput = true };
            // The server expects the executable's address argument first, then the service name,
            // then the provider names.
            foreach (var argumento in new[] { Path.Combine(raiz, "stubs/AppServer/bin/Debug/net48/AppServer.exe"), Direccion, "KSoMatrl", "Empleados", "Cargos" })
                inicio.ArgumentList.Add(argumento);
            proceso = Process.Start(inicio);
            // The server prints one line once it listens.
            if (proceso.StandardOutput.ReadLine() == null) throw new InvalidOperationException("El servidor no inició");
        }

        public void Detener()
        {
            proceso.Kill();
            proceso.WaitForExit();
        }

        // "STOP" pauses the server, "CONT" resumes it.
        public void Senal(string senal)
        {
            // Runs kill with the given signal name on the server's process id and waits for kill
            // to finish.
            Process.Start("kill", "-" + senal + " " + proceso.Id).WaitForExit();
        }

        public void Dispose()
        {
            Detener();
        }

        public KSoMatrl Conectar(string usuario = "ana")
        {
            var servidor = new KSoMatrl();
            servidor.Set_Appserver(Direccion, "KSoMatrl");
            // The login result is ignored, so an empty user gives a client without a session.
            servidor.ProgramLogin(new object[] { usuario, "clave" }, out _, out _);
            return servidor;
        }
    }

    [CollectionDefinition("Servidor")]
    public class ColeccionServidor : ICollectionFixture<Servidor> { }
}
