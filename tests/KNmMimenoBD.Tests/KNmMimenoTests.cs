/*
 * Tests KNmMimeno end to end against a real ServidorMimeno host on a free local port chosen once
 * for the class. xUnit builds a new instance for each test; its field initializer opens the host
 * and Dispose closes it. Because Abrir clears the static call log and replaces the database and
 * provider maps, every test starts from empty server state. Tests log in through Conectado, or use
 * Nuevo to stay logged out. They then check return values, out values and the server's Llamadas
 * log.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmMimenoWCF;
using Xunit;

namespace KNmMimenoBD.Tests
{
	// Cada prueba abre el servidor de reemplazo en el mismo puerto local y llama a KNmMimeno como un cliente Delphi.
	public class KNmMimenoTests : IDisposable
	{
		static readonly int puerto = PuertoLibre();
		/// <summary>
		/// Runs once per test instance, so the call log, the SQLite database and the stored packets
		/// from earlier tests are gone.
		/// </summary>
		ServiceHost host = ServidorMimeno.Abrir(puerto);
		object salida, owner;
		string error;
		int cantidad;

		static int PuertoLibre()
		{
			// Port 0 lets the operating system pick a free port, which is read back and then
			// released for the host to bind.
			var escucha = new TcpListener(IPAddress.Loopback, 0);
			escucha.Start();
			int libre = ((IPEndPoint)escucha.LocalEndpoint).Port;
			escucha.Stop();
			return libre;
		}

		public void Dispose()
		{
			host.Close();
		}

		KNmMimeno Nuevo()
		{
			var mimeno = new KNmMimeno();
			mimeno.Set_Appserver("localhost:" + puerto, "KNmMimenoWCF");
			return mimeno;
		}

		/// <summary>
		/// The server rejects most calls on a session that has not logged in, and this login
		/// becomes the first entry in Llamadas.
		/// </summary>
		KNmMimeno Conectado()
		{
			var mimeno = Nuevo();
			Assert.Equal(0, mimeno.ProgramLogin(new object[] { "ana", "secreta" }, out salida, out error));
			return mimeno;
		}

		[Fact]
		public void ProgramLogin_DevuelveElUsuarioOElErrorDelServidor()
		{
			var mimeno = Nuevo();
			Assert.Equal(0, mimeno.ProgramLogin(new object[] { "ana", "secreta" }, out salida, out error));
			Assert.Equal(new object[] { "ana" }, salida);
			// An empty clave makes the server return 1 along with its error text.
			Assert.Equal(1, mimeno.ProgramLogin(new object[] { "ana", "" }, out salida, out error));
			Assert.Equal("Usuario o clave vacíos", error);
		}

		[Fact]
		public void Generic_EnviaYDevuelveLosDatos()
		{
			Assert.Equal(2, Conectado().Generic(new object[] { "CONSULTA", 7 }, out salida));
			Assert.Equal(new object[] { "CONSULTA", 7 }, salida);
		}

		[Fact]
		public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
		{
			// A window of one minute either side allows for time passing during the call; client
			// and server run on the same machine.
			Assert.InRange(Conectado().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
		}

		[Fact]
		public void ActualizarSalidasYAsignaEmpresa_LleganAlServidor()
		{
			var mimeno = Conectado();
			mimeno.ActualizarSalidas("NMVENTAS");
			mimeno.AsignaEmpresa(new object[] { "EMP01", "SUC02" });
			Assert.Contains("ActualizarSalidas(\"NMVENTAS\")", ServidorMimeno.Llamadas);
			Assert.Contains("AsignaEmpresa(\"EMP01\", \"SUC02\")", ServidorMimeno.Llamadas);
		}

		[Fact]
		public void BuscarPathProgramaArreglo_DevuelveUnaRutaPorPrograma()
		{
			Conectado().BuscarPathProgramaArreglo(new object[] { "NMVENTAS", "NMCARTERA" }, "/p1", "A", "ana", out salida);
			// The server appends ".exe " and the parameter string to each program name.
			Assert.Equal(new object[] { "NMVENTAS.exe /p1", "NMCARTERA.exe /p1" }, salida);
		}

		[Fact]
		public void GenerarRMT_DevuelveElResultadoDelServidor()
		{
			// The server returns the number of input elements, so three elements give 3.
			Assert.Equal(3, Conectado().GenerarRMT(new object[] { "2026", "12", "EMP01" }));
		}

		[Fact]
		public void EjecutarSQL_CreaInsertaYConsulta()
		{
			var mimeno = Conectado();
			Assert.Equal(0, mimeno.EjecutarSQL(new object[] { "create table ciudades (codigo int, nombre text)" }, out salida, out error));
			Assert.Equal(0, mimeno.EjecutarSQL(new object[] { "insert into ciudades values (1, 'Bogotá'), (2, 'Cali')" }, out salida, out error));
			Assert.Equal(0, mimeno.EjecutarSQL(new object[] { "select codigo, nombre from ciudades" }, out salida, out error));
			// Values come back flattened row by row and column by column: two rows of two columns
			// give four elements.
			Assert.Equal(new object[] { 1, "Bogotá", 2, "Cali" }, salida);
		}

		[Fact]
		public void Midas_GuardaYLeePaquetesYParametros()
		{
			var mimeno = Conectado();
			object parametros = new object[] { "EMP01", 2026 };
			// The server returns null, which reaches the caller as DBNull.Value.
			Assert.Equal(DBNull.Value, mimeno.AS_ApplyUpdates("prvCiudades", new byte[] { 1, 2, 3 }, 0, out cantidad, ref owner));
			mimeno.AS_ApplyUpdates("prvEmpresas", new byte[] { 9 }, 0, out cantidad, ref owner);
			Assert.Equal(new byte[] { 1, 2, 3 }, mimeno.AS_GetRecords("prvCiudades", -1, out cantidad, 0, "select", ref parametros, ref owner));
			Assert.Equal(1, cantidad);
			// AS_GetParams joins, with commas, the parameters that the AS_GetRecords call above
			// recorded for this provider.
			Assert.Equal("EMP01,2026", mimeno.AS_GetParams("prvCiudades", ref owner));
			Assert.Equal("prvCiudades,prvEmpresas", mimeno.AS_GetProviderNames());
			Assert.Equal("a,b", mimeno.AS_DataRequest("prvCiudades", new object[] { "a", "b" }));
			Assert.Equal("fila", mimeno.AS_RowRequest("prvCiudades", "fila", 1, ref owner));
		}

		[Fact]
		public void AS_Execute_DevuelveLasFilasCambiadas()
		{
			var mimeno = Conectado();
			object parametros = null;
			// Two statements run in one command; the test expects 2, the rows inserted by the
			// second statement.
			mimeno.AS_Execute("prvCiudades", "create table t (a int); insert into t values (1), (2)", ref parametros, ref owner);
			Assert.Equal(2, parametros);
		}

		[Fact]
		public void Dispose_CierraElCanal()
		{
			var mimeno = Conectado();
			mimeno.Dispose();
			// Once Dispose has closed the channel, the failed call surfaces as a COMException.
			Assert.Throws<COMException>(() => mimeno.BuscarFechaServidor());
		}

		[Fact]
		public void EntradasVaciasOSueltas_SeEnvianComoArreglo()
		{
			var mimeno = Conectado();
			object parametros = DBNull.Value;
			// DBNull.Value travels as [""], so Generic echoes that one element and returns 1.
			Assert.Equal(1, mimeno.Generic(DBNull.Value, out salida));
			Assert.Equal(new object[] { "" }, salida);
			Assert.Equal("", mimeno.AS_DataRequest("prv", DBNull.Value));
			Assert.Null(mimeno.AS_GetRecords("prv", -1, out cantidad, 0, null, ref parametros, ref owner));
			Assert.Equal(0, cantidad);
			// The ref parameters come back as an empty string, and the null CommandText was logged
			// as "".
			Assert.Equal("", parametros);
			parametros = 5;
			// A lone value is wrapped into [5] on the way out, yet the ref value still comes back
			// as an empty string.
			mimeno.AS_GetRecords("prv", -1, out cantidad, 0, "", ref parametros, ref owner);
			Assert.Equal("", parametros);
			Assert.Equal(new[] { "ProgramLogin(\"ana\", \"secreta\")", "Generic(\"\")", "AS_DataRequest(\"prv\", [\"\"])",
				"AS_GetRecords(\"prv\", -1, 0, \"\", [\"\"])", "AS_GetRecords(\"prv\", -1, 0, \"\", [5])" }, ServidorMimeno.Llamadas);
		}

		[Fact]
		public void ErroresDelServidor_LleganAlCliente()
		{
			// With no login, the server's fault text becomes the COMException message.
			Assert.Equal("Sesión no iniciada", Assert.Throws<COMException>(() => Nuevo().GenerarRMT(new object[] { 1 })).Message);
			var mimeno = Conectado();
			object parametros = null;
			Assert.Contains("no such table: nada",
				Assert.Throws<COMException>(() => mimeno.AS_Execute("prv", "delete from nada", ref parametros, ref owner)).Message);
			// EjecutarSQL reports SQL errors through its return code and error text, where
			// AS_Execute throws.
			Assert.Equal(1, mimeno.EjecutarSQL(new object[] { "select * from nada" }, out salida, out error));
			Assert.Contains("no such table: nada", error);
			Assert.Equal(new object[0], salida);
		}

		[Fact]
		public void ConexionPerdida_ReconectaOAvisaInactividad()
		{
			var sql = Conectado();
			var registros = Conectado();
			var generico = Conectado();
			var login = Conectado();
			object parametros = "EMP01";
			// Restarting the host drops every open session, so each client now faces a fresh
			// server with no login and an empty database.
			host.Close();
			host = ServidorMimeno.Abrir(puerto);
			// This client logs in again and repeats the query on its own: the new log holds
			// exactly a login followed by the query, and SQLite returns the integer as a long.
			Assert.Equal(0, sql.EjecutarSQL(new object[] { "select 7" }, out salida, out error));
			Assert.Equal(new object[] { 7L }, salida);
			Assert.Equal(new[] { "ProgramLogin(\"ana\", \"secreta\")", "EjecutarSQL(\"select 7\")" }, ServidorMimeno.Llamadas);
			// On the dropped session AS_GetRecords gives null instead of throwing.
			Assert.Null(registros.AS_GetRecords("prv", -1, out cantidad, 0, "", ref parametros, ref owner));
			// Generic instead fails with a message that ends with the inactivity notice.
			Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente",
				Assert.Throws<COMException>(() => generico.Generic(new object[] { 1 }, out salida)).Message);
			// A fresh login on the dropped session still returns 0, but it also sets a non-empty
			// error.
			Assert.Equal(0, login.ProgramLogin(new object[] { "ana", "secreta" }, out salida, out error));
			Assert.NotEmpty(error);
		}
	}
}
