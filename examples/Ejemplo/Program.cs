/*
 * Drives KNmMimeno the way a Delphi client would, against the server named in the first argument.
 * It logs in, asks for the server date, and runs SQL that creates, fills and reads a table. It
 * then stores a MIDAS packet with AS_ApplyUpdates and reads it back with AS_GetRecords, echoes
 * data through Generic, and prints each result.
 */
using System;
using KNmMimenoBD;

namespace Ejemplo
{
	// Un cliente como lo haría un programa Delphi: mono Ejemplo.exe localhost:8523
	static class Program
	{
		static void Main(string[] args)
		{
			var mimeno = new KNmMimeno();
			// args[0] is a host:port such as localhost:8523, which is ServidorMimeno's default
			// port.
			mimeno.Set_Appserver(args[0], "KNmMimenoWCF");

			// The tests show that a parametros of DBNull.Value is sent as a one-element array
			// holding an empty string.
			object salida, owner = null, parametros = DBNull.Value;
			string error;
			// ServidorMimeno faults every call except ProgramLogin and BuscarFechaServidor until
			// the session has logged in, so the login must come first.
			int resultado = mimeno.ProgramLogin(new object[] { "usuario", "clave" }, out salida, out error);
			Console.WriteLine("Login: " + resultado + " " + ((object[])salida)[0] + error);
			Console.WriteLine("Fecha del servidor: " + mimeno.BuscarFechaServidor());

			mimeno.EjecutarSQL(new object[] { "create table ciudades (codigo int, nombre text)" }, out salida, out error);
			mimeno.EjecutarSQL(new object[] { "insert into ciudades values (1, 'Bogotá'), (2, 'Cali')" }, out salida, out error);
			mimeno.EjecutarSQL(new object[] { "select codigo, nombre from ciudades" }, out salida, out error);
			Console.WriteLine("Filas: " + string.Join(", ", (object[])salida) + error);

			int errores, registros;
			mimeno.AS_ApplyUpdates("prvCiudades", new byte[] { 1, 2, 3 }, 0, out errores, ref owner);
			// Reads back the packet stored above under the same provider name; registros comes
			// back 1 when a packet exists and 0 when none does.
			var paquete = (byte[])mimeno.AS_GetRecords("prvCiudades", -1, out registros, 0, null, ref parametros, ref owner);
			Console.WriteLine("Paquete leído: " + BitConverter.ToString(paquete) + " (" + registros + " registro)");

			mimeno.Generic(new object[] { "GENERICO", 42 }, out salida);
			Console.WriteLine("Generic: " + string.Join(", ", (object[])salida));
			mimeno.Dispose();
		}
	}
}
