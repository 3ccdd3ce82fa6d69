/*
 * Reads and updates rows of pending document submissions through SQL Server stored procedures, and
 * loads a company's web access settings. Every method opens its own connection from one shared
 * connection string, runs a single stored procedure and disposes the connection before returning.
 * Rows come back through a SqlDataReader and are mapped into objects by the static loader methods,
 * so the column names read there must match what the procedures return. The update method uses an
 * output parameter to report its result.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace UplArchivos
{
	public class DAEnvioDocumentosApiEvlalio
	{
		/// <summary>
		/// Read once, when the class is first used, and shared by every method; an empty value from
		/// the setting gives a connection string that fails when a connection is opened.
		/// </summary>
		private static string coneccionStringReg = Registro.GetSetting("Sistema_Contable", "Busqueda", "CS", "");
		/// <summary>
		/// Returns one object per row of the pending-documents procedure, in reader order; with no
		/// rows the list is empty, never null.
		/// </summary>
		public List<EnvioDocumentosApiEvlalio> GetEnvioDocumentos()
		{
			List<EnvioDocumentosApiEvlalio> envio = new List<EnvioDocumentosApiEvlalio>();
			using (SqlConnection cnn = new SqlConnection(coneccionStringReg))
			using (SqlCommand cmd = new SqlCommand("sp_EnvioDocumentosApiEvlalio_Pendientes_Sel",cnn))
			{
				cmd.CommandType = CommandType.StoredProcedure;
				
				cnn.Open();
				using (SqlDataReader dr = cmd.ExecuteReader())
				{
					while (dr.Read())
					{
						envio.Add(LoadEnvioDocumento(dr));

					}
				}
			}
			return envio;
			
		}
		/// <summary>
		/// With no matching row this returns a new, unfilled object rather than null, so callers
		/// cannot tell "not found" from "found" by a null check.
		/// </summary>
		public EnvioDocumentosApiEvlalio GetDocumento(long generadorId)
		{
			EnvioDocumentosApiEvlalio envio  = new EnvioDocumentosApiEvlalio();
			using (SqlConnection cnn = new SqlConnection(coneccionStringReg))
			using (SqlCommand cmd = new SqlCommand("sp_EnvioDocumentosApiEvlalio_LoadByPrimaryKey", cnn))
			{
				cmd.CommandType = CommandType.StoredProcedure;

				cnn.Open();
				cmd.Parameters.AddWithValue("@GeneradorId", generadorId);
				using (SqlDataReader dr = cmd.ExecuteReader())
				{
					// If the procedure returns several rows, each overwrites the previous one and
					// the last row wins.
					while (dr.Read())
					{
						envio = LoadEnvioDocumento(dr);
						
					}
				}
			}
			return envio;

		}

		public int ActualizarEnvioDocumentosApiEvlalio(EnvioDocumentosApiEvlalio documentoApiEvlaLio)
		{
			using (SqlConnection cnn = new SqlConnection(coneccionStringReg))
			using (SqlCommand cmd = new SqlCommand("sp_EnvioDocumentosApiEvlalio_Upd", cnn))
			{
				cmd.CommandType = CommandType.StoredProcedure;

				cnn.Open();
				// The procedure writes its result to @Control, and that value is read only after
				// ExecuteNonQuery has run.
				SqlParameter param = new SqlParameter("@Control",System.Data.SqlDbType.Decimal);
				param.Direction = ParameterDirection.Output;
				cmd.Parameters.Add(param);
				cmd.Parameters.AddWithValue("@GeneradorId", documentoApiEvlaLio.Generadorid);
				cmd.Parameters.AddWithValue("@ModificadoPor", documentoApiEvlaLio.ModificadoPor);
				cmd.Parameters.AddWithValue("@ModificadoEl", documentoApiEvlaLio.ModificadoEl);
				cmd.Parameters.AddWithValue("@EstadoDescrip", documentoApiEvlaLio.Estado);
				cmd.Parameters.AddWithValue("@UltimoMensaje", documentoApiEvlaLio.UltimoMensaje);
				cmd.ExecuteNonQuery();

				// A positive @Control is collapsed to -1, and zero or negative values pass
				// through. For example, 5 becomes -1, 0 stays 0 and -3 stays -3.
				if (Convert.ToInt32(param.Value) > 0)
					return -1;
				else
					return Convert.ToInt32(param.Value);

			}

		}

		#region function LoadEnvioDocumento
		/// <summary>
		/// The method is used to load the business object from its data source.
		/// </summary>
		/// <param name="dr">The data reader from which the object will be loaded.</param>
		public static EnvioDocumentosApiEvlalio LoadEnvioDocumento(SqlDataReader dr)
		{
			// Each column is read only when it is not DBNull, so null columns leave the property
			// at its default. A column missing from the result set makes the indexer throw.
			EnvioDocumentosApiEvlalio envio = new EnvioDocumentosApiEvlalio();
			if (!Convert.IsDBNull(dr["Generadorid"]))
				envio.Generadorid = Convert.ToInt64(dr["Generadorid"]);
			if (!Convert.IsDBNull(dr["CreadoPor"]))
				envio.CreadoPor = Convert.ToInt64(dr["CreadoPor"]);
			if (!Convert.IsDBNull(dr["CreadoEl"]))
				envio.CreadoEl = Convert.ToDateTime(dr["CreadoEl"]);
			if (!Convert.IsDBNull(dr["ModificadoPor"]))
				envio.ModificadoPor = Convert.ToInt64(dr["ModificadoPor"]);
			if (!Convert.IsDBNull(dr["ModificadoEl"]))
				envio.ModificadoEl = Convert.ToDateTime(dr["ModificadoEl"]);
			if (!Convert.IsDBNull(dr["ID_ClienteAlpha"]))
				envio.ID_ClienteAlpha = Convert.ToInt64(dr["ID_ClienteAlpha"]);
			if (!Convert.IsDBNull(dr["Nombre"]))
				envio.Nombre = dr["Nombre"].ToString();
			if (!Convert.IsDBNull(dr["Extension"]))
				envio.Extension = dr["Extension"].ToString();
			if (!Convert.IsDBNull(dr["ArchivoBytesBase64"]))
				envio.ArchivoBytesBase64 = dr["ArchivoBytesBase64"].ToString();
			if (!Convert.IsDBNull(dr["Interno"]))
				envio.Interno = dr["Interno"].ToString();
			if (!Convert.IsDBNull(dr["CuitDespachante"]))
				envio.CuitDespachante = dr["CuitDespachante"].ToString();
			if (!Convert.IsDBNull(dr["CuitImpoExpo"]))
				envio.CuitImpoExpo = dr["CuitImpoExpo"].ToString();
			// Compared as lowercase text, so a bit value rendered as "True" maps to true, and any
			// other text maps to false.
			if (!Convert.IsDBNull(dr["ReemplazarArchivoSiExiste"]))
				envio.ReemplazarArchivoSiExiste = dr["ReemplazarArchivoSiExiste"].ToString().ToLower() == "true";
			if (!Convert.IsDBNull(dr["ID_Empresa"]))
				envio.ID_Empresa = dr["ID_Empresa"].ToString();
			if (!Convert.IsDBNull(dr["Observaciones"]))
				envio.Observaciones = dr["Observaciones"].ToString();
			// Converts the stored code to a label: "1" becomes Enviado, "-1" becomes Reintentar
			// and "0" becomes Pendiente. Any other value leaves Estado unset.
			if (!Convert.IsDBNull(dr["Estado"]))
			{
				if (dr["Estado"].ToString() == "1")
					envio.Estado = "Enviado";
				if (dr["Estado"].ToString() == "-1")
					envio.Estado = "Reintentar";
				if (dr["Estado"].ToString() == "0")
					envio.Estado = "Pendiente";
			}
			if (!Convert.IsDBNull(dr["FechaEnvio"]))
				envio.FechaEnvio = Convert.ToDateTime(dr["FechaEnvio"]);
			if (!Convert.IsDBNull(dr["UltimoMensaje"]))
				envio.UltimoMensaje = dr["UltimoMensaje"].ToString();

			return envio;
		}
		#endregion
		/// <summary>
		/// Returns null on any exception, including connection or timeout failures. It returns an
		/// empty object when no row comes back, and the last row when there are several.
		/// </summary>
		public static DatosAccesoWeb getDatosAccesoWeb(int IdEmpresa, string BdConta)
		{
			SqlDataReader dr = null;
			try
			{
				using (SqlConnection cnn = new SqlConnection(coneccionStringReg))
				using (SqlCommand cmd = new SqlCommand())
				{
					cnn.Open();
					DatosAccesoWeb datos = new DatosAccesoWeb();
					cmd.Connection = cnn;
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.CommandText = "sp_getDatosAccesoWeb";
					// Forty seconds before the command is abandoned, and that failure ends up in
					// the catch below.
					cmd.CommandTimeout = 40;
					cmd.Parameters.AddWithValue("@Id_Empresa", IdEmpresa);

					dr = cmd.ExecuteReader();

					while (dr.Read())
					{
						datos = loadDatosAccesoWeb(dr);
					}
					return datos;
				}
			}
			catch (Exception)
			{
				return null;
			}
			finally
			{
				// The reader is closed here because it is not inside a using block. This also runs
				// after an early return.
				if (dr != null)
				{
					dr.Close();
				}
			}
		}

		/// <summary>
		/// Same null-skipping pattern as LoadEnvioDocumento; this Generadorid is read as a 32-bit
		/// value, so a larger stored value throws on conversion.
		/// </summary>
		public static DatosAccesoWeb loadDatosAccesoWeb(SqlDataReader dr)
		{
			DatosAccesoWeb ret = new DatosAccesoWeb();
			if (!Convert.IsDBNull(dr["Generadorid"]))
				ret.Generadorid = Convert.ToInt32(dr["Generadorid"]);
			if (!Convert.IsDBNull(dr["EmpresaId"]))
				ret.EmpresaId = dr["EmpresaId"].ToString();
			if (!Convert.IsDBNull(dr["UserName"]))
				ret.UserName = dr["UserName"].ToString();
			if (!Convert.IsDBNull(dr["Password"]))
				ret.Password = dr["Password"].ToString();
			if (!Convert.IsDBNull(dr["Proyecto"]))
				ret.Proyecto = dr["Proyecto"].ToString();
			if (!Convert.IsDBNull(dr["UsaAlphaDespachos"]))
				ret.UsaAlphaDespachos = Convert.ToInt16(dr["UsaAlphaDespachos"]);
			if (!Convert.IsDBNull(dr["CuitDespachanteAlphaDespachos"]))
				ret.CuitDespachanteAlphaDespachos = dr["CuitDespachanteAlphaDespachos"].ToString();
			if (!Convert.IsDBNull(dr["CuitEmpresaS4"]))
				ret.CuitEmpresaS4 = dr["CuitEmpresaS4"].ToString();
			return ret;
		}
	}
}
