// Stand-in of the Kactus Mimeno application server: a plain WCF host of IKNmMimenoWCF
// that records each call, keeps MIDAS packets in memory and runs SQL on an in-memory SQLite.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KNmMimenoBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KNmMimenoWCF
{
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
	public class ServidorMimeno : IKNmMimenoWCF
	{
		public static readonly List<string> Llamadas = new List<string>();
		static SqliteConnection bd;
		static Dictionary<string, object> proveedores;
		static Dictionary<string, object[]> parametros;
		bool sesionIniciada;

		public static ServiceHost Abrir(int puerto)
		{
			bd = new SqliteConnection("Data Source=:memory:");
			bd.Open();
			Llamadas.Clear();
			proveedores = new Dictionary<string, object>();
			parametros = new Dictionary<string, object[]>();
			var host = new ServiceHost(typeof(ServidorMimeno));
			host.AddServiceEndpoint(typeof(IKNmMimenoWCF), new NetTcpBinding(SecurityMode.Transport),
				"net.tcp://localhost:" + puerto + "/KNmMimenoWCF");
			host.Closed += (s, e) => bd.Dispose();
			host.Open();
			return host;
		}

		static void Main(string[] args)
		{
			var host = Abrir(args.Length > 0 ? int.Parse(args[0]) : 8523);
			Console.WriteLine("Escuchando en " + host.Description.Endpoints[0].Address);
			System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
		}

		void Anotar(string operacion, params object[] argumentos)
		{
			var texto = operacion + "(" + string.Join(", ", argumentos.Select(Texto)) + ")";
			lock (Llamadas)
			{
				Llamadas.Add(texto);
			}
			Console.WriteLine(texto);
			if (!sesionIniciada && operacion != "ProgramLogin" && operacion != "BuscarFechaServidor")
			{
				throw new FaultException("Sesión no iniciada");
			}
		}

		static string Texto(object valor)
		{
			if (valor is object[])
			{
				return "[" + string.Join(",", ((object[])valor).Select(Texto)) + "]";
			}
			return valor == null ? "null" : valor is string ? "\"" + valor + "\"" : Convert.ToString(valor);
		}

		static List<object> Ejecutar(string sql, out int cambios)
		{
			var filas = new List<object>();
			lock (bd)
			{
				using (var comando = new SqliteCommand(sql, bd))
				using (var lector = comando.ExecuteReader())
				{
					do
					{
						while (lector.Read())
						{
							for (int i = 0; i < lector.FieldCount; i++)
							{
								filas.Add(lector.GetValue(i));
							}
						}
					} while (lector.NextResult());
					cambios = lector.RecordsAffected;
				}
			}
			return filas;
		}

		public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			Anotar("ProgramLogin", pDataIN);
			pDataOUT = new object[0];
			pStError = "";
			if (pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
			{
				pStError = "Usuario o clave vacíos";
				return 1;
			}
			sesionIniciada = true;
			pDataOUT = new object[] { pDataIN[0] };
			return 0;
		}

		public DateTime BuscarFechaServidor()
		{
			Anotar("BuscarFechaServidor");
			return DateTime.Now;
		}

		public int Generic(object[] pDataIN, out object[] pDataOUT)
		{
			Anotar("Generic", pDataIN);
			pDataOUT = pDataIN;
			return pDataIN.Length;
		}

		public void ActualizarSalidas(string pStCodProg)
		{
			Anotar("ActualizarSalidas", pStCodProg);
		}

		public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
		{
			Anotar("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
			pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe " + pStParams)).ToArray();
		}

		public int GenerarRMT(object[] pDataIN)
		{
			Anotar("GenerarRMT", pDataIN);
			return pDataIN.Length;
		}

		public void AsignaEmpresa(object[] pDataIN)
		{
			Anotar("AsignaEmpresa", pDataIN);
		}

		public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			Anotar("EjecutarSQL", pDataIN);
			pStError = "";
			try
			{
				int cambios;
				pDataOUT = Ejecutar((string)pDataIN[0], out cambios).ToArray();
				return 0;
			}
			catch (SqliteException e)
			{
				pDataOUT = new object[0];
				pStError = e.Message;
				return 1;
			}
		}

		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
			Anotar("AS_Execute", ProviderName, CommandText, Params);
			try
			{
				int cambios;
				Ejecutar(CommandText, out cambios);
				Params = cambios;
			}
			catch (SqliteException e)
			{
				throw new FaultException(e.Message);
			}
		}

		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			Anotar("AS_ApplyUpdates", ProviderName, Delta, MaxErrors);
			lock (proveedores)
			{
				proveedores[ProviderName] = Delta;
			}
			ErrorCount = 0;
			return null;
		}

		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
		{
			Anotar("AS_GetRecords", ProviderName, Count, Options, CommandText, Params);
			lock (proveedores)
			{
				parametros[ProviderName] = Params;
				object paquete;
				proveedores.TryGetValue(ProviderName, out paquete);
				RecsOut = paquete == null ? 0 : 1;
				return paquete;
			}
		}

		public object AS_GetParams(string ProviderName, ref object OwnerData)
		{
			Anotar("AS_GetParams", ProviderName);
			lock (proveedores)
			{
				object[] valores;
				return parametros.TryGetValue(ProviderName, out valores) ? string.Join(",", valores) : "";
			}
		}

		public object AS_GetProviderNames()
		{
			Anotar("AS_GetProviderNames");
			lock (proveedores)
			{
				return string.Join(",", proveedores.Keys);
			}
		}

		public object AS_DataRequest(string ProviderName, object[] Data)
		{
			Anotar("AS_DataRequest", ProviderName, Data);
			return string.Join(",", Data);
		}

		public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			Anotar("AS_RowRequest", ProviderName, Row, RequestType);
			return Row;
		}
	}
}
