/*
 * Exposes a remote application service to COM clients by forwarding the calls of a COM-visible
 * class to a WCF channel built from a server and a service name. Set_Appserver must run first to
 * create that channel. ProgramLogin should follow, because its input is kept for reconnecting.
 * Methods cast COM variants to object arrays, call the channel, and turn most errors into
 * COMException. On a communication or timeout failure, several methods rebuild the channel, repeat
 * the login with the saved input and retry the call once; the rest report an inactivity message
 * instead.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using KactusDiscovery;
using KNmMimenoBD.ServiceReference;

namespace KNmMimenoBD
{
	/// <summary>
	/// COM contract for the login, generic, SQL and utility calls; arrays cross as object
	/// parameters and are cast to object[] before they reach the service.
	/// </summary>
	[Guid("C56E2E1E-1BA9-4198-B345-AF30BEBAD10B")]
	[ComVisible(true)]
	public interface IKNmMimeno
	{
		/// <summary>
		/// Must be called before any other member, since it creates the channel that all of them
		/// use.
		/// </summary>
		void Set_Appserver(string servidor, string servicio);

		int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
		int Generic(object pDataIN, out object pDataOUT);
		DateTime BuscarFechaServidor();
		void ActualizarSalidas(string pStCodProg);
		void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua,
			out object pDataOUT);
		int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
		int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
	}

	/// <summary>
	/// The AutoDual class interface exposes the public members, including the AS_ members of
	/// IAppServer, to COM clients through the ProgId.
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[Guid("3BACD1D7-A14E-498C-A294-8F59800564C2")]
	[ProgId("KNmMimenoBD.KNmMimeno")]
	[ComVisible(true)]
	public class KNmMimeno : IKNmMimeno, Midas.IAppServer, IDisposable
	{
		/// <summary>
		/// Channel to the service; null until Set_Appserver runs, and replaced on every reconnect.
		/// </summary>
		private IKNmMimenoWCF com;
		/// <summary>
		/// Login input saved by ProgramLogin so that InicializaServer can log in again on a new
		/// channel.
		/// </summary>
		private object g_data_in;

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			try
			{
				var resp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
				// A null result is turned into DBNull.Value, so the COM caller receives a Null
				// variant rather than an empty one.
				if (resp == null)
				{
					return DBNull.Value;
				}
				return resp;
			}
			catch (System.ServiceModel.FaultException e)
			{
				// FaultException is caught before CommunicationException, which it derives from,
				// so a fault reported by the service is passed on and never triggers a reconnect.
				throw new COMException(e.Message);
			}
			catch (System.ServiceModel.CommunicationException)
			{
				// On a communication failure the channel is rebuilt and the call is retried once;
				// an exception from the retry leaves the method unconverted, because sibling catch
				// clauses do not handle it.
				InicializaServer();
				var resp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
				if (resp == null)
				{
					return DBNull.Value;
				}
				return resp;
			}
			catch (TimeoutException)
			{
				// TimeoutException is not a CommunicationException, so it needs its own retry
				// path.
				InicializaServer();
				var resp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
				if (resp == null)
				{
					return DBNull.Value;
				}
				return resp;
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + e.Message);
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
		{
			// A null command text is sent as an empty string.
			if (CommandText == null)
			{
				CommandText = "";
			}
			// DBNull parameters become an empty string, which the next step wraps into a
			// one-element array, so the service receives [""].
			if (Params is DBNull)
			{
				Params = "";
			}
			object[] valorParam;
			// An array is passed through as it is; any other single value, such as a string or
			// number, is wrapped in a one-element array because the service takes object[].
			if (Params is object[] && !(Params is DBNull))
			{
				valorParam = (object[])Params;
			}
			else
			{
				valorParam = new object[1];
				valorParam[0] = Params;
			}
			try
			{
				var resp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref valorParam, ref OwnerData);
                // The caller's Params is reset to an empty string, so any values the service
                // writes back into valorParam are not returned to COM.
                Params = "";
				return resp;
			}
			catch (System.ServiceModel.FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (System.ServiceModel.CommunicationException)
			{
				InicializaServer();
				var resp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref valorParam, ref OwnerData);
                Params = "";
				return resp;
			}
			catch (TimeoutException)
			{
				InicializaServer();
				var resp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref valorParam, ref OwnerData);
                Params = "";
				return resp;
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + e.Message);
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public object AS_DataRequest(string ProviderName, object Data)
		{
			object[] valorParam;
			// Anything that is not DBNull is cast to object[]; the cast is outside the try, so a
			// non-array value reaches the caller as InvalidCastException rather than COMException.
			if (!(Data is DBNull))
			{
				valorParam = (object[])Data;
			}
			else
			{
				valorParam = new object[1];
				valorParam[0] = "";
			}

			try
			{
				return com.AS_DataRequest(ProviderName, valorParam);
			}
			catch (System.ServiceModel.FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (System.ServiceModel.CommunicationException)
			{
				InicializaServer();
				return com.AS_DataRequest(ProviderName, valorParam);
			}
			catch (TimeoutException e)
			{
				// Unlike AS_ApplyUpdates and AS_GetRecords, a timeout here is not retried; the
				// caller gets the inactivity message.
				throw new COMException(e.GetType().FullName + mensajeInactividad);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + e.Message);
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public object AS_GetProviderNames()
		{
			try
			{
				return com.AS_GetProviderNames();
			}
			catch (System.ServiceModel.FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (System.ServiceModel.CommunicationException)
			{
				InicializaServer();
				return com.AS_GetProviderNames();
			}
			catch (TimeoutException e)
			{
				throw new COMException(e.GetType().FullName + mensajeInactividad);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + e.Message);
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public object AS_GetParams(string ProviderName, ref object OwnerData)
		{
			try
			{
				return com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (System.ServiceModel.FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (System.ServiceModel.CommunicationException)
			{
				InicializaServer();
				return com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (TimeoutException e)
			{
				throw new COMException(e.GetType().FullName + mensajeInactividad);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + e.Message);
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			try
			{
				return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (System.ServiceModel.FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (System.ServiceModel.CommunicationException)
			{
				InicializaServer();
				return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (TimeoutException e)
			{
				throw new COMException(e.GetType().FullName + mensajeInactividad);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + e.Message);
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
			try
			{
				// AS_Execute has no retry path: communication failures and timeouts both end as
				// COMException.
				com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
			}
			catch (System.ServiceModel.FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (System.ServiceModel.CommunicationException e)
			{
				throw new COMException(e.Message);
			}
			catch (TimeoutException e)
			{
				throw new COMException(e.GetType().FullName + mensajeInactividad);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + e.Message);
			}
		}

		/// <summary>
		/// Server and service names saved by Set_Appserver for InicializaServer.
		/// </summary>
		string g_servidor;
		string g_servicio;
		/// <summary>
		/// Outputs of the login that InicializaServer repeats; p_txtError supplies the message when
		/// that login returns 1.
		/// </summary>
		object p_data_out;
		string p_txtError;

		/// <summary>
		/// User-facing text reported for timeouts and, in several methods, for communication
		/// failures; it says the inactivity time was exceeded and asks the user to log in again.
		/// </summary>
		private string mensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

		public void Set_Appserver(string servidor, string servicio)
		{
			g_servidor = servidor;
			g_servicio = servicio;
			// Each call builds a new channel and drops the reference to the previous one; because
			// the contract requires sessions, the new channel starts a fresh session on the
			// service.
			com = new ServiceWrapper<IKNmMimenoWCF>(servidor, servicio).Channel;
		}

		#region Implementacion de interface IKNmMimeno

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
		{
			try
			{
				// The input is saved before the cast, so it is kept for reconnects even if the
				// cast below fails.
				g_data_in = p_data_in;
				object[] auxEntrada = (object[])p_data_in;
				object[] auxSalida;
				int _result = com.ProgramLogin(auxEntrada, out auxSalida, out p_txtError);
				p_data_out = auxSalida;
				return _result;
			}
			catch (System.ServiceModel.FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (System.ServiceModel.CommunicationException e)
			{
				// Communication and timeout failures are reported through the return value 0, a
				// boxed 0 in p_data_out and the error text, not as an exception.
				p_data_out = 0;
				p_txtError = e.Message;
				return 0;
			}
			catch (TimeoutException e)
			{
				p_data_out = 0;
				p_txtError = e.Message;
				return 0;
			}
			catch (Exception e)
			{
				throw new COMException(e.Message);
			}
		}
		#endregion


		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public int Generic(object pDataIN, out object pDataOUT)
		{
			object[] auxEntrada;
			// DBNull input is sent as the one-element array [""]; any other value must already be
			// an object[], and this cast sits outside the try.
			if (pDataIN is DBNull)
			{
				auxEntrada = new object[1];
				auxEntrada[0] = "";
			}
			else
			{
				auxEntrada = (object[])pDataIN;
			}
			try
			{
				object[] auxSalida;
				int _result = com.Generic(auxEntrada, out auxSalida);
				pDataOUT = auxSalida;
				return _result;
			}
			catch (System.ServiceModel.FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (System.ServiceModel.CommunicationException e)
			{
				// Generic does not reconnect; a communication failure is reported with the
				// inactivity message.
				throw new COMException(e.GetType().FullName + mensajeInactividad);
			}
			catch (TimeoutException e)
			{
				throw new COMException(e.GetType().FullName + mensajeInactividad);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + e.Message);
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public DateTime BuscarFechaServidor()
		{
			try
			{
				return com.BuscarFechaServidor();
			}
			catch (System.ServiceModel.FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (System.ServiceModel.CommunicationException e)
			{
				throw new COMException(e.GetType().FullName + "  " + mensajeInactividad);
			}
			catch (TimeoutException e)
			{
				throw new COMException(e.GetType().FullName + "  " + mensajeInactividad);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + "  " + e.Message);
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public void ActualizarSalidas(string pStCodProg)
		{
			try
			{
				com.ActualizarSalidas(pStCodProg);
			}
			catch (System.ServiceModel.FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (System.ServiceModel.CommunicationException e)
			{
				throw new COMException(e.GetType().FullName + "  " + mensajeInactividad);
			}
			catch (TimeoutException e)
			{
				throw new COMException(e.GetType().FullName + "  " + mensajeInactividad);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + "  " + e.Message);
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
		{
			try
			{
				object[] auxEntrada = (object[])pArrPrograma;
				object[] auxSalida;
                com.BuscarPathProgramaArreglo(auxEntrada, pStParams, pStTipUsua, pStCodUsua, out auxSalida);
                pDataOUT = auxSalida;              
			}
			catch (System.ServiceModel.FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (System.ServiceModel.CommunicationException e)
			{
				throw new COMException(e.GetType().FullName + "  " + mensajeInactividad);
			}
			catch (TimeoutException e)
			{
				throw new COMException(e.GetType().FullName + "  " + mensajeInactividad);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + "  " + e.Message);
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public int GenerarRMT(object pDataIN)
		{
			try
			{
				// Here the cast is inside the try, so a non-array input reaches the caller as a
				// COMException naming InvalidCastException.
				object[] auxEntrada = (object[])pDataIN;
				return com.GenerarRMT(auxEntrada);
			}
			catch (System.ServiceModel.FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (System.ServiceModel.CommunicationException e)
			{
				throw new COMException(e.GetType().FullName + "  " + mensajeInactividad);
			}
			catch (TimeoutException e)
			{
				throw new COMException(e.GetType().FullName + "  " + mensajeInactividad);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + "  " + e.Message);
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public void AsignaEmpresa(object pDataIN)
		{
			try
			{
				object[] auxEntrada = (object[])pDataIN;
				com.AsignaEmpresa(auxEntrada);
			}
			catch (System.ServiceModel.FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (System.ServiceModel.CommunicationException e)
			{
				throw new COMException(e.GetType().FullName + "  " + mensajeInactividad);
			}
			catch (TimeoutException e)
			{
				throw new COMException(e.GetType().FullName + "  " + mensajeInactividad);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + "  " + e.Message);
			}
		}

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] auxEntrada;
            object[] auxSalida;
            int _result;
            try
            {
                auxEntrada = (object[])pDataIN;
                _result = com.EjecutarSQL(auxEntrada, out auxSalida, out pStError);
                pDataOUT = auxSalida;
                return _result;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // EjecutarSQL retries both communication failures and timeouts after reconnecting,
                // casting pDataIN again for the second call.
                InicializaServer();
                auxEntrada = (object[])pDataIN;
                _result = com.EjecutarSQL(auxEntrada, out auxSalida, out pStError);
                pDataOUT = auxSalida;
                return _result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                auxEntrada = (object[])pDataIN;
                _result = com.EjecutarSQL(auxEntrada, out auxSalida, out pStError);
                pDataOUT = auxSalida;
                return _result;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Rebuilds the channel from the saved server and service names and replays the saved login
        /// on it, so it depends on Set_Appserver and ProgramLogin having run before.
        /// </summary>
        private void InicializaServer()
		{
			Set_Appserver(g_servidor, g_servicio);
             // Only a result of 1 stops the reconnect with the login error; a 0, which
             // ProgramLogin also returns when its own call cannot communicate, lets the caller go
             // on to its retry.
             if (ProgramLogin(g_data_in, out p_data_out, out p_txtError) == 1)
             {
                 throw new COMException(p_txtError);
             }
		}

		private void OnChannelFaulted(object sender, EventArgs e)
		{
		}

		public void Dispose()
		{
			if (com != null)
			{
				// A faulted channel is aborted rather than closed, since WCF's Close throws on a
				// faulted channel; the cast assumes the channel from ServiceWrapper implements
				// IClientChannel.
				if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
				{
					((System.ServiceModel.IClientChannel)com).Abort();
				}
				else
				{
					((System.ServiceModel.IClientChannel)com).Close();
				}
			}
		}
	}
}
