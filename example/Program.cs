// The host's part: calls KSoMatrl as the COM host does.
// dotnet run --project example -- host:port servicio usuario clave proveedor valor...
using System;
using System.Linq;
using KSoMatrlBD;

var servidor = new KSoMatrl();
servidor.Set_Appserver(args[0], args[1]);

int login = servidor.ProgramLogin(new object[] { args[2], args[3] }, out object datos, out string error);
Console.WriteLine("ProgramLogin: " + login + " " + error);
if (login == 1) return 1;

Console.WriteLine("BuscarFechaServidor: " + servidor.BuscarFechaServidor());
Console.WriteLine("AS_GetProviderNames: " + servidor.AS_GetProviderNames());

object ownerData = null;
servidor.AS_ApplyUpdates(args[4], args.Skip(5).ToArray<object>(), 0, out int errores, ref ownerData);

object parametros = DBNull.Value;
var filas = (object[])servidor.AS_GetRecords(args[4], -1, out int cuantas, 0, "", ref parametros, ref ownerData);
foreach (object[] fila in filas) Console.WriteLine(string.Join(", ", fila));

servidor.Dispose();
return 0;
